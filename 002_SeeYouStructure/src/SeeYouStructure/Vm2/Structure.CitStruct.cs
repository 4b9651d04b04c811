/*
 * Declares the CIT type codes, the data-style codes and two small value types: a five-byte overlay
 * record and a pair of signed 16-bit deltas.
 */
namespace SeeYouStructure.Vm2 {
    using System;
    using System.Runtime.InteropServices;

    public enum CitType {
        CIT = 0,
        NCIT = 1,
        HCIT = 2,
        CCC = 3,
        NCC = 4
    };

    public enum CitDataStyle {
        Iso300 = 0,
        Iso100 = 1,
        Iso50 = 2,
        Water = 3,
        Road = 4,
        Rail = 5,
        Town = 6,
        Names = 7,
        Altitude = 8,
        Forest = 9,
        Flatland = 10,
        MinorWater = 11,
        MinorRoad = 12,
        Power = 13,
        Glacier = 14,
        Track = 15,
        MinorForest = 16,
        MinorFlatland = 17,
        MinorTown = 18,
        IsoGround = 19,
        FlightHistory = 20,
        AltitudeCompressed = 21,
        GradientAltitude = 22,
        Hgt6 = 23,
    };

    /// <summary>
    /// Packs into exactly five bytes with overlapping fields. After the flag byte, offsets 1–4 read
    /// as x and y, as one Area, or as Count and Alt, so writing one view changes the others.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 5)]
    public struct IsoData {
        [FieldOffset(0)]
        public byte flag;
        /// <summary>
        /// X
        /// </summary>
        [FieldOffset(1)]
        public UInt16 x;
        /// <summary>
        /// Y
        /// </summary>
        [FieldOffset(3)]
        public UInt16 y;

        [FieldOffset(1)]
        public UInt32 Area;

        [FieldOffset(1)]
        public UInt16 Count;
        /// <summary>
        /// Alt
        /// </summary>
        [FieldOffset(3)]
        public Int16 Alt;

    }

    /// <summary>
    /// Holds two signed 16-bit deltas in plain sequential layout.
    /// </summary>
    public struct Grad {
        public Int16 dx;
        public Int16 dy;
    }
}
