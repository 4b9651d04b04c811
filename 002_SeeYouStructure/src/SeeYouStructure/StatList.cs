/*
 * Computes statistics over a sequence of points. CalcSpeed adds up the leg distances into the
 * first point and derives speeds from differences in UtcTime.
 */
using System;
using System.Collections.Generic;

namespace SeeYouStructure
{
	public class StatList : List<IStatPoint>
	{
		public double TotalDistanceFlown;

		public void CalcSpeed()
		{
			int tim;
			// The list needs at least one point. For example, times 0, 10 and 30 with leg
			// distances 100 and 200 give leg speeds of 10 each and an overall 300/30 = 10. Legs
			// without positive time keep their old Speed.
			base[0].Distance = 0;
			for (int i = 1; i < this.Count; i++)
			{
				base[0].Distance += base[i].Distance;
			}
			TotalDistanceFlown = base[0].Distance;
			for (int i = 1; i < this.Count; i++)
			{
				tim = base[i].UtcTime - base[i - 1].UtcTime;
				if (tim > 0) 
				{
					base[i].Speed = base[i].Distance / tim;
				}
			}
			tim = base[this.Count - 1].UtcTime - base[0].UtcTime;
			if (tim > 0)
			{
			    base[0].Speed = base[0].Distance/tim;
			}
		}

		public void CalcXcSpeed()
		{
			throw new Exception("Statistics are not implemented.");
		}
	}
}
