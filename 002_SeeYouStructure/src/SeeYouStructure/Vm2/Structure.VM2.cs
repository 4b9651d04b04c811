namespace SeeYouStructure.Vm2 {
    using System;

    /// <summary>
    /// VM2Header is a struct that holds the Ident array. Copying a VM2Header copies only the array
    /// reference, so all copies share the same Ident bytes.
    /// </summary>
    public struct VM2Header {

        /// <summary>
        /// "VM2"
        /// </summary>
        public byte[] Ident;
        public string Title;
        public int HdrItems;
        public int MaxPts;
        public int MaxSkip;
        public int MaxSize;
        /// <summary>
        /// minimum longitude
        /// </summary>
        public float Left;
        /// <summary>
        /// minimum latitude
        /// </summary>
        public float Top;
        /// <summary>
        /// maximum longitude
        /// </summary>
        public float Right;
        /// <summary>
        /// maximum latitude
        /// </summary>
        public float Bottom;
        public int SizeOfPoint;
        public int SizeOfItem;
        /// <summary>
        /// <remarks>0 or ciIdent or CITfile CITfile = 022548 * NCITfile NCITfile = 022D6C * HCITfile HCITfile = 023034 *</remarks>
        /// </summary>
        public int Iso300;
        /// <summary>
        /// <remarks>0 or ciIdent or CITfile</remarks>
        /// </summary>
        public int Iso100;
        /// <summary>
        /// <remarks>0 or ciIdent or CITfile</remarks>
        /// </summary>
        public int Iso50;
        /// <summary>
        /// <remarks>0 or ciIdent or CITfile CCCfile = 0260b0 * NCCfile = 0266c4 *</remarks>
        /// </summary>
        public int WrcrData;
        /// <summary>
        /// <remarks>always 0</remarks>
        /// </summary>
        public int AltData;
        /// <summary>
        /// Scale of one longitude minute in grad per minute
        /// </summary>
        public double LoLaScale;
        /// <summary>
        /// Width in longitude minutes
        /// </summary>
        public double LoWidth;
        /// <summary>
        /// Height in latitude minutes
        /// <remarks>(LoWidth/LoLaScale)</remarks>
        /// </summary>
        public double LaHeight;
        /// <summary>
        /// <remarks> 6</remarks>
        /// </summary>
        public byte Compress;
        public double dx;
        public double dy;
        public int RowSize;
        public int AltSize;
    };

    /// <summary>
    /// Each member's number is set explicitly, so reordering the members or adding new ones does
    /// not change the existing numbers.
    /// </summary>
    public enum VM2DataStyle {
        vmIsoLvl0 = 0,
        vmIsoLvl1 = 1,
        vmIsoLvl2 = 2,
        vmWater = 3,
        vmRoad = 4,
        vmRail = 5,
        vmTown = 6,
        vmAlt = 7,
        vmAltCompress = 8,
        vmGradAlt = 9,
    }

    public enum VM2Status {
        /// <summary>
        /// isNotLoaded is 0, which is also default(VM2Status), so a field that was never set reads
        /// as not loaded.
        /// </summary>
        isNotLoaded = 0,
        isLoaded = 1,
        isCantLoad = 2
    };

    /// <summary>
    /// This struct does not apply the ranges and values named in the comments below. In
    /// default(VM2Options) every number is zero and Shadows is false; for example, MaxMemUsed is 0,
    /// below the stated 20-1024 MB.
    /// </summary>
    public struct VM2Options {
        /// <summary>
        /// Show ground contours
        /// </summary>
        public SeeYouStructure.IsoStyle IsoStyle;
        /// <summary>
        /// Enable elevation-shading
        /// </summary>
        public bool Shadows;
        /// <summary>
        /// Shading light direction (0-360°)
        /// </summary>
        public float ShadowDir;
        /// <summary>
        /// Map background color
        /// </summary>
        public Int32 BgColor;
        /// <summary>
        /// Lakes - water color
        /// </summary>
        public Int32 WaterColor;
        /// <summary>
        /// Road color
        /// </summary>
        public Int32 RoadColor;
        /// <summary>
        /// Railway color
        /// </summary>
        public Int32 RailColor;
        /// <summary>
        /// Town color
        /// </summary>
        public Int32 TownColor;
        /// <summary>
        /// 100 : Scale 100 m 
        /// </summary>
        public Int32 Scale100m;
        /// <summary>
        /// 50 : Scale 50 m 
        /// </summary>
        public Int32 Scale50m;
        /// <summary>
        /// 30 : Scale lake 
        /// </summary>
        public Int32 ScaleLake;
        /// <summary>
        /// 50 : Scale water (rivers) 
        /// </summary>
        public Int32 ScaleWater;
        /// <summary>
        /// 50 : Scale road 
        /// </summary>
        public Int32 ScaleRoad;
        /// <summary>
        /// 50 : Scale rail 
        /// </summary>
        public Int32 ScaleRail;
        /// <summary>
        /// 50 : Scale highway 
        /// </summary>
        public Int32 ScaleHighway;
        /// <summary>
        /// 99 : Scale town 
        /// </summary>
        public Int32 ScaleTown;
        /// <summary>
        /// 10 : Scale label 
        /// </summary>
        public Int32 ScaleLabel;
        /// <summary>
        /// 3 : Width water 
        /// </summary>
        public Int32 WidthWater;
        /// <summary>
        /// 3 : Width road 
        /// </summary>
        public Int32 WidthRoad;
        /// <summary>
        /// 3 : Width rail 
        /// </summary>
        public Int32 WidthRail;
        /// <summary>
        /// 3 : Width highway 
        /// </summary>
        public Int32 WidthHighway;
        /// <summary>
        /// Memory limit (between 20-1024MB)
        /// </summary>
        public UInt32 MaxMemUsed;
        /// <summary>
        /// Map-offset X adjustment (0-100%)
        /// </summary>
        public double XOffSet;
        /// <summary>
        /// Map-offset Y adjustment (0-100%)
        /// </summary>
        public double YOffSet;
    };

}
