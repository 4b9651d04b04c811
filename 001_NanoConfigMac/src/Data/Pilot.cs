/*
 * Holds one pilot-and-glider record as six text fields and gives it value behaviour. ToString
 * joins the fields into one readable line. CompareTo orders records field by field. Equals treats
 * two records as the same when all six fields match, and it checks them in the same order
 * CompareTo uses.
 */
using System;

namespace NanoConfig.Data
{
    /// <summary>
    /// This structure holds all the informations related to the pilot.
    /// </summary>
    public class Pilot : IComparable
    {
        public string PilotName { get; set; }
        public string CopilotName { get; set; }
        public string GliderType { get; set; }
        public string Registration { get; set; }
        public string Class { get; set; }
        public string CompetitionID { get; set; }
        /// <summary>
        /// Puts the pilot name first and the other five fields in parentheses, e.g. "P (C, G, R, K,
        /// X1)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}, {2}, {3}, {4}, {5})",
                PilotName, CopilotName, GliderType, Registration,
                Class, CompetitionID);
        }

        /// <summary>
        /// Orders by pilot name, then copilot, glider type, registration, class and competition ID,
        /// and the first field that differs decides. A null argument sorts this record after it by
        /// returning 1, and an argument that is not a Pilot throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            Pilot compareTo = obj as Pilot;
            if (compareTo == null)
                throw new ArgumentException();

            // Each comparison is kept in retVal and returned as soon as it is non-zero, so later
            // fields only break ties.
            int retVal;
            if((retVal = PilotName.CompareTo(compareTo.PilotName))!=0)
                return retVal;
            if ((retVal = CopilotName.CompareTo(compareTo.CopilotName)) != 0)
                return retVal;
            if ((retVal = GliderType.CompareTo(compareTo.GliderType)) != 0)
                return retVal;
            if ((retVal = Registration.CompareTo(compareTo.Registration)) != 0)
                return retVal;
            if ((retVal = Class.CompareTo(compareTo.Class)) != 0)
                return retVal;

            return CompetitionID.CompareTo(compareTo.CompetitionID);
        }

        /// <summary>
        /// A null argument or one of another type gives false instead of throwing, unlike
        /// CompareTo; otherwise all six fields must match by string equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Pilot p = obj as Pilot;
            if (p == null)
                return false;

            return (this.PilotName == p.PilotName) &&
                (this.CopilotName == p.CopilotName) &&
                (this.GliderType == p.GliderType) &&
                (this.Registration == p.Registration) &&
                (this.Class == p.Class) &&
                (this.CompetitionID == p.CompetitionID);
        }
    }
}
