/*
 * Marker attributes with no members or state; each AttributeUsage line limits which declarations
 * may carry it.
 */
using System;

namespace SmartAssembly.Attributes
{
    /// <summary>
    /// Restricted to methods, unlike the other three, which also accept classes, structs and
    /// constructors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReportExceptionAttribute : Attribute
    {
        public ReportExceptionAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ObfuscateControlFlowAttribute : Attribute
    {
        public ObfuscateControlFlowAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotObfuscateControlFlowAttribute : Attribute
    {
        public DoNotObfuscateControlFlowAttribute()
        {
        }
    }

    /// <summary>
    /// Like the two attributes before it, it can target classes, structs, constructors and methods,
    /// and takes no arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class EncodeStringsAttribute : Attribute
    {
        public EncodeStringsAttribute()
        {
        }
    }
}
