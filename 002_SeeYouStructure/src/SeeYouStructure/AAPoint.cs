/*
 * Extends Fix with four settable values, two double and two int, adding no behaviour.
 */
using SeeYouStructure.FixImplementation;

namespace SeeYouStructure
{
	public class AAPoint : SeeYouStructure.FixImplementation.Fix, IFix
	{
		public double dmin { get; set; }
		public double dmax { get; set; }
		public int imin { get; set; }
		public int imax { get; set; }
	}
}
