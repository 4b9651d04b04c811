/*
 * Copies logger and display settings between the Nano's settings file and the main form. Load
 * reads KEY=VALUE lines into a dictionary, trimming key and value, letting a later duplicate win,
 * and skipping lines that have no '=' or start with one. It then sets each control, falling back
 * to a default for a missing or non-integer value. Save rewrites the whole file from the controls,
 * so any key it does not write is lost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SeeYouStructure;

namespace NanoConfig.Core
{
    /// <summary>
    /// Logger and display settings kept on the Nano as plain text, one KEY=VALUE a line.
    /// </summary>
    public static class Settings
    {
        public const string SettingsFile = "system/settings.txt";

        public static void Load(MainFormAbstract form)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string file = form.NanoDrive.DriveLetter + SettingsFile;
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }

            form.numLoggingInterval.IntValue = Int(values, "LOGINTERVAL", 1);
            // Set from the numeric control's text after its value is set, so both show the same
            // interval.
            form.lLoggingInterval.StringValue = form.numLoggingInterval.StringValue;
            form.SetChecked(form.cbAutoFinishFlight, Int(values, "AUTOFINISH", 0) != 0);
            form.SetChecked(form.cbBluetooth, Int(values, "BLUETOOTH", 0) != 0);
            form.SetChecked(form.cbNMEA, Int(values, "NMEA", 0) != 0);
            string baud;
            form.SetText(form.cbNmeaBaudrate, values.TryGetValue("BAUDRATE", out baud) ? baud : "4800");
            form.SetChecked(form.cbAutoTurnOff, Int(values, "AUTOTURNOFF", 0) != 0);
            form.SetChecked(form.cbStartRecordingPwrON, Int(values, "STARTRECORDINGPWRON", 0) != 0);
            // The fallback is the form's current field, so a missing key keeps the present format;
            // any parsed integer is cast, even one that no enum member has.
            form.LatLonFormat = (LatLonFormat)Int(values, "LATLONFORMAT", (int)form.latLonFormat);
            form.DistanceUnit = (DistanceUnit)Int(values, "DISTANCEUNIT", (int)form.distanceUnit);
        }

        public static void Save(MainFormAbstract form)
        {
            string[] lines = new string[] {
                "LOGINTERVAL=" + form.numLoggingInterval.IntValue,
                "AUTOFINISH=" + (form.GetChecked(form.cbAutoFinishFlight) ? 1 : 0),
                "BLUETOOTH=" + (form.GetChecked(form.cbBluetooth) ? 1 : 0),
                "NMEA=" + (form.GetChecked(form.cbNMEA) ? 1 : 0),
                "BAUDRATE=" + form.GetText(form.cbNmeaBaudrate),
                "AUTOTURNOFF=" + (form.GetChecked(form.cbAutoTurnOff) ? 1 : 0),
                "STARTRECORDINGPWRON=" + (form.GetChecked(form.cbStartRecordingPwrON) ? 1 : 0),
                "LATLONFORMAT=" + (int)form.LatLonFormat,
                "DISTANCEUNIT=" + (int)form.DistanceUnit };
            File.WriteAllLines(form.NanoDrive.DriveLetter + SettingsFile, lines);
        }

        private static int Int(Dictionary<string, string> values, string key, int def)
        {
            string s;
            int v;
            // Example: a stored "5" gives 5, while "5s", an empty value or a missing key gives
            // def.
            return values.TryGetValue(key, out s) && Int32.TryParse(s, out v) ? v : def;
        }
    }
}
