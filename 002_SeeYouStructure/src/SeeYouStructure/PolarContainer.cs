/*
 * Keeps one shared list of polars, filled on first use from the built-in DefinedPolars table. Get
 * creates the instance under a lock, and the constructor runs LoadDefaults, which passes each
 * table entry through Add. Callers can add more polars with Add or AddData. DoSort reorders the
 * list by Name, Vmin, LoadMin or EMax. MatchName returns the polar whose name scores highest after
 * MatchName_MakeStr normalizes both names.
 */
using System;
using System.Collections.Generic;

namespace SeeYouStructure
{
	public class PolarContainer : List<IPolar>, IPolarContainer
	{
		/// <summary>
		/// padlock guards the lazy creation in Get, so two threads asking at the same time still
		/// receive the same instance.
		/// </summary>
		private static readonly object padlock = new object();
		private static PolarContainer instance = null;

		/// <summary>
		/// DoSort sets these and Sort reads them. PolarSortDir is -1, 0 or 1 and multiplies every
		/// comparison result, while SortStyle picks the sort key.
		/// </summary>
		public int PolarSortDir;
		public PolarSortStyle SortStyle;

		/// <summary>
		/// The constructor is private, so Get is the only way to obtain the container.
		/// DefinedPolars is an instance field initializer, which runs before this constructor body,
		/// so LoadDefaults already sees the filled table.
		/// </summary>
		private PolarContainer()
		{
		   LoadDefaults();
		}

		public static PolarContainer Get
		{
		   get
		   {
			  lock (padlock)
			  {
				 if (instance == null)
				 {
					instance = new PolarContainer();
				 }
				 return instance;
			  }
		   }
		}

		/// <summary>
		/// Returns a new polar that is not yet in the list. AddData fills one of these and then
		/// inserts it through Add.
		/// </summary>
		public IPolar NewPolar()
		{
			return new PolarImplementation.Polar();
		}

		public IPolar NewPolar(IPolar PolarItem)
		{
			return new PolarImplementation.Polar(PolarItem);
		}

		/// <summary>
		/// Returns true when Find gives a negative index, which is the same test Add uses before
		/// appending.
		/// </summary>
		public bool CanAdd(IPolar APolar)
		{
			return Find(APolar) < 0;
		}

		public int Find(IPolar APolar)
		{
			return -1;
		}

		/// <summary>
		/// When Find gives a negative index, the polar is appended and its index Count - 1 is
		/// returned; with n polars already held, the new one lands at index n. Otherwise the index
		/// Find gave is returned and nothing is added.
		/// </summary>
		public int Add(IPolar APolar)
		    {
			    int Result;
			    Result = Find(APolar);

			    if (Result<0)
			    {
				    base.Add(APolar);
				    return Count - 1;
			    }
			    return Result;
		    }

		/// <summary>
		/// Copies the arguments onto a fresh polar and returns whatever index Add reports for it.
		/// </summary>
		public int AddData(string AName, double a, double b, double c, double vmin, double loadmin)
		    {
			    IPolar A = NewPolar();
			    A.Name = AName;
			    A.A = a;
			    A.B = b;
			    A.C = c;
			    A.Vmin = vmin;
			    A.LoadMin = loadmin;

			    return Add(A);
		    }

		/// <summary>
		/// Adds the table's own objects in table order, so the list and DefinedPolars refer to the
		/// same polar instances.
		/// </summary>
		private void LoadDefaults()
		    {
			    int i;
			    for (i = DefinedPolars.GetLowerBound(0); i <= DefinedPolars.GetUpperBound(0); i++)
			    {
				    Add(DefinedPolars[i]);
			    }
		    }

		public IPolar MatchName(string AName)
		{
			IPolar Result = null;
			int i;
			int Ind;
			double s;
			double Sim = 0;

			// This has a side effect: the list is re-sorted by name ascending and SortStyle and
			// PolarSortDir are overwritten, so any earlier sort order is lost.
			DoSort(PolarSortStyle.Name, 1);
			AName = MatchName_MakeStr(AName);
			Ind = -1;

			// The first polar with the strictly highest score wins, so ties go to the earlier name
			// in sorted order. A score of exactly 1 stops the scan. If the list is empty or no
			// score rises above 0, Ind stays -1 and null is returned.
			for (i = 0; i < Count; i++)
			{
				s = MatchName_Match(AName, MatchName_MakeStr(base[i].Name));
				if (s > Sim)
				{
					Sim = s;
					Ind = i;
					if (Sim == 1)
					{
						break;
					}
				}
			}

			if (Ind >= 0)
			{
				Result = base[Ind];
			}

			return Result;
		}

