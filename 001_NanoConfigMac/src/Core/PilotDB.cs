/*
 * Keeps a sorted copy of the Nano's pilot file in memory. The constructor reads the file once, and
 * each Add or Remove that changes the list rewrites the whole file. Lines with fewer than six
 * tab-separated fields are dropped on load, and fields after the sixth are ignored, so a later
 * save loses them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NanoConfig.Data;

namespace NanoConfig.Core
{
    /// <summary>
    /// The pilot list kept on the Nano, one pilot a line, fields separated by tabs.
    /// </summary>
    public class PilotDB
    {
        /// <summary>
        /// Appended straight to the drive string, so the drive must end with a directory separator,
        /// as the drives from Nano.DetectNano do.
        /// </summary>
        public const string PilotFile = "system/pilots.txt";

        private readonly string fileName;
        private readonly List<Pilot> pilots = new List<Pilot>();

        public PilotDB(string drive)
        {
            this.fileName = drive + PilotFile;
            if (!File.Exists(this.fileName))
                return;

            foreach (string line in File.ReadAllLines(this.fileName))
            {
                string[] f = line.Split('\t');
                if (f.Length < 6)
                    continue;
                Pilot p = new Pilot();
                p.PilotName = f[0];
                p.CopilotName = f[1];
                p.GliderType = f[2];
                p.Registration = f[3];
                p.Class = f[4];
                p.CompetitionID = f[5];
                this.pilots.Add(p);
            }
            this.pilots.Sort();
        }

        public Pilot[] Pilots
        {
            get { return this.pilots.ToArray(); }
        }

        public void Add(Pilot p)
        {
            // Contains uses Pilot's equality, so a pilot equal to one already listed is neither
            // added nor saved.
            if (this.pilots.Contains(p))
                return;
            this.pilots.Add(p);
            this.pilots.Sort();
            this.Save();
        }

        public void Remove(Pilot p)
        {
            if (this.pilots.Remove(p))
                this.Save();
        }

        private void Save()
        {
            List<string> lines = new List<string>();
            foreach (Pilot p in this.pilots)
                lines.Add(String.Join("\t", new string[] { p.PilotName, p.CopilotName, p.GliderType, p.Registration, p.Class, p.CompetitionID }));
            File.WriteAllLines(this.fileName, lines.ToArray());
        }
    }
}
