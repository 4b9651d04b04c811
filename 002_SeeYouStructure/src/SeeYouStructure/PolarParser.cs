/*
 * Parses comma-separated text lines into polar records held in a polar container. Load clears the
 * container, then passes each non-blank line to LoadFromString and keeps only the polars that
 * parse.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace SeeYouStructure
{
    public static class PolarParser
    {
        /// <summary>
        /// Field positions are fixed: name, minimum load, minimum speed, then coefficients A, B and
        /// C. Extra fields are ignored, and missing ones leave those properties untouched.
        /// </summary>
        public static bool LoadFromString(this IPolar PolarItem, String buffer)
        {
            // One flag is passed by reference to every conversion, and the method returns its
            // negation.
            bool status = false;
            var items = buffer.Split(',');

            for (int i = 0; i < items.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        PolarItem.Name = items[0];
                        break;
                    case 1:
                        PolarItem.LoadMin = Globals.StrToLoad(items[1], ref status);
                        break;
                    case 2:
                        PolarItem.Vmin = Globals.StrToSpeed(items[2], ref status);
                        break;
                    case 3:
                        PolarItem.A = Globals.StrToDouble(items[3], ref status);
                        break;
                    case 4:
                        PolarItem.B = Globals.StrToDouble(items[4], ref status);
                        break;
                    case 5:
                        PolarItem.C = Globals.StrToDouble(items[5], ref status);
                        break;

                }

            }

            return !status;
        }



        public static void Load(this IPolarContainer PolarContainerRef, Stream stream)
        {
            PolarContainerRef.Clear();

            StreamReader reader = new StreamReader(stream);
            while (!reader.EndOfStream)
            {
                // A new polar is made for each line before it is known to parse, so blank or
                // rejected lines simply discard it.
                IPolar polar = PolarContainerRef.NewPolar();
                string line = reader.ReadLine();
                if (line.Trim().Length > 0 && polar.LoadFromString(line))
                    PolarContainerRef.Add(polar);
            }

        }
    }
}