		public void DoSort(PolarSortStyle Val, int ADir)
		    {
			    // Math.Sign reduces ADir to -1, 0 or 1, so 5 sorts the same as 1 and -3 the same
			    // as -1. A value of 0 makes every comparison return 0, which leaves the order to
			    // List.Sort, and List.Sort is not stable.
			    PolarSortDir = Math.Sign(ADir);
			    SortStyle = Val;
			    Sort();
		    }

		public void Sort()
		    {
			    // When the primary values are equal, Name breaks the tie. The direction factor
			    // multiplies the whole result, so descending order reverses the names as well. A
			    // SortStyle with no case here leaves the list unchanged.
			    switch (SortStyle)
			    {
				    case PolarSortStyle.Name:
					    base.Sort( (p1, p2) => PolarSortDir * p1.Name.CompareTo(p2.Name) );
				    break;

				    case PolarSortStyle.Stall:
					    base.Sort( (p1,p2) => 
							PolarSortDir * (p1.Vmin != p2.Vmin ? p1.Vmin.CompareTo(p2.Vmin) :
							p1.Name.CompareTo(p2.Name)));
				    break;

				    case PolarSortStyle.LoadMin:
					    base.Sort((p1,p2) => 
							PolarSortDir * (p1.LoadMin != p2.LoadMin ? p1.LoadMin.CompareTo(p2.LoadMin) :
							p1.Name.CompareTo(p2.Name)));
				    break;

				    case PolarSortStyle.Emax:
					    base.Sort((p1,p2) =>
							PolarSortDir * (p1.EMax != p2.EMax ? p1.EMax.CompareTo(p2.EMax) :
							p1.Name.CompareTo(p2.Name)));
				    break;
			    }
		    }

		/// <summary>
		/// Gives equal weight to four Globals similarity measures; for example, scores of 1, 1, 0.5
		/// and 0.5 give 0.75. MatchName treats a result of 1 as an exact match.
		/// </summary>
		public double MatchName_Match(string s1, string s2)
		    {
			    return 
				    0.25 * Globals.StrMatchLev(s1, s2) + 
				    0.25 * Globals.StrMatchSim(s1, s2) + 
				    0.25 * Globals.StrMatchTri(s1, s2) +
			        0.25 * Globals.StrMatchSex(s1, s2);
		    }

		/// <summary>
		/// Keeps only letters, digits and '-' and upper-cases them, so " Std. class" becomes
		/// "STDCLASS" and "LS 6-18" becomes "LS6-18". A null argument throws at s1.Length.
		/// </summary>
		public string MatchName_MakeStr(string s1)
		    {
                string Result = "";
                int i;
			    for (i=0; i < s1.Length; i++)
			    {
				    if (Char.IsDigit(s1[i]) || Char.IsLetter(s1[i]) || s1[i] == '-')
				    {
					    Result = Result + Char.ToUpper(s1[i]).ToString();
				    }
			    }
			    return Result;
		    }

