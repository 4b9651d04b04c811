using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;


namespace SeeYouStructure
{
    public static class IGCParser
    {
        /// <summary>
        /// Scratch values reused by several decoders. While coordinates are split, hour, minute and
        /// second hold degrees, minutes and thousandths of minutes, and lat is also reused for
        /// altitude fields.
        /// </summary>
        private static int hour, minute, second, lat, lon, hhmmss;
        /// <summary>
        /// i is the loop counter in DecodeIJRecord and an index in DecodeLRecord and the
        /// observation-zone parser. j scans the DTE header. result is what Parse returns: 0 at
        /// start, set to -1 by any decoder that meets a malformed field, without stopping the
        /// parse.
        /// </summary>
        private static int i, j, result;
        /// <summary>
        /// Wind direction and speed from the current B or K record. Both are reset to
        /// Globals.NODATA for each record, so wind is set on a fix only when that record carried
        /// both.
        /// </summary>
        private static double WDI, WVE;
        /// <summary>
        /// Fix under construction in DecodeBRecord; it is added to Fixes only at the end of that
        /// method, so any early return leaves it out.
        /// </summary>
        private static IFixUtc tmpUtcFix;
        /// <summary>
        /// The same fix viewed as IFixCU when both the fix and the flight support the extended
        /// fields.
        /// </summary>
        private static IFixCU tmpCUFix;
        /// <summary>
        /// Set by the first LCU::C line of a parse so the task is cleared only once, and later
        /// LCU::C lines add to it.
        /// </summary>
        private static bool SeeYouOverridden;
        /// <summary>
        /// Lets only the first TZN header of a parse set the time-zone offset; Parse turns it back
        /// on.
        /// </summary>
        private static bool UseTzn;

        public class FixExtension
        {
            /// <summary>
            /// Columns count from 1 with the record letter at column 1, so a field at 36..38 is
            /// read as Substring(35, 3).
            /// </summary>
            public int StartByteNumber;
            public int EndByteNumber;
            public string Code;
            /// <summary>
            /// Set in DecodeIJRecord from the code and the field width; ENL and FXA use it
            /// truncated to int.
            /// </summary>
            public double Factor;
        }

