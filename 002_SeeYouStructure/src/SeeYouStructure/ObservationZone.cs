/*
 * Holds the settings of one observation zone plus a three-entry scheme table of preset zone
 * settings, with each setting kept in its own parallel array indexed by entry. The constructor
 * first sets every property to its def constant and then fills the scheme arrays, so CopyScheme
 * can copy entry zi into the properties straight away. ReloadSettings can later replace those
 * arrays from a settings object. CopyZone copies every property from another zone, Equals compares
 * them all, and IsDefault checks them against the def constants.
 */
using System;

namespace SeeYouStructure
{
public class ObservationZone : IObservationZone, ISettingsClient
	{
	    /// <summary>
	    /// These defaults are what the constructor writes and what IsDefault tests against. They
	    /// differ from the scheme table, whose entries use a radius of 3000 and an angle of PI/4.
	    /// </summary>
	    internal const ObservationZoneStyle defStyle = ObservationZoneStyle.Unknown;
	    internal const int defR1 = 10;
	    internal const int defR2 = 0;
	    internal const double defA1 = Math.PI;
	    internal const double defA2 = 0;
	    internal const double defA12 = 0;
	    internal const double defMaxAlt = 0;
	    internal const bool defMovePoint = false;
	    internal const bool defLineOnly = false;
	    internal const bool defReduceDistance = false;
	    internal const bool defIsAAT = false;
		internal const bool defIsAutoNext = true;

	    /// <summary>
	    /// Index zi picks the same entry in every array, so each array needs an entry at any index
	    /// that CopyScheme is given.
	    /// </summary>
	    private ObservationZoneStyle[] style;
	    private int[] r1;
	    private int[] r2;
	    private double[] a1;
	    private double[] a2;
	    private double[] a12;
	    private double[] maxAlt;
	    private bool[] lineOnly;
	    private bool[] movePnt;
	    private bool[] reduceDist;

	    /// <summary>
	    /// A freshly constructed zone is default. After CopyScheme(0) it is not, because Style
	    /// becomes Next and R1 becomes 3000 instead of 10.
	    /// </summary>
	    public bool IsDefault => (Style == ObservationZoneStyle.Unknown && R1 == defR1
		                           && R2 == 0 && A1 == defA1 && A2 == 0 && A12 == 0 
							       && MaxAlt == 0 && !MovePoint && !LineOnly && !ReduceDistance && !IsAAT 
		                           && IsAutoNext && AATLon == Globals.NODATA && AATLat == Globals.NODATA);

	    public ObservationZoneStyle Style { get; set; }
	    public int R1 { get; set; }
	    public int R2 { get; set; }
	    public double A1 { get; set; }
	    public double A2 { get; set; }
	    public double A12 { get; set; }
	    public double MaxAlt { get; set; }
	    public bool MovePoint { get; set; }
	    public bool LineOnly { get; set; }
	    public bool ReduceDistance { get; set; }
		public bool IsAutoNext { get; set; }
		public bool IsAAT { get; set; }
	    public double AATLat { get; set; }
	    public double AATLon { get; set; }
	    
		public void ReloadSettings(ISettings sender)
	    {
		    var set = sender;
		    // Dispatch uses the sender's runtime type name, and any other sender throws. Each
		    // Member result is cast to the array's own type, so Member must return that exact
		    // array type.
		    switch (set.GetType().Name)
		    {
			    case "ObservationZoneShemeSettings":
				    r1 = (int[])set.Member("r1", r1);
				    r2 = (int[])set.Member("r2", r2);
				    a1 = (double[])set.Member("a1", a1);
				    a2 = (double[])set.Member("a2", a2);
				    a12 = (double[])set.Member("a12", a12);
				    maxAlt = (double[])set.Member("MaxAlt", maxAlt);
				    lineOnly = (bool[])set.Member("LineOnly", lineOnly);
				    movePnt = (bool[])set.Member("MovePnt", movePnt);
				    reduceDist = (bool[])set.Member("ReduceDist", reduceDist);
				    break;
			    default:
				    throw new Exception("Unhandled Change Event");
		    }
	    }

