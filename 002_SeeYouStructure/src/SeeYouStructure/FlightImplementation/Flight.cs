/*
 * Holds a flight recorder's header data (recorder, GPS, crew, glider, competition fields) and its
 * list of UTC fixes. The constructor fills the text fields with "Unknown", the datum with
 * "WGS-1984" and FXA with 100; CoPilot is not set here and starts null. NewFix is a factory that
 * subclasses can override.
 */
namespace SeeYouStructure.FlightImplementation
{
    using System;
    using System.Collections.Generic;

    public class Flight : IFlight
    {
        #region IFlight
        public DateTime UtcDate { get; set;}
        public string FrType { get; set; }
        public string Serial { get; set; }
        public string Manufacture { get; set; }
        public string HwVer { get; set; }
        public string FwVer { get; set; }
        public string GpsEng { get; set; }
        public string GpsDatum { get; set; }
        public string Pilot { get; set; }
        public string CoPilot { get; set; }
        public string Glider { get; set; }
        public string Registration { get; set; }
        public string Cnumber { get; set; }
        public string Cclass { get; set; }
        public int FXA { get; set; }
        public List<IFixUtc> Fixes { get; set; }
        #endregion

        public Flight() {
            Fixes = new List<IFixUtc>();
            FrType = "Unknown";
            Serial = "Unknown";
            Manufacture = "Unknown";
            HwVer = "Unknown";
            FwVer = "Unknown";
            GpsEng = "Unknown";
            GpsDatum = "WGS-1984";
            Pilot = "Unknown";
            Glider = "Unknown";
            Registration = "Unknown";
            Cnumber = "";
            Cclass = "Unknown";
            FXA = 100;
        }

        /// <summary>
        /// Subclasses override this to supply another IFixUtc type; NewFix(fix) builds its copies
        /// through it.
        /// </summary>
        public virtual IFixUtc NewFix() {
            return new FixImplementation.FixUtc();
        }

        /// <summary>
        /// The copy gets whatever type the NewFix() override returns, and Assign then copies the
        /// source's values onto it.
        /// </summary>
        public virtual IFixUtc NewFix(IFixUtc fix) {
            IFixUtc Result = NewFix();
            Result.Assign(fix);
            return Result;
        }

        public virtual void Reset() {
        }

        /// <summary>
        /// Reset runs before anything an override loads, so loading starts from a cleared state.
        /// </summary>
        public virtual void Load() {
            this.Reset();
        }
    }
}