        /// <summary>
        /// Returns false when any character is below 32, above 125 or one of the six reserved
        /// characters; an empty string returns true.
        /// </summary>
        public static bool IsStringIgcCompliant(string s)
        {
            // Check for invalid characters
            // Taken from http://www.fai.org/igc/igc_docs/igchtmlch1s2.htm#Metalanguage
            foreach (char c in s)
            {
                if (c < 32 || c > 125) return false; // Invalid range
                if (c == '!' || c == '$' || c == ',' || c == '^' || c == '*' || c == '\\') return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same character test as IsStringIgcCompliant to a single character.
        /// </summary>
        public static bool IsCharIgcCompliant(char c)
        {
            // Check for invalid characters
            // Taken from http://www.fai.org/igc/igc_docs/igchtmlch1s2.htm#Metalanguage
            if (c < 32 || c > 125) return false; // Invalid range
            if (c == '!' || c == '$' || c == ',' || c == '^' || c == '*' || c == '\\') return false;
            return true;
        }

        /// <summary>
        /// With withCRLF the input is taken to end in CRLF already: up to 78 characters pass
        /// unchanged, and a longer string is cut to its first 76 characters plus a new CRLF, so an
        /// 85-character line becomes 78. Without CRLF, anything over 76 characters is cut to 76.
        /// </summary>
        public static string EnsureIgcLineLength(string s, bool withCRLF)
        {
            // The max line length in the igc spec is 76, lines must not be longer than this.
            // Declarations should always be in a buffer of 80 and have CRLF appended for compliancy.
            if (withCRLF)
            {
                if (s.Length > 78) return s.Substring(0, 76) + "\r\n";
            }
            else
            {
                if (s.Length > 76) return s.Substring(0, 76);
            }
            return s;
        }

        /// <summary>
        /// Returns 0, or -1 when a field failed a TryParse check or a date was invalid; int.Parse
        /// failures in other fields throw out of this method instead. Empty lines and unknown
        /// record letters are skipped.
        /// </summary>
        public static int Parse(this IFlight FlightItem, Stream stream)
        {
            // The per-parse flags are static, so they are reset here; otherwise they would carry
            // over from an earlier stream.
            SeeYouOverridden = false;
            UseTzn = true;
            StreamReader reader = new StreamReader(stream);
            string buffer;
            List<FixExtension> fixExtensions = new List<FixExtension>();
            List<FixExtension> kExtensions = new List<FixExtension>();
            result = 0;
            while (!reader.EndOfStream)
            {
                buffer = reader.ReadLine();
                if (!String.IsNullOrEmpty(buffer))
                {
                    switch (buffer[0])
                    {
                        case 'B': DecodeBRecord(FlightItem, buffer, fixExtensions); break;
                        case 'L': DecodeLRecord(FlightItem, buffer); break;
                        case 'K': DecodeKRecord(FlightItem, buffer, kExtensions); break;
                        case 'H': DecodeHRecord(FlightItem, buffer); break;
                        // C lines are decoded only for IFlightCU flights, which carry a task;
                        // other flights ignore them.
                        case 'C': if (!(FlightItem is IFlightCU)) break;
                            DecodeCRecord((FlightItem as IFlightCU).TaskItem, buffer); break;
                        case 'I':
                        case 'J': DecodeIJRecord(buffer, fixExtensions, kExtensions); break;
                        // The GID branch of DecodeHRecord tests the Manufacture set here, so an A
                        // line influences it only if it comes before the GID line.
                        case 'A': DecodeARecord(FlightItem, buffer); break;
                        case 'E': DecodeERecord(FlightItem, buffer); break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps the three-letter code at columns 1-3 to a maker name and leaves Manufacture
        /// unchanged for unknown codes. Everything from column 4 on becomes Serial, and a line
        /// shorter than 4 characters throws.
        /// </summary>
        public static void DecodeARecord(IFlight FlightItem, string buffer)
        {
            switch (buffer.Substring(1, 3))
            {
                case "FIL": FlightItem.Manufacture = "LX Navigation"; break;
                case "LXN": FlightItem.Manufacture = "LX Navigation"; break;
                case "SDI": FlightItem.Manufacture = "LX Navigation"; break;
                case "ZAN": FlightItem.Manufacture = "Zander"; break;
                case "CAM": FlightItem.Manufacture = "Cambridge Aero Instruments"; break;
                case "PES": FlightItem.Manufacture = "Peschges Variometer"; break;
                case "PRT": FlightItem.Manufacture = "Print Technik"; break;
                case "EWA": FlightItem.Manufacture = "EW Avionics"; break;
                case "GCS": FlightItem.Manufacture = "Garrecht Computersysteme"; break;
                case "GAR": FlightItem.Manufacture = "Garmin Co."; break;
            }
            FlightItem.Serial = buffer.Substring(4);
        }

        /// <summary>
        /// Lines of 30 characters or fewer are ignored. Fixed columns: 1-6 time, 7-13 latitude with
        /// hemisphere at 14, 15-22 longitude with hemisphere at 23, 24 validity, then altitudes at
        /// 25-29 and 30-34. Each failed TryParse sets result to -1 and returns without storing the
        /// fix.
        /// </summary>
        public static void DecodeBRecord(IFlight FlightItem, string buffer, List<FixExtension> Extensions)
        {
            int len = buffer.Length;
            // Shorter records must be filtered out.
            if (len > 30)
            {
                WDI = WVE = Globals.NODATA;
                tmpUtcFix = FlightItem.NewFix();

                // Read UTC time
                if (!int.TryParse(buffer.Substring(1, 6), out hhmmss)) { result = -1; return; }
                // Splits HHMMSS: 123456 gives 12, 34 and 56, so UtcTime is 45296 seconds.
                hour = hhmmss / 10000; minute = (hhmmss - hour * 10000) / 100; second = hhmmss - hour * 10000 - minute * 100;
                tmpUtcFix.UtcTime = hour * 3600 + minute * 60 + second;

                // Read latitude and longitude
                if (!int.TryParse(buffer.Substring(7, 7), out lat) || !int.TryParse(buffer.Substring(15, 8), out lon))
                { result = -1; return; }
                // Latitude is DDMMmmm: 4612345 gives 46 degrees, 12 minutes and 345 thousandths,
                // which is 46.20575 degrees. It is converted to radians and negated for S.
                hour = lat / 100000; minute = (lat - hour * 100000) / 1000; second = lat - hour * 100000 - minute * 1000;
                tmpUtcFix.Latitude = ((hour + minute / 60.0 + second / 60000.0) * Math.PI / 180.0) * (buffer[14] == 'S' ? -1 : 1);
                // Longitude has three degree digits: 01523456 gives 15, 23 and 456, negated for W.
                hour = lon / 100000; minute = (lon - hour * 100000) / 1000; second = lon - hour * 100000 - minute * 1000;
                tmpUtcFix.Longitude = ((hour + minute / 60.0 + second / 60000.0) * Math.PI / 180.0) * (buffer[23] == 'W' ? -1 : 1);
                
                // Read fix status
                if (tmpUtcFix is IFixExt)
                {
                    // Only IFixExt fixes keep the validity. Any character other than A or V marks
                    // the fix with UtcTime -1, but the fix is still stored.
                    if (buffer[24].Equals('A')) (tmpUtcFix as IFixExt).Status = FixMode.Ok;
                    else if (buffer[24].Equals('V')) (tmpUtcFix as IFixExt).Status = FixMode.Bad;
                    else tmpUtcFix.UtcTime = -1;
                }

                // Read GPS altitude
                if (!int.TryParse(buffer.Substring(25, 5), out lat)) { result = -1; return; }
                // Columns 25-29 become Altitude; the IAS conversion below depends on this value.
                tmpUtcFix.Altitude = lat;

                // Extended fields are read only when both the fix and the flight are the CU
                // variants; otherwise the fix is stored with time, position and altitude only.
                if (tmpUtcFix is IFixCU && FlightItem is IFlightCU)
                {
                    tmpCUFix = tmpUtcFix as IFixCU;

                    // Read Gsp Alt
                    if (len < 35) return;
                    if (!int.TryParse(buffer.Substring(30, 5), out lat)) { result = -1; return; }
                    tmpCUFix.GA = lat;

                    // Read extensions
                    tmpCUFix.Index = FlightItem.Fixes.Count;
                    tmpCUFix.FXA = FlightItem.FXA;
                    foreach (FixExtension ext in Extensions)
                    {
                        // An extension that runs past the line end ends the method before
                        // Fixes.Add, so the fix is not stored; extensions earlier in the list have
                        // already been written to it.
                        if (ext.EndByteNumber > len) return;
                        string value = buffer.Substring(ext.StartByteNumber - 1, ext.EndByteNumber - ext.StartByteNumber + 1);
                        switch (ext.Code)
                        {
                            // Each value is the raw integer times the factor from DecodeIJRecord,
                            // and non-digits make int.Parse throw out of Parse. HDM and TRM pass
                            // through Globals.MagneticToTrue before scaling, and IAS becomes TAS
                            // using this fix's Altitude.
                            case "ENL": tmpCUFix.ENL = int.Parse(value) * (int)ext.Factor; break;
                            case "FXA": tmpCUFix.FXA = int.Parse(value) * (int)ext.Factor; break;
                            case "GSP": tmpCUFix.GSP = int.Parse(value) * ext.Factor; break;
                            case "HDM": tmpCUFix.HDG = Globals.MagneticToTrue(int.Parse(value)) * ext.Factor; break;
                            case "HDT": tmpCUFix.HDG = int.Parse(value) * ext.Factor; break;
                            case "IAS": tmpCUFix.TAS = Globals.IasToTas(int.Parse(value), tmpUtcFix.Altitude) * ext.Factor; break;
                            case "TAS": tmpCUFix.TAS = int.Parse(value) * ext.Factor; break;
                            case "TRM": tmpCUFix.TRK = Globals.MagneticToTrue(int.Parse(value)) * ext.Factor; break;
                            case "TRT": tmpCUFix.TRK = int.Parse(value) * ext.Factor; break;
                            case "VAR": tmpCUFix.VAR = int.Parse(value) * ext.Factor; break;
                            case "VAT": tmpCUFix.VAR = int.Parse(value) * ext.Factor; break;
                            case "WDI": WDI = int.Parse(value) * ext.Factor; break;
                            case "WVE": WVE = int.Parse(value) * ext.Factor; break;
                        }
                    }
                    // Wind components are set only when both WDI and WVE pass Extensions.HasValue.
                    // WDI already carries the Globals.DEG2RAD factor from DecodeIJRecord; WX takes
                    // the sine part and WY the cosine part.
                    if (SeeYouStructure.Extensions.HasValue(WDI) && SeeYouStructure.Extensions.HasValue(WVE))
                    {
                        tmpCUFix.WX = WVE * Math.Sin(WDI);
                        tmpCUFix.WY = WVE * Math.Cos(WDI);
                    }
                }
                FlightItem.Fixes.Add(tmpUtcFix);
            }
        }

        /// <summary>
        /// Column 8 separates the two line types: a point line has its latitude hemisphere there (N
        /// or S in either case), and anything else is read as the declaration header. The header
        /// branch reads up to column 22.
        /// </summary>
        public static void DecodeCRecord(ITask TaskItem, string buffer)
        {
            int century;
            if (!"NnSs".Contains(buffer[8].ToString()))
            {
                // A new header discards the previous takeoff, landing and turnpoints, so each
                // declaration starts empty.
                TaskItem.Takeoff = null;
                TaskItem.Landing = null;
                TaskItem.Clear();
                // Two-digit years above 32 are read as 19xx and the others as 20xx: 95 gives 1995
                // and 23 gives 2023. The same century is used for the flight date.
                if (int.Parse(buffer.Substring(5, 2)) > 32) { century = 1900; } else { century = 2000; }
                // Columns 1-6 hold the declaration DDMMYY and 7-12 its HHMMSS. An impossible date
                // or time leaves DateTime.MinValue, which EncodeCRecord writes back as zeros.
                try { TaskItem.DeclarationDate = new DateTime(century + int.Parse(buffer.Substring(5, 2)), int.Parse(buffer.Substring(3, 2)), int.Parse(buffer.Substring(1, 2)), int.Parse(buffer.Substring(7, 2)), int.Parse(buffer.Substring(9, 2)), int.Parse(buffer.Substring(11, 2)), DateTimeKind.Utc); }
                catch (Exception) { TaskItem.DeclarationDate = DateTime.MinValue; }
                // Columns 13-18 hold the flight date as DDMMYY; a year of 00 copies the
                // declaration date instead.
                if (buffer.Substring(17, 2) != "00")
                {
                    try { TaskItem.FlightDate = new DateTime(century + int.Parse(buffer.Substring(17, 2)), int.Parse(buffer.Substring(15, 2)), int.Parse(buffer.Substring(13, 2))); }
                    catch (Exception) { TaskItem.FlightDate = DateTime.MinValue; }
                }
                else TaskItem.FlightDate = TaskItem.DeclarationDate; // For GPSDump
                // Columns 19-22 are the task id, or 0 when they are not numeric.
                TaskItem.Id = Globals.StrToIntDef(buffer.Substring(19, 4), 0);
            }
            else
            {
                // Point line layout: 7-digit latitude at 1, hemisphere at 8, 8-digit longitude at
                // 9, hemisphere at 17, and the name from 18 on.
                ITaskPoint tp = TaskItem.NewTaskPoint();
                PointFromString(buffer, 1, tp);
                tp.Name = buffer.Substring(18);
                // The first point becomes Takeoff and each later point becomes Landing, demoting
                // the previous Landing to a plain point appended to the task. For points P1..P5,
                // P1 is takeoff, P2..P4 are task points and P5 is landing.
                if (TaskItem.Takeoff == null)
                {
                    TaskItem.Takeoff = tp;
                    TaskItem.Takeoff.Style = TaskPointStyle.TakeOff;
                }
                else
                {
                    if (TaskItem.Landing != null)
                    {
                        TaskItem.Landing.Style = TaskPointStyle.None;
                        TaskItem.Add(TaskItem.Landing);
                    }
                    TaskItem.Landing = tp;
                    TaskItem.Landing.Style = TaskPointStyle.Landing;
                }
            }
        }

        /// <summary>
        /// Writes a header line, then the takeoff, every task point and the landing, each through
        /// EnsureIgcLineLength. Takeoff and Landing must be non-null because their coordinates are
        /// read.
        /// </summary>
        public static void EncodeCRecord(StreamWriter writer, ITask task)
        {
            string tmpLat, tmpLon;
            // The header holds 12 declaration digits, 6 flight-date digits, a 4-digit id and Count
            // minus 2 as two digits, with MinValue dates written as zeros. With Id 7 and Count 5
            // the line ends in 000703.
            writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "C{0}{1}{2:0000}{3:00}\r\n",
                task.DeclarationDate != DateTime.MinValue ? task.DeclarationDate.ToString(@"ddMMyyHHmmss") : "000000000000",
                task.FlightDate != DateTime.MinValue ? task.FlightDate.ToString(@"ddMMyy", NumberFormatInfo.InvariantInfo) : "000000",
                task.Id,
                task.Count - 2),
                true));
            ITaskPoint tp = task.Takeoff;
            // When the first task point sits on the takeoff coordinates, the takeoff line is
            // written as zeros with no name. With an empty task, Count < 1 short-circuits before
            // task[0] is read.
            if (task.Count < 1 || !Tools.IsEqualDouble(task[0].Latitude, tp.Latitude) || !Tools.IsEqualDouble(task[0].Longitude, tp.Longitude))
            {
                // A coordinate equal to Globals.NODATA is written as zeros.
                tmpLat = (tp.Latitude != Globals.NODATA) ? Globals.LatToIgcStr(tp.Latitude, false, false, 'N') : "0000000N";
                tmpLon = (tp.Longitude != Globals.NODATA) ? Globals.LonToIgcStr(tp.Longitude, false, false, 'E') : "00000000E";
            }
            else { tmpLat = "0000000N"; tmpLon = "00000000E"; }
            // Zero coordinates suppress the name, so a zero line carries only its position.
            writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "C{0}{1}{2}\r\n",
                tmpLat,
                tmpLon,
                (tmpLat == "0000000N" && tmpLon == "00000000E") ? "" : tp.Name),
                true));
            // This loop's i is a local and leaves the static field i untouched.
            for (int i = 0; i < task.Count; i++)
            {
                tp = task[i];
                tmpLat = (tp.Latitude != Globals.NODATA) ? Globals.LatToIgcStr(tp.Latitude, false, false, 'N') : "0000000N";
                tmpLon = (tp.Longitude != Globals.NODATA) ? Globals.LonToIgcStr(tp.Longitude, false, false, 'E') : "00000000E";
                writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "C{0}{1}{2}\r\n",
                    tmpLat,
                    tmpLon,
                    (tmpLat == "0000000N" && tmpLon == "00000000E") ? "" : tp.Name),
                    true));
            }
            tp = task.Landing;
            // The landing follows the same rule, compared against the last task point.
            if (task.Count < 1 || !Tools.IsEqualDouble(task[task.Count - 1].Latitude, tp.Latitude) || !Tools.IsEqualDouble(task[task.Count - 1].Longitude, tp.Longitude))
            {
                tmpLat = (tp.Latitude != Globals.NODATA) ? Globals.LatToIgcStr(tp.Latitude, false, false, 'N') : "0000000N";
                tmpLon = (tp.Longitude != Globals.NODATA) ? Globals.LonToIgcStr(tp.Longitude, false, false, 'E') : "00000000E";
            }
            else { tmpLat = "0000000N"; tmpLon = "00000000E"; }
            writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "C{0}{1}{2}\r\n",
                tmpLat,
                tmpLon,
                (tmpLat == "0000000N" && tmpLon == "00000000E") ? "" : tp.Name),
                true));
            // Flushes but leaves the writer open for further records.
            writer.Flush();
        }

        /// <summary>
        /// Sets Event for any E line whose columns 8-9 are not OA; a line shorter than 10
        /// characters throws. Flights that are not IFlightCU ignore E lines.
        /// </summary>
        public static void DecodeERecord(IFlight FlightItem, string buffer)
        {
            if (buffer[0].Equals('E'))
            {
                if (FlightItem is IFlightCU)
                {
                    // Get code (8-9)
                    if (!buffer.Substring(8, 2).Equals("OA")) (FlightItem as IFlightCU).Event = true;
                }
            }
        }

        /// <summary>
        /// Handles only H lines whose second letter is F, O, P or S, and the code at columns 2-4
        /// picks the target field. ep is the index after the first colon, or 0 when there is none,
        /// so a line without a colon yields the whole line as the value.
        /// </summary>
        public static void DecodeHRecord(IFlight FlightItem, string buffer)
        {
            int century, ep;
            if (buffer[0].Equals('H'))
            {
                if (buffer[1].Equals('F') || buffer[1].Equals('O') || buffer[1].Equals('P') || buffer[1].Equals('S'))
                {
                    // Get start of data value
                    ep = buffer.IndexOf(':') + 1;

                    string hCode = buffer.Substring(2, 3);
                    switch (hCode)
                    {
                        case "DTE":
                            // DTE skips to the first digit from column 5 on and reads DDMMYY:
                            // HFDTEDATE:150723 finds 15 at index 10 and gives 15 July 2023. An
                            // invalid date stores MinValue and sets result to -1; a line with no
                            // digit runs past its end and throws.
                            j = 5;
                            while (!char.IsNumber(buffer[j])) j++;
                            if (int.Parse(buffer.Substring(j + 4, 2)) > 32) { century = 1900; } else { century = 2000; }
                            try { FlightItem.UtcDate = new DateTime(century + int.Parse(buffer.Substring(j + 4, 2)), int.Parse(buffer.Substring(j + 2, 2)), int.Parse(buffer.Substring(j, 2))); }
                            catch (Exception) { FlightItem.UtcDate = DateTime.MinValue; result = -1; }
                            break;
                        case "FXA":
                            // FXA takes the three digits at columns 5-7, not the text after a
                            // colon.
                            FlightItem.FXA = int.Parse(buffer.Substring(5, 3));
                            break;
                        case "PLT":
                            FlightItem.Pilot = buffer.Substring(ep);
                            break;
                        case "GTY":
                            FlightItem.Glider = buffer.Substring(ep);
                            break;
                        case "GID":
                            // When Manufacture is the name mapped from A code CAM, a GID line
                            // containing GLIDERTYPE in any case sets Glider. Any other GID line
                            // from that recorder sets Cnumber from column 5 on, label included.
                            // For all other makers GID sets Registration.
                            if (FlightItem.Manufacture == "Cambridge Aero Instruments")
                            {
                                if (buffer.ToUpper().Contains("GLIDERTYPE")) FlightItem.Glider = buffer.Substring(ep);
                                else FlightItem.Cnumber = buffer.Substring(5);
                            }
                            else
                                FlightItem.Registration = buffer.Substring(ep);
                            break;
                        case "DTM":
                            FlightItem.GpsDatum = buffer.Substring(ep);
                            break;
                        case "CM2":
                            FlightItem.CoPilot = buffer.Substring(ep);
                            break;
                        case "GPS":
                            FlightItem.GpsEng = buffer.Substring(ep);
                            break;
                        case "FTY":
                            FlightItem.FrType = buffer.Substring(ep);
                            break;
                        case "CCL":
                            FlightItem.Cclass = buffer.Substring(ep);
                            break;
                        case "CID":
                            FlightItem.Cnumber = buffer.Substring(ep);
                            break;
                        case "TZN":
                            // Only the first TZN line counts. UseTzn is cleared before parsing, so
                            // an unparsable first value also blocks later ones and the offset is
                            // left as it was. Hours become seconds: 2 gives 7200.
                            if (FlightItem is IFlightCU)
                            {
                                if (UseTzn)
                                {
                                    try
                                    {
                                        UseTzn = false;
                                        (FlightItem as IFlightCU).TimeZoneOffset = int.Parse(buffer.Substring(ep)) * 3600;
                                    }
                                    catch (Exception) { ; }
                                }
                            }
                            break;
                        case "ATS":
                            // ATS and ELV must be whole integers; a non-numeric value throws out
                            // of Parse.
                            if (FlightItem is IFlightCU)
                                (FlightItem as IFlightCU).AptPressure = int.Parse(buffer.Substring(ep));
                            break;
                        case "ELV":
                            if (FlightItem is IFlightCU)
                                (FlightItem as IFlightCU).AptElevation = int.Parse(buffer.Substring(ep));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one H line for each field that has a value, in a fixed order, then flushes; empty
        /// strings and NODATA numbers are skipped. The DTE and FXA lines have a fixed width and
        /// skip the length check.
        /// </summary>
        public static void EncodeHRecord(StreamWriter writer, IFlight flightInfo)
        {
            if (flightInfo.UtcDate != DateTime.MinValue) writer.Write(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "DTE", flightInfo.UtcDate.ToString(@"ddMMyy", NumberFormatInfo.InvariantInfo)));
            // FXA is capped at 999 to fit three digits.
            if (flightInfo.FXA != Globals.NODATA) writer.Write(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1:000}\r\n", "FXA", Math.Min(flightInfo.FXA, 999)));
            if (!String.IsNullOrEmpty(flightInfo.Pilot)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "PLTPILOT:", flightInfo.Pilot), true));
            if (!String.IsNullOrEmpty(flightInfo.CoPilot)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "CM2CREW2:", flightInfo.CoPilot), true));
            if (!String.IsNullOrEmpty(flightInfo.Glider)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "GTYGLIDERTYPE:", flightInfo.Glider), true));
            if (!String.IsNullOrEmpty(flightInfo.Registration)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "GIDGLIDERID:", flightInfo.Registration), true));
            // When no datum is set, the datum line is still written, with a fixed WGS-1984 value.
            if (!String.IsNullOrEmpty(flightInfo.GpsDatum)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "DTMDTM100GPSDATUM:", flightInfo.GpsDatum), true));
            else writer.Write("HFDTMDTM100GPSDATUM:WGS-1984\r\n");
            // The firmware and hardware lines use codes that DecodeHRecord has no case for, so
            // they are not read back by Parse.
            if (!String.IsNullOrEmpty(flightInfo.FwVer)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "RFWFIRMWAREVERSION:", flightInfo.FwVer), true));
            if (!String.IsNullOrEmpty(flightInfo.HwVer)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "RHWHARDWAREVERSION:", flightInfo.HwVer), true));
            if (!String.IsNullOrEmpty(flightInfo.FrType)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "FTYFRTYPE:", flightInfo.FrType), true));
            if (!String.IsNullOrEmpty(flightInfo.GpsEng)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "GPS:", flightInfo.GpsEng), true));
            if (!String.IsNullOrEmpty(flightInfo.Cnumber)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "CIDCOMPETITIONID:", flightInfo.Cnumber), true));
            if (!String.IsNullOrEmpty(flightInfo.Cclass)) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "CCLCOMPETITIONCLASS:", flightInfo.Cclass), true));

            if (flightInfo is IFlightCU)
            {
                IFlightCU flight = (IFlightCU)flightInfo;
                // TimeZoneOffset is in seconds and is written as whole hours by integer division:
                // 5400 is written as 1, which reads back as 3600.
                if (flight.TimeZoneOffset != Globals.NODATA) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "TZNTIMEZONE:", flight.TimeZoneOffset / 3600), true));
                if (flight.AptPressure != Globals.NODATA) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "ATS:", flight.AptPressure), true));
                if (flight.AptElevation != Globals.NODATA) writer.Write(EnsureIgcLineLength(String.Format(NumberFormatInfo.InvariantInfo, "HF{0}{1}\r\n", "ELV:", flight.AptElevation), true));
            }
            writer.Flush();
        }

        /// <summary>
        /// Applies K-line extension values to the last fix already stored. A K line before any B
        /// line changes nothing, and one after a B line that was not stored changes the previous
        /// fix. There is no line-length check here, so a field past the end throws.
        /// </summary>
        public static void DecodeKRecord(IFlight FlightItem, string buffer, List<FixExtension> Extensions)
        {
            if (buffer[0].Equals('K'))
            {
                if (FlightItem.Fixes.Count > 0)
                {
                    if (FlightItem.Fixes[FlightItem.Fixes.Count - 1] is IFixCU)
                    {
                        WDI = WVE = Globals.NODATA;
                        // This local tmpCUFix hides the static field of the same name.
                        IFixCU tmpCUFix = FlightItem.Fixes[FlightItem.Fixes.Count - 1] as IFixCU;
                        foreach (var ext in Extensions)
                        {
                            string value = buffer.Substring(ext.StartByteNumber - 1, ext.EndByteNumber - ext.StartByteNumber + 1);
                            switch (ext.Code)
                            {
                                case "ENL": tmpCUFix.ENL = int.Parse(value) * (int)ext.Factor; break;
                                case "FXA": tmpCUFix.FXA = int.Parse(value) * (int)ext.Factor; break;
                                case "GSP": tmpCUFix.GSP = int.Parse(value) * ext.Factor; break;
                                case "HDM": tmpCUFix.HDG = Globals.MagneticToTrue(int.Parse(value)) * ext.Factor; break;
                                case "HDT": tmpCUFix.HDG = int.Parse(value) * ext.Factor; break;
                                // IAS is converted using the Altitude already stored on that fix.
                                case "IAS": tmpCUFix.TAS = Globals.IasToTas(int.Parse(value), tmpCUFix.Altitude) * ext.Factor; break;
                                case "TAS": tmpCUFix.TAS = int.Parse(value) * ext.Factor; break;
                                case "TRM": tmpCUFix.TRK = Globals.MagneticToTrue(int.Parse(value)) * ext.Factor; break;
                                case "TRT": tmpCUFix.TRK = int.Parse(value) * ext.Factor; break;
                                case "VAR": tmpCUFix.VAR = int.Parse(value) * ext.Factor; break;
                                case "VAT": tmpCUFix.VAR = int.Parse(value) * ext.Factor; break;
                                case "WDI": WDI = int.Parse(value) * ext.Factor; break;
                                case "WVE": WVE = int.Parse(value) * ext.Factor; break;
                            }
                        }
                        if (SeeYouStructure.Extensions.HasValue(WDI) && SeeYouStructure.Extensions.HasValue(WVE))
                        {
                            tmpCUFix.WX = WVE * Math.Sin(WDI);
                            tmpCUFix.WY = WVE * Math.Cos(WDI);
                        }
                    }
                }
            }
        }

        public static void DecodeIJRecord(string buffer, List<FixExtension> FixExtensions, List<FixExtension> KExtensions)
        {
            if (buffer[0].Equals('I') || buffer[0].Equals('J'))
            {
                int n;
                // A missing or non-numeric count sets result to -1. A group past the line end, or
                // with non-numeric columns, throws.
                if (buffer.Length < 3 || !int.TryParse(buffer.Substring(1, 2), out n)) { result = -1; return; }
                // The loop counter is the static field i.
                for (i = 0; i < n; i++)
                {
                    FixExtension ext = new FixExtension();
                    ext.StartByteNumber = Int32.Parse(buffer.Substring(3 + i * 7, 2));
                    ext.EndByteNumber = Int32.Parse(buffer.Substring(5 + i * 7, 2));
                    ext.Code = buffer.Substring(7 + i * 7, 3);
                    switch (ext.Code)
                    {
                        // Speed fields get 1/3.6 divided by ten for each digit beyond three: a
                        // 3-digit field at 36-38 gets 1/3.6 and a 4-digit one at 36-39 gets 1/36.
                        // Angle fields get Globals.DEG2RAD, and VAR and unknown codes get 1.
                        case "GSP": ext.Factor = (0.2777777777777778) / Math.Pow(10, (ext.EndByteNumber - ext.StartByteNumber - 2)); break;
                        case "TAS": ext.Factor = (0.2777777777777778) / Math.Pow(10, (ext.EndByteNumber - ext.StartByteNumber - 2)); break;
                        case "IAS": ext.Factor = (0.2777777777777778) / Math.Pow(10, (ext.EndByteNumber - ext.StartByteNumber - 2)); break;
                        case "TRT": ext.Factor = Globals.DEG2RAD; break;
                        case "TRM": ext.Factor = Globals.DEG2RAD; break;
                        case "HDT": ext.Factor = Globals.DEG2RAD; break;
                        case "HDM": ext.Factor = Globals.DEG2RAD; break;
                        case "VAR": ext.Factor = 1; break;
                        case "WVE": ext.Factor = (0.2777777777777778) / Math.Pow(10, (ext.EndByteNumber - ext.StartByteNumber - 2)); break;
                        case "WDI": ext.Factor = Globals.DEG2RAD; break;
                        default: ext.Factor = 1; break;
                    }
                    if (buffer[0].Equals('I')) FixExtensions.Add(ext);
                    else KExtensions.Add(ext);
                }
            }
        }

        /// <summary>
        /// Only IFlightCU flights read L lines. LCU:: lines carry C, H or task-property records
        /// after the 5-character prefix. LSEEYOU lines carry soaring settings or task properties
        /// after 8 characters. LCUM and LXCM lines carry task properties after 4.
        /// </summary>
        private static void DecodeLRecord(IFlight FlightItem, string buffer)
        {
            if (buffer[0].Equals('L'))
            {
                if (!(FlightItem is IFlightCU)) return;
                IFlightCU flight = FlightItem as IFlightCU;
                if (buffer.StartsWith("LCU::"))
                {
                    // LXNAV SeeYou
                    switch (buffer[5])
                    {
                        // The first LCU::C line of a parse clears any task decoded from plain C
                        // lines. Stripping the prefix puts the C at index 0, so the column offsets
                        // in DecodeCRecord line up.
                        case 'C': if (!SeeYouOverridden) { SeeYouOverridden = true; flight.TaskItem.Clear(); }
                            DecodeCRecord(flight.TaskItem, buffer.Substring(5)); break;
                        case 'H': DecodeHRecord(FlightItem, buffer.Substring(5)); break;
                        default: DecodeTaskPropertiesRecord(flight.TaskItem, buffer.Substring(5)); break;
                    }
                }
                else if (buffer.StartsWith("LSEEYOU"))
                {
                    // Each key is found anywhere after column 0, ignoring case, and its value runs
                    // to the line end; the first key found ends handling of the line.
                    // SOARINGBEGIN=120 stores 120.
                    if ((i = buffer.IndexOf("SOARINGBEGIN=", StringComparison.CurrentCultureIgnoreCase)) > 0) { flight.SoaringBegin = int.Parse(buffer.Substring(i + 13)); return; }
                    if ((i = buffer.IndexOf("SOARINGEND=", StringComparison.CurrentCultureIgnoreCase)) > 0) { flight.SoaringEnd = int.Parse(buffer.Substring(i + 11)); return; }
                    if ((i = buffer.ToUpper().IndexOf("PUREGLIDER=", StringComparison.CurrentCultureIgnoreCase)) > 0)
                    {
                        { flight.PureGlider = bool.Parse(buffer.Substring(i + 11)); return; }
                    }
                    // A line with none of these keys drops the 7-letter prefix and one more
                    // character, and the rest is read as task properties.
                    DecodeTaskPropertiesRecord(flight.TaskItem, buffer.Substring(8));
                }
                else if (buffer.StartsWith("LCUM") || buffer.StartsWith("LXCM"))
                {
                    DecodeTaskPropertiesRecord(flight.TaskItem, buffer.Substring(4));
                }
            }
        }

        /// <summary>
        /// The first character selects the record: T task rules, N task name, O the observation
        /// zone of one point, S an extra start point. Any other character is ignored.
        /// </summary>
        private static void DecodeTaskPropertiesRecord(ITaskLX TaskItem, string buffer)
        {
            switch (buffer[0])
            {
                case 'T':
                    int ep = 4, vp = 0, vl = 0;
                    string key, val;
                    // Walks comma-separated KEY=VALUE pairs from index 4. For KEY1=ab,KEY2=cd, the
                    // first pass finds the comma and moves ep to the K of KEY2. The second pass
                    // finds no comma, so vl is negative, val runs to the line end and ep = vp + vl
                    // + 1 = 0 ends the loop.
                    while (ep > 0)
                    {
                        vp = buffer.IndexOf('=', ep) + 1;
                        key = buffer.Substring(ep, vp - ep - 1);
                        vl = buffer.IndexOf(',', ep) - vp;
                        val = vl > 0 ? buffer.Substring(vp, vl) : buffer.Substring(vp);
                        ep = vp + vl + 1;
                        switch (key.ToUpper())
                        {
                            // Unrecognised keys are skipped, and each converter falls back to its
                            // given default when the value does not convert.
                            case "NOSTART": TaskItem.NoStartBeforeTime = Globals.StrToSecDef(val, 0); break;
                            case "TASKTIME": TaskItem.TaskTime = Globals.StrToSecDef(val, 0); break;
                            case "RANDOMORDER": TaskItem.IsRandomOrder = Globals.StrToBoolDef(val, false); break;
                            case "WPDIS": TaskItem.IsWpDist = Globals.StrToBoolDef(val, true); break;
                            case "MINDIS": TaskItem.IsMinDist = Globals.StrToBoolDef(val, true); break;
                            case "NEARDIS": TaskItem.NearDis = Globals.StrToDistDef(val, Globals.NODATA); break;
                            case "NEARALT": TaskItem.NearAlt = Globals.StrToDistDef(val, Globals.NODATA); break;
                            case "MINFINALT": TaskItem.MinFinishAlt = Globals.StrToDistDef(val, Globals.NODATA); break;
                            case "MAXPTS": TaskItem.MaxPts = Globals.StrToIntDef(val, Globals.NODATA); break;
                            case "AFTERPTS": TaskItem.AfterPts = Globals.StrToIntDef(val, Globals.NODATA); break;
                            case "BEFOREPTS": TaskItem.BeforePts = Globals.StrToIntDef(val, Globals.NODATA); break;
                            case "BONUS": TaskItem.Bonus = Globals.StrToDoubleDef(val, Globals.NODATA); break;
                            case "MULTISTART": TaskItem.MultiStart = Globals.StrToBoolDef(val, false); break;
                            case "STARTONENTRY": TaskItem.StartOnEntry = Globals.StrToBoolDef(val, false); break;
                            case "MAXGSP": TaskItem.StartMaxGsp = Globals.StrToDoubleDef(val, Globals.NODATA); break;
                            case "MAXALT": TaskItem.StartMaxAlt = Globals.StrToDoubleDef(val, Globals.NODATA); break;
                            case "BELALT": TaskItem.StartBelowAlt = Globals.StrToDoubleDef(val, Globals.NODATA); break;
                            case "BELTIME": TaskItem.StartBelowTimer = Globals.StrToIntDef(val, Globals.NODATA); break;
                            case "1000M": TaskItem.Finish1000m = Globals.StrToBoolDef(val, false); break;
                        }
                    }
                    break;
                case 'N':
                    TaskItem.Name = buffer.Substring(1);
                    break;
                case 'O':
                    NumberFormatInfo format = new NumberFormatInfo(); format.NumberDecimalSeparator = ".";
                    // Uses the same pair walk as T, from index 1. i is the target point: keys
                    // before any Z apply to point 0, and Z=n switches to point n+1 for the keys
                    // that follow. An index outside the task is ignored.
                    ep = 1; vp = 0; vl = 0; i = 0;
                    while (ep > 0)
                    {
                        vp = buffer.IndexOf('=', ep) + 1;
                        key = buffer.Substring(ep, vp - ep - 1);
                        vl = buffer.IndexOf(',', ep) - vp;
                        val = vl > 0 ? buffer.Substring(vp, vl) : buffer.Substring(vp);
                        ep = vp + vl + 1;
                        if (key.Equals("Z")) i = int.Parse(val) + 1;
                        if (i >= 0 && i < TaskItem.Count)
                        {
                            switch (key.ToUpper())
                            {
                                case "MAXA":
                                case "MAXALT": TaskItem[i].OZ.MaxAlt = Globals.StrToDistDef(val, 0); break;
                                case "R1": TaskItem[i].OZ.R1 = (int)Math.Round(Globals.StrToDistDef(val, ObservationZone.defR1)); break;
                                case "R2": TaskItem[i].OZ.R2 = (int)Math.Round(Globals.StrToDistDef(val, 0)); break;
                                // Angles arrive in degrees and are stored after multiplying by
                                // Globals.DEG2RAD; a value that does not convert falls back to the
                                // given default, such as 180 for A1.
                                case "A1": TaskItem[i].OZ.A1 = Globals.StrToIntDef(val, 180) * Globals.DEG2RAD; break; // From Degree
                                case "A2": TaskItem[i].OZ.A2 = Globals.StrToIntDef(val, 0) * Globals.DEG2RAD; break;
                                case "A12": TaskItem[i].OZ.A12 = Globals.StrToDoubleDef(val, 0) * Globals.DEG2RAD; break;
                                case "STYLE": TaskItem[i].OZ.Style = (ObservationZoneStyle)Globals.StrToIntDef(val, 5); break;
                                case "MOVE": TaskItem[i].OZ.MovePoint = Globals.StrToBoolDef(val, false, true); break;
                                case "REDUCE": TaskItem[i].OZ.ReduceDistance = Globals.StrToBoolDef(val, false, true); break;
                                case "LINE": TaskItem[i].OZ.LineOnly = Globals.StrToBoolDef(val, false, true); break;
                                case "AAT": TaskItem[i].OZ.IsAAT = Globals.StrToBoolDef(val, true, true); break;
                                // Dots are stripped first, so a value such as 4612.345N becomes
                                // 4612345N before fixed-column parsing.
                                case "LAT": TaskItem[i].OZ.AATLat = LatitudeFromString((val.IndexOf('.') < 0) ? val : val.Replace(".", ""), 0); break;
                                case "LON": TaskItem[i].OZ.AATLon = LongitudeFromString((val.IndexOf('.') < 0) ? val : val.Replace(".", ""), 0); break;
                                case "AUTONEXT": TaskItem[i].OZ.IsAutoNext = Globals.StrToBoolDef(val, true, true); break;
                            }
                        }
                    }
                    break;
                case 'S':
                    // Start points use the C point-line layout at offset 1, take observation-zone
                    // scheme 0 and are kept in Starts, apart from the turnpoints.
                    ITaskPoint tp = TaskItem.NewTaskPoint();
                    PointFromString(buffer, 1, tp);
                    tp.Name = buffer.Substring(18);
                    tp.OZ.CopyScheme(0);
                    TaskItem.Starts.Add(tp);
                    break;
            }
        }

        /// <summary>
        /// Reads the C-line point layout at offset: 7-digit DDMMmmm latitude with hemisphere at
        /// offset+7, then 8-digit DDDMMmmm longitude with hemisphere at offset+16. Any letter other
        /// than S or W gives a positive value, and the static hour, minute and second fields serve
        /// as scratch.
        /// </summary>
        private static void PointFromString(string buffer, int offset, IFix fix)
        {
            int latValue = int.Parse(buffer.Substring(offset, 7));
            int lonValue = int.Parse(buffer.Substring(offset + 8, 8));
            hour = latValue / 100000; minute = (latValue - hour * 100000) / 1000; second = latValue - hour * 100000 - minute * 1000;
            fix.Latitude = ((hour + ((double)minute) / 60 + ((double)second) / 60000) * Math.PI / 180) * (buffer[offset + 7] == 'S' ? -1 : 1);
            hour = lonValue / 100000; minute = (lonValue - hour * 100000) / 1000; second = lonValue - hour * 100000 - minute * 1000;
            fix.Longitude = ((hour + ((double)minute) / 60 + ((double)second) / 60000) * Math.PI / 180) * (buffer[offset + 16] == 'W' ? -1 : 1);
        }

        /// <summary>
        /// 4612345N gives (46*60000 + 12*1000 + 345)/60000 = 46.20575 degrees, scaled by
        /// Globals.DEG2RAD and negated for S.
        /// </summary>
        private static double LatitudeFromString(string buffer, int offset)
        {
            int degs = int.Parse(buffer.Substring(offset, 2));
            int mins = int.Parse(buffer.Substring(offset + 2, 2));
            int thou = int.Parse(buffer.Substring(offset + 4, 3));
            return ((((degs * 60000.0) + (mins * 1000.0) + (thou)) / 60000.0) * Globals.DEG2RAD * (buffer[offset + 7] == 'S' ? -1 : 1));
        }

        /// <summary>
        /// Same as LatitudeFromString but with three degree digits, so the hemisphere is at
        /// offset+8: 01523456E gives 15 + 23/60 + 456/60000 degrees.
        /// </summary>
        private static double LongitudeFromString(string buffer, int offset)
        {
            int degs = int.Parse(buffer.Substring(offset, 3));
            int mins = int.Parse(buffer.Substring(offset + 3, 2));
            int thou = int.Parse(buffer.Substring(offset + 5, 3));
            return ((((degs * 60000.0) + (mins * 1000.0) + (thou)) / 60000.0) * Globals.DEG2RAD * (buffer[offset + 8] == 'W' ? -1 : 1));
        }
    }
}
