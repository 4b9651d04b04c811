/*
 * Lists the waypoint style codes as uint values from 0 to 0x12, with no gaps. Each code carries a
 * Description attribute holding a readable label, which can be read back through reflection on the
 * enum field to show a style by name. Because the codes run without gaps, any raw number in that
 * range casts straight to a named style. A larger number still casts, but it gives an unnamed
 * value with no description.
 */
namespace SeeYouStructure {
    public enum WaypointStyle : uint {
        /// <summary>
        /// None is zero, so default(WaypointStyle) and unset fields land here.
        /// </summary>
        [System.ComponentModel.Description("None")]
        None = 0x00000000,

        [System.ComponentModel.Description("Normal")]
        Normal = 0x00000001,

        [System.ComponentModel.Description("Grass airfield")]
        AirfieldGrass = 0x00000002,

        [System.ComponentModel.Description("Outlanding")]
        Outlanding = 0x00000003,

        [System.ComponentModel.Description("Glider site")]
        GliderSite = 0x00000004,

        [System.ComponentModel.Description("Solid airfield")]
        AirfieldSolid = 0x00000005,

        [System.ComponentModel.Description("Mountain pass")]
        MtPass = 0x00000006,

        [System.ComponentModel.Description("Mountain top")]
        MtTop = 0x00000007,

        [System.ComponentModel.Description("Sender")]
        Sender = 0x00000008,

        [System.ComponentModel.Description("Vor")]
        Vor = 0x00000009,

        [System.ComponentModel.Description("Ndb")]
        Ndb = 0x0000000A,

        [System.ComponentModel.Description("Cool tower")]
        CoolTower = 0x0000000B,

        [System.ComponentModel.Description("Dam")]
        Dam = 0x0000000C,

        [System.ComponentModel.Description("Tunnel")]
        Tunnel = 0x0000000D,

        [System.ComponentModel.Description("Bridge")]
        Bridge = 0x0000000E,

        [System.ComponentModel.Description("Power plant")]
        PowerPlant = 0x0000000F,

        [System.ComponentModel.Description("Castle")]
        Castle = 0x00000010,

        [System.ComponentModel.Description("Intersection")]
        Intersection = 0x00000011,

        [System.ComponentModel.Description("Marker")]
        Marker = 0x00000012,
    }
}
