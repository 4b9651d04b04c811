// Stands in for Xamarin.Mac's Foundation: NSObject (with main-thread dispatch and key-value setting), NSString,
// the registration attributes ([Register], [Export], [Outlet], [Action]), NSCoder, NSProcessInfo, NSData, NSUrl,
// NSIndexSet, NSNotification, NSThread and NSTimer (timers fire on the stand-in host's run loop, see AppKit.Host).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector) { }
    }

    public class NSObject : IDisposable
    {
        static long lastHandle;

        /// <summary>
        /// Handles here are numbers from a counter with no native object behind them, whereas in
        /// Xamarin.Mac Handle points to the Objective-C object.
        /// </summary>
        public NSObject() { Handle = new IntPtr(Interlocked.Increment(ref lastHandle)); }
        public NSObject(IntPtr handle) { Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref lastHandle)) : handle; }

        public IntPtr Handle { get; private set; }

        // the name the object is known by in its nib: the File's Owner outlet connected to it
        internal string OutletName;

        public virtual void AwakeFromNib() { }

        // key-value coding: sets the property named key
        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            string name = key.ToString();
            // Keys match .NET property names here, ignoring case, whereas Cocoa's key-value coding
            // resolves the key through exported Objective-C accessors and raises
            // NSUnknownKeyException for an unknown key.
            PropertyInfo p = GetType().GetProperties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && x.CanWrite);
            if (p == null)
                throw new InvalidOperationException(GetType().Name + " is not key value coding-compliant for the key " + name);
            p.SetValue(this, p.PropertyType == typeof(string) ? (value == null ? null : value.ToString()) : (object)value);
        }

        public void InvokeOnMainThread(Action action) { AppKit.Host.Send(action); }

        public void Dispose()
        {
            Dispose(true);
            Handle = IntPtr.Zero;
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class NSString : NSObject
    {
        readonly string value;
        /// <summary>
        /// Null becomes an empty string here, whereas Xamarin.Mac's NSString constructor throws
        /// ArgumentNullException for null.
        /// </summary>
        public NSString(string str) { value = str ?? ""; }
        public override string ToString() { return value; }
    }

    // what a nib hands an object it creates: the object's element in the .xib
    public class NSCoder : NSObject
    {
        internal NSCoder(XElement element) { Element = element; }
        internal XElement Element { get; }
    }

    public class NSNotification : NSObject
    {
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();
        public string[] Arguments { get { return AppKit.Host.Arguments ?? Environment.GetCommandLineArgs(); } }
    }

    public class NSData : NSObject
    {
        NSData(byte[] bytes) { Bytes = bytes; }
        internal byte[] Bytes { get; }
        public static NSData FromArray(byte[] bytes) { return new NSData((byte[])bytes.Clone()); }
    }

    public class NSUrl : NSObject
    {
        NSUrl(string path) { Path = path; }
        public string Path { get; }
        public static NSUrl FromFilename(string path) { return new NSUrl(System.IO.Path.GetFullPath(path)); }
        public override string ToString() { return "file://" + Path; }
    }

    public class NSIndexSet : NSObject
    {
        readonly SortedSet<nuint> indexes;
        internal NSIndexSet(IEnumerable<nuint> items) { indexes = new SortedSet<nuint>(items); }
        public nuint Count { get { return (nuint)indexes.Count; } }
        // NSNotFound when empty
        public nuint FirstIndex { get { return indexes.Count == 0 ? unchecked((nuint)(ulong)long.MaxValue) : indexes.Min; } }
        public nuint[] ToArray() { return indexes.ToArray(); }
    }

    public class NSThread : NSObject
    {
        public static bool IsMain { get { return AppKit.Host.IsMainThread; } }
    }

    public class NSTimer : NSObject
    {
        readonly Action<NSTimer> block;
        readonly double interval;
        readonly bool repeats;
        internal DateTime FireDate;

        NSTimer(double seconds, bool repeats, Action<NSTimer> block)
        {
            interval = Math.Max(seconds, 0.0001);
            this.repeats = repeats;
            this.block = block;
            FireDate = DateTime.UtcNow.AddSeconds(interval);
            IsValid = true;
            AppKit.Host.Schedule(this);
        }

        public bool IsValid { get; private set; }

        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> block) { return new NSTimer(seconds, false, block); }
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> block) { return new NSTimer(seconds, true, block); }

        public void Invalidate()
        {
            IsValid = false;
            AppKit.Host.Unschedule(this);
        }

        // runs the timer's block; a one-shot timer is done after it, a repeating one waits its interval again
        internal void Fire()
        {
            // The next fire date counts from the actual firing here, so delays add up, whereas a
            // Foundation repeating timer reschedules from its scheduled fire time.
            if (repeats)
                FireDate = DateTime.UtcNow.AddSeconds(interval);
            else
                Invalidate();
            block(this);
        }
    }
}
