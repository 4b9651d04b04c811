/*
 * Bit-flag tests for several enum types, a check against the Globals.NODATA missing-value marker,
 * and a buffered stream copy. The enum overloads cast to Int32 and defer to the integer versions,
 * so they all share the same zero-flag and subset rules.
 */
using System;
using System.IO;

namespace SeeYouStructure
{
    public static class Extensions
	{
		/// <summary>
		/// A zero flag matches only a zero status; otherwise every bit of flag must be set, e.g.
		/// status 5 with flag 4 gives true, flag 6 gives 5&amp;6=4, so false.
		/// </summary>
		public static bool Contains(int status, int flag) => 
            flag == 0 
            ? status == 0 
            : ((flag & status) == flag);

        public static bool Contains(this FixMode status, FixMode flag) => Contains((Int32)status, (Int32)flag);
        public static bool Contains(this FixData  status, FixData  flag) => Contains((Int32)status, (Int32)flag);
        public static bool Contains(this FlightType  status, FlightType  flag) => Contains((Int32)status, (Int32)flag);
        public static bool Contains(this AutoAlt  status, AutoAlt  flag) => Contains((Int32)status, (Int32)flag);
        public static bool Contains(this WindStyle status, WindStyle flag) => Contains((Int32)status, (Int32)flag);
        public static bool Contains(this PaintItems status, PaintItems flag) => Contains((Int32)status, (Int32)flag);
        public static bool Contains(this IsoStyle status, IsoStyle flag) => Contains((Int32)status, (Int32)flag);

        /// <summary>
        /// False only when the value equals the Globals.NODATA sentinel.
        /// </summary>
        public static bool HasValue(this int value) => value == Globals.NODATA ? false : true;
        public static bool HasValue(this double value) => value == Globals.NODATA ? false : true;        

        /// <summary>
        /// Equal values always count; an empty set is otherwise rejected. E.g. status 7, set 5:
        /// 7&amp;5=5, not below 5, so true; IsSubsetOf mirrors this with the roles swapped.
        /// </summary>
        public static bool IsSupersetOf(this Int32 status, Int32 set) => status == set ? true : set == 0 ? false : ((status & set) < set) ? false : true;
        public static bool IsSubsetOf(this Int32 status, Int32 set) => set == status ? true : status == 0 ? false : ((set & status) < status) ? false : true;

        public static bool IsSupersetOf(this FixMode status, FixMode set) => IsSupersetOf((Int32)status, (Int32)set);
        public static bool IsSubsetOf(this FixMode status, FixMode set) => IsSubsetOf((Int32)status, (Int32)set);

        /// <summary>
        /// Reads 32 KB chunks until Read returns 0, writing only the bytes actually read; neither
        /// stream is closed or flushed here.
        /// </summary>
        public static void CopyTo(this Stream input, Stream output)
        {
			Byte[] buffer = new Byte[32768];

            Int32 bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) 
                output.Write(buffer, 0, bytesRead);
        }
    }
}