		public void SetDefaultSettings()
	    {
		    // Entry order is 0 Next, 1 Symmetric, 2 Prev. With these defaults, CopyScheme's zi
		    // must be 0 to 2.
		    style = new[] { ObservationZoneStyle.Next, ObservationZoneStyle.Symmetric, ObservationZoneStyle.Prev };
		    r1 = new[] { 3000, 3000, 3000 };
		    r2 = new[] { 00, 00, 00 };
		    a1 = new[] { Math.PI / 4, Math.PI / 4, Math.PI / 4 };
		    a2 = new[] { 00.000, 00.000, 00.000 };
		    a12 = new[] { 00.000, 00.000, 00.000 };
		    maxAlt = new[] { 00.000, 00.000, 00.000 };
		    lineOnly = new[] { false, false, false };
		    movePnt = new[] { false, false, false };
		    reduceDist = new[] { false, false, false };
	    }
		
		public ObservationZone()
	    {
		    Style = defStyle;
		    A1 = defA1;
		    R1 = defR1;
		    A2 = defA2;
		    R2 = defR2;
		    A12 = defA12;
		    MaxAlt = defMaxAlt;
		    MovePoint = defMovePoint;
		    LineOnly = defLineOnly;
		    ReduceDistance = defReduceDistance;
			IsAutoNext = defIsAutoNext;
			IsAAT = defIsAAT;
		    AATLon = AATLat = Globals.NODATA;
		    // This runs after the properties are set and does not change them. It only makes sure
		    // the scheme arrays exist before any CopyScheme call.
		    SetDefaultSettings();
	    }

	    /// <summary>
	    /// An index outside the arrays throws IndexOutOfRangeException. IsAAT is reset to false and
	    /// the AAT coordinates to NODATA, but IsAutoNext keeps its current value.
	    /// </summary>
	    public void CopyScheme(int zi)
	    {
		    A12 = a12[zi];
		    A1 = a1[zi];
		    A2 = a2[zi];
		    R1 = r1[zi];
		    R2 = r2[zi];
		    Style = style[zi];
		    LineOnly = lineOnly[zi];
		    MovePoint = movePnt[zi];
		    MaxAlt = maxAlt[zi];
		    ReduceDistance = reduceDist[zi];
		    IsAAT = defIsAAT;
		    AATLon = AATLat = Globals.NODATA;

	    }

	    public void CopyZone(IObservationZone AZone)
	    {
		    A12 = AZone.A12;
		    A1 = AZone.A1;
		    A2 = AZone.A2;
		    R1 = AZone.R1;
		    R2 = AZone.R2;
		    MaxAlt = AZone.MaxAlt;
		    MovePoint = AZone.MovePoint;
		    LineOnly = AZone.LineOnly;
		    Style = AZone.Style;
		    ReduceDistance = AZone.ReduceDistance;
		    IsAutoNext = AZone.IsAutoNext;
		    IsAAT = AZone.IsAAT;
		    AATLon = AZone.AATLon;
		    AATLat = AZone.AATLat;
	    }
		
		public override bool Equals(object obj)
		{
			return Equals(obj as IObservationZone);
	    }

		public bool Equals(IObservationZone obj)
		{
			return obj != null && Style == obj.Style && R1 == obj.R1 && R2 == obj.R2 && A1 == obj.A1 && A2 == obj.A2
			       && A12 == obj.A12 && MaxAlt == obj.MaxAlt && MovePoint == obj.MovePoint && LineOnly == obj.LineOnly
			       && ReduceDistance == obj.ReduceDistance && IsAAT == obj.IsAAT && IsAutoNext == obj.IsAutoNext
			       && AATLon == obj.AATLon && AATLat == obj.AATLat;
		}

		/// <summary>
		/// Only Style, R1 and R2 feed the hash. Equals compares all three, so zones it reports
		/// equal also hash equal.
		/// </summary>
		public override int GetHashCode()
		{
			return ((int)Style * 31 + R1) * 31 + R2;
		}
	}
}