		/// <summary>
		/// LoadDefaults adds these table entries to the list. Names that start with a space still
		/// match normally, because MatchName_MakeStr drops spaces.
		/// </summary>
		public IPolar[] DefinedPolars = new IPolar[]{
			new PolarImplementation.Polar(" Club. class", 1.71, -2.43, 1.46, 20, 30),
			new PolarImplementation.Polar(" Std. class", 1.65, -2.55, 1.58, 20, 30),
			new PolarImplementation.Polar(" 15m class", 1.39, -2.26, 1.51, 20, 33),
			new PolarImplementation.Polar(" 18m class", 1.05, -1.42, 0.93, 20, 36),
			new PolarImplementation.Polar(" Open class", 1.05, -1.69, 1.11, 20, 42),
			new PolarImplementation.Polar(" Ultralight", 2.51, -3.22, 1.68, 17, 29),
			new PolarImplementation.Polar(" Hang glider", 17.21, -13.59, 3.55, 10, 10),
			new PolarImplementation.Polar("Antares 18m", 1.42, -2.33, 1.43, 20, 43),
			new PolarImplementation.Polar("Antares 20m", 1.17, -2.00, 1.33, 20, 38),
			new PolarImplementation.Polar("Apis 13m", 1.71, -2.43, 1.46, 16, 20),
			new PolarImplementation.Polar("ASH 22BLE", 1.09, -1.58, 0.96, 20, 34),
			new PolarImplementation.Polar("ASH 25", 1.05, -1.69, 1.11, 20, 42),
			new PolarImplementation.Polar("ASH 25E", 1.05, -1.69, 1.11, 20, 42),
			new PolarImplementation.Polar("ASH 26", 1.05, -1.42, 0.93, 20, 36),
			new PolarImplementation.Polar("ASH 26E", 1.46, -2.53, 1.64, 20, 34),
			new PolarImplementation.Polar("ASK 13", 3.02, -4.36, 2.38, 20, 30),
			new PolarImplementation.Polar("ASK 21", 2.50, -4.08, 2.40, 20, 30),
			new PolarImplementation.Polar("ASK 23", 2.15, -3.04, 1.74, 20, 30),
			new PolarImplementation.Polar("Astir CS", 2.04, -3.09, 1.86, 20, 30),
			new PolarImplementation.Polar("ASW 15", 2.04, -2.90, 1.66, 20, 30),
			new PolarImplementation.Polar("ASW 17", 1.27, -1.94, 1.30, 20, 30),
			new PolarImplementation.Polar("ASW 19", 1.66, -2.36, 1.45, 20, 30),
			new PolarImplementation.Polar("ASW 20C", 1.02, -1.26, 0.91, 20, 30),
			new PolarImplementation.Polar("ASW 20", 1.18, -1.53, 1.00, 20, 30),
			new PolarImplementation.Polar("ASW 22", 1.31, -1.86, 1.05, 20, 30),
			new PolarImplementation.Polar("ASW 24", 1.58, -2.21, 1.27, 20, 31),
			new PolarImplementation.Polar("ASW 27", 1.28, -2.21, 1.53, 20, 35),
			new PolarImplementation.Polar("ASW 28", 1.39, -1.86, 1.10, 20, 29),
			new PolarImplementation.Polar("Atos", 7.73, -5.72, 1.78, 8.3, 10),
			new PolarImplementation.Polar("Atos VX", 7.85, -5.88, 1.72, 8.3, 9),
			new PolarImplementation.Polar("Carat", 2.33, -4.10, 2.60,  20, 40),
			new PolarImplementation.Polar("Cirrus 18m", 2.30, -3.46, 1.90,  20, 30),
			new PolarImplementation.Polar("Cir.L265", 1.29, -1.36, 0.77, 20, 28),
			new PolarImplementation.Polar("Cirrus Std.", 1.71, -2.43, 1.46, 20, 30),
			new PolarImplementation.Polar("Club Astir", 2.11, -2.94, 1.68, 20, 30),
			new PolarImplementation.Polar("Cobra", 2.08, -3.41, 2.07, 20, 30),
			new PolarImplementation.Polar("DG100", 1.94, -2.90, 1.69, 20, 30),
			new PolarImplementation.Polar("DG200", 1.15, -1.64, 1.17, 20, 30),
			new PolarImplementation.Polar("DG300", 1.65, -2.55, 1.58, 20, 30),
			new PolarImplementation.Polar("DG400", 1.13, -1.84, 1.40, 20, 30),
			new PolarImplementation.Polar("DG400/17m", 1.58, -2.72, 1.78, 20, 30),
			new PolarImplementation.Polar("DG500M", 1.44, -2.27, 1.44, 20, 35),
			new PolarImplementation.Polar("DG500/20m", 1.47, -2.35, 1.51, 20, 35),
			new PolarImplementation.Polar("DG500 TR", 1.51, -2.44, 1.61, 20, 30),
			new PolarImplementation.Polar("DG600", 1.31, -2.09, 1.38, 20, 30),
			new PolarImplementation.Polar("DG600/17m", 1.64, -2.47, 1.43, 20, 32),
			new PolarImplementation.Polar("DG800/15m", 0.92, -1.11, 0.81, 20, 36),
			new PolarImplementation.Polar("DG800/18m", 1.05, -1.42, 0.93, 20, 36),
			new PolarImplementation.Polar("DG1000/18m", 2.51, -4.30, 2.48, 20, 30),
			new PolarImplementation.Polar("DG1000/20m", 2.66, -4.52, 2.45, 20, 28),
			new PolarImplementation.Polar("Dimona", 2.41, -3.70, 2.58, 20, 30),
			new PolarImplementation.Polar("Discus", 1.58, -2.46, 1.54, 20, 33),
			new PolarImplementation.Polar("Discus 2", 2.14, -3.87, 2.38, 20, 33),
			new PolarImplementation.Polar("Duo Discus", 1.56, -2.25, 1.34, 20, 31),
			new PolarImplementation.Polar("G102 club", 1.69, -2.03, 1.22, 20, 30),
			new PolarImplementation.Polar("G103 acro", 2.15, -3.23, 1.84, 20, 30),
			new PolarImplementation.Polar("H205", 1.78, -2.13, 1.20, 20, 30),
			new PolarImplementation.Polar("H304", 1.15, -1.57, 1.20, 20, 30),
			new PolarImplementation.Polar("H304CZ", 1.54, -2.42, 1.56, 20, 36),
			new PolarImplementation.Polar("H304CZ17", 1.38, -1.90, 1.16, 20, 35),
			new PolarImplementation.Polar("Hornet", 1.70, -2.44, 1.47, 20, 34),
			new PolarImplementation.Polar("IS28B2", 2.57, -4.24, 2.53, 20, 34),
			new PolarImplementation.Polar("IS29D2", 1.81, -2.31, 1.29, 20, 34),
			new PolarImplementation.Polar("Jantar 1", 3.01, -5.57, 3.23, 20, 30),
			new PolarImplementation.Polar("Jantar 2b", 1.57, -2.36, 1.35, 20, 30),
			new PolarImplementation.Polar("Jantar St2", 2.12, -3.56, 2.17, 20, 30),
			new PolarImplementation.Polar("Jantar St3", 2.26, -4.10, 2.67, 20, 30),
			new PolarImplementation.Polar("Janus 3", 1.75, -2.80, 1.80, 20, 30),
			new PolarImplementation.Polar("Janus B", 1.58, -2.44, 1.57, 20, 30),
			new PolarImplementation.Polar("Janus C", 1.62, -2.67, 1.72, 20, 30),
			new PolarImplementation.Polar("Janus CM", 1.56, -2.96, 2.10, 20, 39),
			new PolarImplementation.Polar("Jeans Astir", 1.78, -2.41, 1.51, 20, 30),
			new PolarImplementation.Polar("LAK17-15m", 1.28, -2.21, 1.53, 20, 35),
			new PolarImplementation.Polar("LAK17-18m", 1.05, -1.42, 0.93, 20, 36),
			new PolarImplementation.Polar("LAK19-18m", 1.24, -1.61, 0.97, 20, 30),
			new PolarImplementation.Polar("LAK19-15m", 1.62, -2.50, 1.52, 20, 32),
			new PolarImplementation.Polar("LS 1cd", 2.21, -3.08, 1.67, 20, 30),
			new PolarImplementation.Polar("LS 1", 1.81, -2.61, 1.57, 20, 30),
			new PolarImplementation.Polar("LS 3 17m", 2.26, -3.81, 2.16, 20, 30),
			new PolarImplementation.Polar("LS 3", 1.61, -2.50, 1.60, 20, 30),
			new PolarImplementation.Polar("LS 4", 1.94, -3.35, 2.10, 20, 30),
			new PolarImplementation.Polar("LS 6", 1.22, -1.74, 1.22, 20, 33),
			new PolarImplementation.Polar("LS 6-18", 1.05, -1.42, 0.93, 20, 36),
			new PolarImplementation.Polar("LS 7", 1.78, -3.03, 1.93, 20, 30),
			new PolarImplementation.Polar("LS 8", 2.14, -3.87, 2.38, 20, 33),
			new PolarImplementation.Polar("LS 8-18", 1.64, -2.47, 1.43, 20, 32),
			new PolarImplementation.Polar("Mini Nimbus", 1.24, -1.58, 1.03, 20, 33),
			new PolarImplementation.Polar("Mistral", 2.14, -2.98, 2.03, 20, 30),
			new PolarImplementation.Polar("Mosquito", 1.13, -1.28, 0.83, 20, 34),
			new PolarImplementation.Polar("Nimbus 2", 1.41, -2.10, 1.28, 20, 30),
			new PolarImplementation.Polar("Nimbus 2C", 1.50, -2.25, 1.34, 20, 30),
			new PolarImplementation.Polar("Nimbus 3", 0.90, -1.15, 0.76, 20, 30),
			new PolarImplementation.Polar("Nimbus 3D", 0.90, -1.15, 0.76, 20, 30),
			new PolarImplementation.Polar("Nimbus 4", 1.09, -1.58, 0.96, 20, 34),
			new PolarImplementation.Polar("Nimbus 4T", 1.42, -2.40, 1.44, 20, 34),
			new PolarImplementation.Polar("Nimbus 4M", 1.18, -1.75, 1.04, 20, 34),
			new PolarImplementation.Polar("Nimbus 4D ", 1.05, -1.69, 1.11, 20, 42),
			new PolarImplementation.Polar("Nimbus 4DM", 1.05, -1.69, 1.11, 20, 42),
			new PolarImplementation.Polar("Nimbus 4DT", 1.05, -1.69, 1.11, 20, 42),
			new PolarImplementation.Polar("Phoebus A", 1.28, -1.43, 1.35, 20, 30),
			new PolarImplementation.Polar("Phoebus B", 1.34, -2.16, 1.39, 20, 30),
			new PolarImplementation.Polar("Phoebus C", 1.28, -1.43, 0.85, 20, 30),
			new PolarImplementation.Polar("Pegase", 1.86, -2.66, 1.52, 20, 32),
			new PolarImplementation.Polar("PIK 20E", 1.63, -2.98, 2.05, 20, 30),
			new PolarImplementation.Polar("PIK 20D", 1.59, -2.97, 2.10, 20, 30),
			new PolarImplementation.Polar("PW5 Smyk", 2.51, -3.22, 1.68, 17, 29),
			new PolarImplementation.Polar("Pirat", 2.29, -2.62, 1.36, 20, 30),
			new PolarImplementation.Polar("Puchacz", 2.08, -2.50, 1.42, 20, 30),
			new PolarImplementation.Polar("S-10", 2.31, -5.38, 3.87, 20, 30),
			new PolarImplementation.Polar("SF26", 3.03, -4.57, 2.47, 20, 30),
			new PolarImplementation.Polar("SF27M", 1.59, -2.28, 1.51, 20, 30),
			new PolarImplementation.Polar("SF27", 3.64, -5.72, 2.89, 20, 30),
			new PolarImplementation.Polar("SF34", 1.80, -2.60, 1.65, 20, 30),
			new PolarImplementation.Polar("SGS 1-26", 3.45, -3.87, 1.90, 20, 30),
			new PolarImplementation.Polar("Speed Astir", 1.37, -1.94, 1.31, 20, 30),
			new PolarImplementation.Polar("Std Libelle", 2.14, -3.00, 1.70, 20, 30),
			new PolarImplementation.Polar("St.Cirrus", 1.63, -1.95, 1.11, 20, 30),
			new PolarImplementation.Polar("SZD 51-1", 2.76, -3.86, 2.01, 20, 30),
			new PolarImplementation.Polar("SZD 53-1", 2.54, -4.63, 2.75, 20, 30),
			new PolarImplementation.Polar("SZD 55", 1.58, -2.46, 1.54, 20, 30),
			new PolarImplementation.Polar("Twin Ast.II", 1.61, -1.95, 1.20, 20, 30),
			new PolarImplementation.Polar("Twin Ast.I", 1.92, -3.16, 2.03, 20, 30),
			new PolarImplementation.Polar("Twin Ast.3", 1.92, -2.75, 1.60, 20, 30),
			new PolarImplementation.Polar("Ventus", 1.21, -1.78, 1.20, 20, 33),
			new PolarImplementation.Polar("Ventus A", 1.39, -2.26, 1.51, 20, 33),
			new PolarImplementation.Polar("VentusA/16m", 1.29, -1.89, 1.20, 20, 33),
			new PolarImplementation.Polar("Ventus B", 1.63, -2.68, 1.69, 20, 35),
			new PolarImplementation.Polar("VentusB/16m", 1.29, -1.89, 1.20, 20, 33),
			new PolarImplementation.Polar("VentusC/17m", 1.64, -2.47, 1.43, 20, 32),
			new PolarImplementation.Polar("Ventus C", 1.63, -2.68, 1.69, 20, 35),
			new PolarImplementation.Polar("Ventus2/15m", 1.28, -2.21, 1.53, 20, 35),
			new PolarImplementation.Polar("Ventus2/18m", 1.05, -1.42, 0.93, 20, 34),
			new PolarImplementation.Polar("Ventus 2CM", 0.99, -1.42, 0.98, 20, 39),
			new PolarImplementation.Polar("W.Wing Falcon", 16.25, -7.31, 1.79, 8.3, 9),
			new PolarImplementation.Polar("W.Wing Eagle", 25.52, -17.65, 4.09, 8.3, 9),
			new PolarImplementation.Polar("W.Wing U/S", 27.29, -21.19, 5.07, 8.3, 9),
			new PolarImplementation.Polar("W.Wing Sport2", 20.58, -15.83, 5.96, 8.3, 9),
			new PolarImplementation.Polar("WillsWing U2", 20.38, -16.72, 4.28, 8.3, 9),
			new PolarImplementation.Polar("W.Wing Talon", 16.19, -13.72, 3.76, 8.3, 9)
		};
	}
}
