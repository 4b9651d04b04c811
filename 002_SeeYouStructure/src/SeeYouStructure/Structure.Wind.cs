/*
 * Defines wind-source bits marked Flags, so one value can combine several sources by OR.
 */
namespace SeeYouStructure {
    using System;

    [Flags]
    public enum WindStyle {
        Unknown = 0x00,
        File = 0x01,
        User = 0x02,
        GroundSpeed = 0x04,
        PosDrift = 0x08,
        Tas = 0x10,
        Compass = 0x20
    }
}
