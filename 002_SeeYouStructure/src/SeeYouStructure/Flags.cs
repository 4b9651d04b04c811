/*
 * Holds byte bit masks and small codes as public static fields that can be reassigned at run time.
 * The combined masks are OR-ed from the single-bit fields once, when the class is initialised, so
 * they do not follow later changes.
 */
using System;

namespace SeeYouStructure
{
	public static class Flags
	{
		public static byte FLAG_R50 = 1;
		public static byte FLAG_R100 = 2;
		public static byte FLAG_R500 = 4;
		public static byte FLAG_R1000 = 8;
		public static byte FLAG_R5000 = 16;
		/// <summary>
		/// Covers the five lowest bits: 1|2|4|8|16 = 31.
		/// </summary>
		public static byte FLAG_RALL = (byte)(Flags.FLAG_R50 | Flags.FLAG_R100 | Flags.FLAG_R500 | Flags.FLAG_R1000 | Flags.FLAG_R5000);
		public static byte FLAG_JUMP_PT = 32;
		public static byte FLAG_CORNER_PT = 64;
		public static byte FLAG_BORDER_PT = 64;
		public static byte FLAG_MOVE = (byte)(Flags.FLAG_JUMP_PT | Flags.FLAG_CORNER_PT | Flags.FLAG_BORDER_PT);
		public static byte FLAG_EXTENDED_INFO = 128;
		public static byte FLAG_ALTITUDE = 1;
		public static byte FLAG_AREA = 2;
		public static byte FLAG_FULLCONTOUR = 4;
		/// <summary>
		/// These masks build on bit 128: ENDPOLYGON is 192, ENDPOLYLINE 160, ENDPOLYLINETHICK 224,
		/// SUPPRESSPOLYGON 144 and SUPPRESSPOLYLINE 136. The two LAYER masks copy the first two.
		/// </summary>
		public static byte FLAG_ENDPOLYGON = (byte)(Flags.FLAG_EXTENDED_INFO | 64);
		public static byte FLAG_ENDPOLYLINE = (byte)(Flags.FLAG_EXTENDED_INFO | 32);
		public static byte FLAG_ENDPOLYLINETHICK = (byte)(Flags.FLAG_EXTENDED_INFO | 64 | 32);
		public static byte FLAG_SUPPRESSPOLYGON = (byte)(Flags.FLAG_EXTENDED_INFO | 16);
		public static byte FLAG_SUPPRESSPOLYLINE = (byte)(Flags.FLAG_EXTENDED_INFO | 8);
		public static byte FLAG_LAYER1 = Flags.FLAG_ENDPOLYGON;
		public static byte FLAG_LAYER2 = Flags.FLAG_ENDPOLYLINE;
		public static byte WAY_WITHOUT_RELATIONS = 0;
		public static byte WAY_INNER_ISLAND = 1;
		public static sbyte WAY_OUTER_FILTERED = -1;
	}
}
