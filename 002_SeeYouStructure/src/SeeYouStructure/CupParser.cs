/*
 * Reads and writes a comma-separated waypoint and task text format: an optional "<!" header with
 * continent and version, a column-header row, one waypoint per line, then a "Related Tasks"
 * separator followed by task lines. Load scans the header, builds a column map with BuildFieldMap,
 * fills waypoints through LoadWaypoint, then reads task definitions and their ObsZone, Point and
 * Options lines into the most recently defined task. Save writes the same layout with a fixed
 * column order, using SaveWaypoint, SaveTaskSettings and SaveObservationZone. The point indexes
 * written by Save and read by Load both count from the takeoff, so the two methods must keep that
 * numbering in step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using SeeYouStructure.FixImplementation;
using SeeYouStructure.Implementations;

namespace SeeYouStructure
{
  /// <summary>
  /// Text files variation parser.
  /// </summary>
  public static class CupParser
  {
    /// <summary>
    /// Continent and version information.
    /// </summary>
    public class ContinentVersion
    {
      /// <summary>
      /// Text between the first '=' and the first ';' of the "&lt;!" line. It stays null until such
      /// a line is found, and Load only fills it while it is still null, so a later "&lt;!" line
      /// does not overwrite it.
      /// </summary>
      public string Continent { get; set; }
      /// <summary>
      /// Text after the second '=' of the "&lt;!" line, up to the end of the line.
      /// </summary>
      public string Version { get; set; }
    }


    /// <summary>
    /// Loads SeeYou files.
    /// </summary>
    /// <param name="fStream">File access stream.</param>
    /// <param name="points">Points of the file (output)</param>
    /// <param name="tasks">Tasks of the file (output)</param>
    /// <param name="encoding">File encoding.</param>
    /// <returns>Continent and version information.</returns>
    public static ContinentVersion Load(Stream fStream, IList<IWaypoint> points,
      IList<ITaskLX> tasks, Encoding encoding)
    {
      // Load closes this reader at the end, and closing a StreamReader also closes the stream
      // passed in.
      StreamReader sr = new StreamReader(fStream, encoding);
      ContinentVersion ci = new ContinentVersion();

      // find and read continent & version line
      string line;
      // Scans past blank lines and the "<!" header. When the loop ends, line holds the first other
      // line, which is taken as the column header, or null if the input ran out.
      while ((line = sr.ReadLine()) != null)
      {
        if (line == "")
          continue;
        // A one-character line ends the scan. That line then reaches BuildFieldMap as the column
        // header.
        if (line.Length < 2)
          break;
        // Example: for "<!name=X;version=2" the first '=' is at 6 and ';' is at 8, giving
        // Continent "X". The second '=' is at 16, giving Version "2".
        if ((line[0] == '<') && (line[1] == '!') && (ci.Continent == null))
        {
          ci.Continent = line.Substring(line.IndexOf("=") + 1,
            line.IndexOf(";") - (line.IndexOf("=") + 1));
          ci.Version = line.Substring(line.IndexOf("=", line.IndexOf("=") + 1) + 1,
            line.Length - (line.IndexOf("=", line.IndexOf("=") + 1) + 1));
        }
        else
        {
          // A line that starts with neither '<' nor '!' stops the header scan and is kept in line.
          if ((line[0] != '<') && (line[1] != '!'))
            break;
        }
      }

      // read waypoints
      if (String.IsNullOrEmpty(line) == false)
      {
        // The header row sets the column order. Each waypoint row and each Point= line is later
        // split and read by position against this map.
        List<WaypointFieldPair> wpFields = BuildFieldMap(line);

        if (wpFields.Count > 0)
        {
          // Every non-empty line up to the separator is read as one waypoint row.
          while ((line = sr.ReadLine()) != null)   // find section border
          {
            if (line == "")
              continue;
            // The separator is a line that starts with '-' and contains "RELATED TASKS" in any
            // letter case. Waypoint rows end there and the task section begins.
            if ((line[0] == '-') && (line.ToUpper().Contains("RELATED TASKS")))
              break;

            IWaypoint wp = new Waypoint();
            // A row whose column count differs from the header makes LoadWaypoint throw, which
            // ends Load with an exception. The bool it returns is not checked here.
            LoadWaypoint(ref wp, wpFields, line);

            points.Add(wp);
          }

          // read tasks
          if ((line != null) && (line[0] == '-') && (line.ToUpper().Contains("RELATED TASKS")))
          {
            // Holds the most recent task definition. ObsZone, Point and Options lines before the
            // first definition are skipped because task is still null.
            ITaskLX task = null;
            // Records where this call's tasks start, so only tasks appended here are later split
            // into takeoff and landing. Entries already in the list are left alone.
            int firstTask = tasks.Count;

            while ((line = sr.ReadLine()) != null)
            {
              if (line == "")
                continue;
              string upperLine = line.ToUpper();
              // Keys are matched on the upper-cased copy, so "ObsZone=", "OBSZONE=" and similar
              // spellings are all accepted.
              if (upperLine.StartsWith("OBSZONE="))
              {
                int idx = line.IndexOf('=');

                if ((idx >= 0) && (task != null))
                {
                  // The +1 turns the saved index, which counts from the first turnpoint, into a
                  // position in the raw list, where the takeoff is still at 0. Example:
                  // "ObsZone=0" selects task[1]. A value that cannot be parsed gives -2 + 1 = -1,
                  // which the range check rejects.
                  int n = Globals.StrToIntDef(line.Substring(idx + 1).Split(',')[0], -2) + 1;
                  if ((n >= 0) && (n < task.Count))
                  {
                    IObservationZone zone = new ObservationZone();
                    // The upper-cased line is passed, and LoadObservationZone reads its values
                    // from that text.
                    LoadObservationZone(ref zone, upperLine);
                    task[n].OZ = zone;
                  }
                }
              }
              else if (upperLine.StartsWith("POINT="))
              {
                int idx = line.IndexOf('=');

                if ((idx >= 0) && (task != null))
                {
                  // No +1 here, because Save writes Point= indexes already offset by one. A value
                  // that cannot be parsed gives -1 and is skipped.
                  int n = Globals.StrToIntDef(line.Substring(idx + 1).Split(',')[0], -1);
                  if ((n >= 0) && (n < task.Count))
                  {
                    IWaypoint wp = task[n];
                    // The text after the first comma is read with the waypoint column map and
                    // overwrites the fields of the task point already in the list. Such a line
                    // must have as many columns as the header, or LoadWaypoint throws.
                    LoadWaypoint(ref wp, wpFields, line.Substring(line.IndexOf(',') + 1));
                  }
                }
              }
              else if (upperLine.StartsWith("OPTIONS"))
              {
                // An Options line with no preceding task definition is ignored.
                if (task != null)
                  LoadTaskOptions(ref task, line);
              }
              else    // task definition
              {
                // Any other non-empty line starts a new task: its first quoted value is the task
                // name and the rest are point names, the first and last of which become takeoff
                // and landing further down.
                task = new TaskLX();

                string[] wps = Tools.SplitEnvelopedString(line);
                task.Name = Tools.AnsiExtractQuotedStr(wps[0], '"');

                for (int i = 1; i < wps.Length; i++)
                {
                  string wp = Tools.AnsiExtractQuotedStr(wps[i], '"');

                  // An empty point name ends the list, so any names after it on the line are
                  // dropped.
                  if (wp.Length < 1)
                    break;

                  IWaypoint w = null;
                  // The name match is exact and case-sensitive, and the first waypoint with that
                  // name is used.
                  foreach (IWaypoint ww in points)
                  {
                    if (ww.Name == wp)
                    {
                      w = ww;
                      break;
                    }
                  }

                  ITaskPoint tp = new TaskPoint();
                  // A matched waypoint's data is copied into the task point. An unmatched name
                  // gives a point that holds only the name, which a later Point= line can fill in.
                  if (w != null)
                    tp.Assign(w);
                  else
                    tp.Name = wp;

                  task.Add(tp);
                }
                // The task is added right away so that the Options, Point and ObsZone lines that
                // follow can change the same object.
                tasks.Add(task);
              }
            }

            // Runs after the whole task section is read, so the Point and ObsZone indexes above
            // were applied while the takeoff was still at position 0.
            for (int t = firstTask; t < tasks.Count; t++)
            {
              task = tasks[t];
              if (task.Count > 0)
              {
                // extract take off & landing
                task.Takeoff = task[0];
                // The first point becomes the takeoff and is removed, so the remaining points
                // count turnpoints from 0.
                task.RemoveAt(0);
                // Example: a task with points A, B, C and D gets takeoff A, landing D and
                // turnpoints B and C. With only A, the landing receives a copy of the takeoff's
                // data through Assign.
                if (task.Count > 0)
                {
                  int li = task.Count - 1;
                  task.Landing = task[li];
                  task.RemoveAt(li);
                }
                else
                  task.Landing.Assign(task.Takeoff);
              }
            }
          }
        }
      }

      // Closes the reader and, with it, the input stream.
      sr.Close();

      return ci;
    }


    /// <summary>
    /// Save SeeYou files.
    /// </summary>
    /// <param name="fStream">File access stream.</param>
    /// <param name="points">Points of the file (input)</param>
    /// <param name="tasks">Tasks of the file (input)</param>
    /// <param name="contVer">Continent and version information.</param>
    /// <param name="encoding">File encoding.</param>
    /// <param name="omitFileVer">TRUE to omit file version header.</param>
    public static void Save(Stream fStream, IList<IWaypoint> points, IList<ITaskLX> tasks,
      ContinentVersion contVer, Encoding encoding, bool omitFileVer)
    {
      // The writer is flushed but not closed, so the stream stays open for the caller.
      StreamWriter sw = new StreamWriter(fStream, encoding);

      // This order must match the header text written just below. SaveWaypoint emits values in
      // list order, and Load maps them back by those header names.
      List<WaypointField> wpFields = new List<WaypointField>(13);
      wpFields.AddRange(new[] {
        WaypointField.Name, WaypointField.Code, WaypointField.Country, WaypointField.Latitude,
        WaypointField.Longitude, WaypointField.Elevation, WaypointField.Style,
        WaypointField.RunwayDirection, WaypointField.RunwayLength, WaypointField.RunwayWidth,
        WaypointField.AirportFrequency, WaypointField.Description, 
        WaypointField.UserData, WaypointField.Pictures});

      // Without the "<!" line, Load goes straight to the column header.
      if (!omitFileVer)
        sw.WriteLine("<!name=" + contVer.Continent + ";version=" + contVer.Version);

      // header with field descriptions
      sw.WriteLine("name,code,country,lat,lon,elev,style,rwdir,rwlen,rwwidth,freq,desc,userdata,pics");

      // save waypoints
      foreach (Waypoint wp in points)
        sw.WriteLine(SaveWaypoint(wp, wpFields));
      // Flushes the waypoint rows before the task section is written.
      sw.Flush();

      // save tasks
      sw.WriteLine("-----Related Tasks-----");
      // For each task, Save writes the definition line, then its Options line, then Point= and
      // ObsZone= lines for its turnpoints.
      foreach (ITaskLX task in tasks)
      {
        // Builds a line such as "Name","Takeoff","TP1","TP2","Landing". Load takes the first and
        // last point names as takeoff and landing.
        StringBuilder line = new StringBuilder(200);

        // save task name
        if (String.IsNullOrEmpty(task.Name) == false)
          line.Append('"').Append(task.Name).Append('"');
        else
          line.Append("\"???\"");

        // save takeoff
        if ((task.Takeoff != null) && (String.IsNullOrEmpty(task.Takeoff.Name) == false))
          line.Append(',').Append('"').Append(task.Takeoff.Name).Append('"');

        // save waypoints
        foreach (ITaskPoint tp in task)
        {
          // An unnamed turnpoint is written as "???" so the columns keep their positions.
          line.Append(',');
          if (String.IsNullOrEmpty(tp.Name) == false)
            line.Append('"').Append(tp.Name).Append('"');
          else
            line.Append("\"???\"");
        }

        // save landing
        if ((task.Landing != null) && (String.IsNullOrEmpty(task.Landing.Name) == false))
          line.Append(',').Append('"').Append(task.Landing.Name).Append('"');

        // write task
        sw.WriteLine(line.ToString());

        // save task settings
        string str = SaveTaskSettings(task);
        // SaveTaskSettings returns text that starts with "Options", which Load recognises by that
        // prefix.
        if (str != null)
          sw.WriteLine(str);

        // save waypoint definition
        int i = 0;
        // i counts turnpoints from 0, excluding the takeoff. ObsZone lines use i and Point lines
        // use i + 1, matching the offsets Load applies.
        foreach (ITaskPoint tp in task)
        {
          // Points named "???" get no Point= line, but their observation zone is still written.
          if (tp.Name != "???")   // '???' - waypoint is not defined
          {
            bool listed = false;

            // is waypoint already in main list?
            foreach (IWaypoint wp in points)
            {
              // The comparison ignores case, so a turnpoint whose name differs from a main-list
              // waypoint only in case is not written as a Point= line.
              if (String.Compare(wp.Name, tp.Name, true) == 0)
              {
                listed = true;
                break;
              }
            }

            // waypoint is not in main list, save it
            if (!listed)
              sw.WriteLine("Point=" + (i + 1) + "," + SaveWaypoint(tp, wpFields));
          }

          // save task point observation zone
          if (tp.OZ != null)
            sw.WriteLine(SaveObservationZone(tp.OZ, i));

          // i moves forward for every turnpoint, including skipped ones, so indexes stay aligned
          // with task positions.
          i++;
        }
      }

      sw.Flush();
    }


    /// <summary>
    /// Turns the header row into one entry per column, in order, each pairing a recognised field
    /// with the lower-cased token. Alternate spellings such as "title", "latitude" or "direction"
    /// map to the same fields.
    /// </summary>
    private static List<WaypointFieldPair> BuildFieldMap(string line)
    {
      if (String.IsNullOrEmpty(line))
        return null;

      List<WaypointFieldPair> wpFields = new List<WaypointFieldPair>();
      // Spaces also split, and every token, including an empty one from two separators in a row,
      // adds an entry. Waypoint rows must then have that same number of columns.
      string[] fields = line.Split(new[] {',', ' '});

      // Unrecognised tokens become Unknown entries rather than being dropped, so column positions
      // still line up with row values.
      foreach (string s in fields)
      {
        string str = s.Trim().ToLower();

        if (str.Equals("name") || str.Equals("title"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Name, str));
        else if (str.Equals("code"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Code, str));
        else if (str.Equals("country"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Country, str));
        else if (str.Equals("lat") || str.Equals("latitude"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Latitude, str));
        else if (str.Equals("lon") || str.Equals("longitude"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Longitude, str));
        else if (str.Equals("elev") || str.Equals("elevation"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Elevation, str));
        else if (str.Equals("style"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Style, str));
        else if (str.Equals("rwdir") || str.Equals("direction"))  // SeeYou, WinPilot
          wpFields.Add(new WaypointFieldPair(WaypointField.RunwayDirection, str));
        else if (str.Equals("rwlen") || str.Equals("length"))  // SeeYou, WinPilot
          wpFields.Add(new WaypointFieldPair(WaypointField.RunwayLength, str));
        else if (str.Equals("rwwidth"))
          wpFields.Add(new WaypointFieldPair(WaypointField.RunwayWidth, str));
        else if (str.Equals("freq") || str.Equals("frequency"))
          wpFields.Add(new WaypointFieldPair(WaypointField.AirportFrequency, str));
        else if (str.Equals("desc") || str.Equals("description"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Description, str));
        else if (str.Equals("userdata"))
          wpFields.Add(new WaypointFieldPair(WaypointField.UserData, str));
        else if (str.Equals("pics"))
          wpFields.Add(new WaypointFieldPair(WaypointField.Pictures, str));
        else
          wpFields.Add(new WaypointFieldPair(WaypointField.Unknown, str));
      }

      return wpFields;
    }



    /// <summary>
    /// Fills wp from one comma-separated row by column position. Returns false if any latitude or
    /// longitude value could not be parsed.
    /// </summary>
    public static bool LoadWaypoint(ref IWaypoint wp, List<WaypointFieldPair> wpFields, string line)
    {
      bool err = false;

      string[] fields = Tools.SplitEnvelopedString(line);
      // A row must have exactly as many values as the map has columns. Any difference throws,
      // which Load does not catch.
      if (fields.Length != wpFields.Count)
        throw new Exception("Incomplete or invalid data file.\n\nLine: " + line);

      for (int i = 0; i < fields.Length; i++)
      {
        WaypointFieldPair pair = wpFields[i];
        switch (pair.Field)
        {
          case WaypointField.Name:
            // Name, frequency, description, user data, pictures and unknown columns have their
            // quotes removed. Code and country are stored as written.
            wp.Name = Tools.AnsiExtractQuotedStr(fields[i], '"');
            break;
          case WaypointField.Code:
            wp.Code = fields[i];
            break;
          case WaypointField.Country:
            wp.Country = fields[i];
            break;
          case WaypointField.Latitude:
            // Both coordinate parsers report failure through the shared err flag, which decides
            // the return value.
            wp.Latitude = Globals.IgcStrToLat(fields[i], true, ref err);
            break;
          case WaypointField.Longitude:
            wp.Longitude = Globals.IgcStrToLon(fields[i], true, ref err);
            break;
          case WaypointField.Elevation:
            // StrToDistDef is given 1.0 here, and the same call is used for runway length and
            // width.
            wp.Elevation = Globals.StrToDistDef(fields[i], 1.0);
            break;
          case WaypointField.Style:
            // The number is cast to WaypointStyle without a range check. Text that cannot be
            // parsed gives style 0.
            wp.WpStyle = (WaypointStyle) Globals.StrToIntDef(fields[i], 0);
            break;
          case WaypointField.RunwayDirection:
            // Runway direction is read as whole degrees and stored in radians. Example: "90"
            // becomes 90 × DEG2RAD.
            wp.RunwayDirection = Globals.StrToIntDef(fields[i], 0) * Globals.DEG2RAD;
            break;
          case WaypointField.RunwayLength:
            wp.RunwayLength = Globals.StrToDistDef(fields[i], 1.0);
            break;
          case WaypointField.RunwayWidth:
            wp.RunwayWidth = Globals.StrToDistDef(fields[i], 1.0);
            break;
          case WaypointField.AirportFrequency:
            wp.AirportFrequency = Tools.AnsiExtractQuotedStr(fields[i], '"');
            break;
          case WaypointField.Description:
            wp.Description = Tools.AnsiExtractQuotedStr(fields[i], '"');
            break;
          case WaypointField.UserData:
            wp.UserData = Tools.AnsiExtractQuotedStr(fields[i], '"');
            break;
          case WaypointField.Pictures:
            wp.Pictures = Tools.AnsiExtractQuotedStr(fields[i], '"');
            break;
          case WaypointField.Unknown:
            // Each unknown column is appended to Other in column order. SaveWaypoint writes all of
            // Other at the position of an Unknown field.
            wp.Other.Add(Tools.AnsiExtractQuotedStr(fields[i], '"'));
            break;
        }
      }
      return !err;
    }

    /// <summary>
    /// Builds one row by appending each listed field followed by a comma, then removes the final
    /// comma. Empty optional text fields still add a comma so positions are kept.
    /// </summary>
    public static string SaveWaypoint(IWaypoint wp, List<WaypointField> wpFields)
    {
      StringBuilder line = new StringBuilder(200);

      for (int i = 0; i < wpFields.Count; i++)
      {
        WaypointField field = wpFields[i];

        switch (field)
        {
          case WaypointField.Name:
            // Quoting the name keeps commas inside it from splitting the column when Load reads it
            // back.
            line.Append(Tools.AnsiQuotedStr(wp.Name, '"')).Append(",");
            break;
          case WaypointField.Code:
            line.Append(wp.Code).Append(',');
            break;
          case WaypointField.Country:
            line.Append(wp.Country).Append(',');
            break;
          case WaypointField.Latitude:
            line.Append(Globals.LatToIgcStr(wp.Latitude, true, false)).Append(',');
            break;
          case WaypointField.Longitude:
            line.Append(Globals.LonToIgcStr(wp.Longitude, true, false)).Append(',');
            break;
          case WaypointField.Elevation:
            // Elevation is written with one decimal and an "m" suffix, using invariant culture so
            // the decimal point is always '.'. Example: 123.45 becomes "123.5m".
            line.AppendFormat(CultureInfo.InvariantCulture, "{0:F1}m", wp.Elevation).Append(',');
            break;
          case WaypointField.Style:
            line.Append(((int) wp.WpStyle).ToString(NumberFormatInfo.InvariantInfo)).Append(',');
            break;
          case WaypointField.RunwayDirection:
            // Runway direction is written only for styles from AirfieldGrass to AirfieldSolid with
            // real data. It is converted to rounded degrees, for example π/2 rad becomes 90. In
            // every other case the column is left empty.
            if ((wp.WpStyle >= WaypointStyle.AirfieldGrass) && (wp.WpStyle <= WaypointStyle.AirfieldSolid)
                && (wp.RunwayDirection != Globals.NODATA))
              line.Append((int) Math.Round(wp.RunwayDirection*Globals.RAD2DEG)).Append(',');
            else
              line.Append(',');
            break;
          case WaypointField.RunwayLength:
            if ((wp.WpStyle >= WaypointStyle.AirfieldGrass) && (wp.WpStyle <= WaypointStyle.AirfieldSolid)
                && (wp.RunwayLength != Globals.NODATA))
              line.AppendFormat(CultureInfo.InvariantCulture, "{0:F1}m", wp.RunwayLength).Append(',');
            else
              line.Append(',');
            break;
          case WaypointField.RunwayWidth:
            // Width is written for every style, unlike direction and length.
            line.AppendFormat(CultureInfo.InvariantCulture, "{0:F1}m", wp.RunwayWidth).Append(',');
            break;
          case WaypointField.AirportFrequency:
            if (String.IsNullOrEmpty(wp.AirportFrequency) == false)
              line.Append(Tools.AnsiQuotedStr(wp.AirportFrequency, '"')).Append(",");
            else
              line.Append(',');
            break;
          case WaypointField.Description:
            if (String.IsNullOrEmpty(wp.Description) == false)
              line.Append(Tools.AnsiQuotedStr(wp.Description, '"')).Append(",");
            else
              line.Append(',');
            break;
          case WaypointField.UserData:
            if (String.IsNullOrEmpty(wp.UserData) == false)
              line.Append(Tools.AnsiQuotedStr(wp.UserData, '"')).Append(",");
            else
              line.Append(',');
            break;
          case WaypointField.Pictures:
            if (String.IsNullOrEmpty(wp.Pictures) == false)
              line.Append(Tools.AnsiQuotedStr(wp.Pictures, '"')).Append(",");
            else
              line.Append(',');
            break;
          case WaypointField.Unknown:
            // Writes all of Other here. If Other is empty, nothing is appended, so the row gets
            // one column fewer.
            for (int j = 0; j < wp.Other.Count; j++)
            {
              string str = wp.Other[j];
              if (String.IsNullOrEmpty(str) == false)
                line.Append(Tools.AnsiQuotedStr(str, '"')).Append(",");
              else
                line.Append(',');
            }
            break;
        }
      }

      // Drops the final separator. Example: fields Name and Code give "\"A\",X," which becomes
      // "\"A\",X".
      if (wpFields.Count > 0)
        line.Length = line.Length - 1;
      return line.ToString();
    }


    /// <summary>
    /// Loads observation zone specification from task line.
    /// </summary>
    /// <param name="zone">Observation zone (output)</param>
    /// <param name="line">Task line</param>
    /// <returns>FALSE is loading is successful.</returns>
    public static bool LoadObservationZone(ref IObservationZone zone, string line)
    {
      // err is set only by the A12, Lat and Lon parsers. Keys without '=' and unknown keys are
      // ignored.
      bool err = false;
      string[] vals = Tools.SplitEnvelopedString(line);
      // Starts at 1 to skip the leading "ObsZone=n" value that picks the task point.
      for (int i = 1; i < vals.Length; i++)
      {
        int idx = vals[i].IndexOf('=');
        if (idx >= 0)
        {
          string key = vals[i].Substring(0, idx).ToUpper();
          string value = vals[i].Substring(idx + 1);
          // Each key is applied only when present, with its own default for unparsable values. A1
          // defaults to 180 degrees (π rad) and R1 to ObservationZone.defR1. Style defaults to 5.
          // AAT and Autonext default to true, and the other flags to false.
          if ((key == "MAXALT") || (key == "MAXA"))
          {
            // MaxAltitude=Alt[<m | ft>]
            zone.MaxAlt = Globals.StrToDistDef(value, 0);
          }
          else if (key == "R1")  // ObsZone=0,R1=Rad[<km | nm | mi | m>]
            zone.R1 = (int) Math.Round(Globals.StrToDistDef(value, ObservationZone.defR1));
          else if (key == "R2")  // ObsZone=0,R2=Rad[<km | nm | mi | m>]
            zone.R2 = (int) Math.Round(Globals.StrToDistDef(value, 0));
          else if (key == "A1")  // ObsZone=0,A1=Ang[degrees]
            zone.A1 = Globals.StrToIntDef(value, (int) Math.Round(Math.PI * Globals.RAD2DEG)) * Globals.DEG2RAD;
          else if (key == "A2")  // ObsZone=0,A2=Ang[degrees]
            zone.A2 = Globals.StrToIntDef(value, 0) * Globals.DEG2RAD;
          else if (key == "A12")  // ObsZone=0,A12=Ang[degrees]
            zone.A12 = Globals.StrToDouble(value, 0, ref err) * Globals.DEG2RAD;
          else if (key == "STYLE")  // ObsZone=0,Style=StyleCode
            zone.Style = (ObservationZoneStyle) Globals.StrToIntDef(value, 5);
          else if (key == "MOVE")  // ObsZone=0,Move=Bool
            zone.MovePoint = Globals.StrToBoolDef(value, false, true);
          else if (key == "REDUCE")  // ObsZone=0,Reduce=Bool
            zone.ReduceDistance = Globals.StrToBoolDef(value, false, true);
          else if (key == "LINE")  // ObsZone=0,Line=Bool
            zone.LineOnly = Globals.StrToBoolDef(value, false, true);
          else if (key == "LAT")  // ObsZone=0,Lat=Value
            zone.AATLat = Globals.IgcStrToLat(value, true, ref err);
          else if (key == "LON")  // ObsZone=0,Lon=Value
            zone.AATLon = Globals.IgcStrToLon(value, true, ref err);
          else if (key == "AAT")  // ObsZone=0,AAT=Bool
            zone.IsAAT = Globals.StrToBoolDef(value, true, true);
          else if (key == "AUTONEXT")  // ObsZone=0,Autonext=Bool
            zone.IsAutoNext = Globals.StrToBoolDef(value, true, true);
        }
      }
      // Returns true when every parsed value was valid.
      return !err;
    }

    /// <summary>
    /// Saves observation zone specification to task line.
    /// </summary>
    /// <param name="zone">Observation zone data (input)</param>
    /// <param name="index">Observation zone position in task</param>
    /// <returns>Observation zone line for task section.</returns>
    public static string SaveObservationZone(IObservationZone zone, int index)
    {
      StringBuilder cup = new StringBuilder(200);
      // index is the turnpoint position counted from the first turnpoint. Load adds one when
      // mapping it back.
      cup.Append("ObsZone=").Append(index);

      cup.Append(",Style=").Append((int) zone.Style);
      // Apart from Style, each key is written only when it differs from the value Load assumes for
      // a missing key, which keeps the line short.
      if (zone.R1 != ObservationZone.defR1)        // ObsZone=0,R1=Rad[<km | nm | mi | m>]
        cup.Append(",R1=").Append(zone.R1).Append('m');
      // A1 is compared exactly with π, the same value Load's 180-degree default gives, and is
      // written in rounded whole degrees.
      if (zone.A1 != Math.PI)  // ObsZone=0,A1=Ang[degrees]
        cup.Append(",A1=").Append((int) Math.Round(zone.A1*Globals.RAD2DEG));
      if (zone.R2 != 0)        // ObsZone=0,R2=Rad[<km | nm | mi | m>]
        cup.Append(",R2=").Append(zone.R2).Append('m');
      if (zone.A2 != 0)        // ObsZone=0,A2=Ang[degrees]
        cup.Append(",A2=").Append((int) Math.Round(zone.A2*Globals.RAD2DEG));
      // A12 keeps one decimal place, unlike A1 and A2, which are rounded to whole degrees.
      if (zone.A12 != 0)        // ObsZone=0,A12=Ang[degrees]
        cup.Append(",A12=").Append((zone.A12*Globals.RAD2DEG).ToString("F1", NumberFormatInfo.InvariantInfo));
      if (zone.MaxAlt != 0)      // ObsZone=0,MaxAlt=Alt[<m | ft>]
        cup.Append(",MaxAlt=").Append(zone.MaxAlt.ToString("F0", NumberFormatInfo.InvariantInfo)).Append('m');
      if (zone.MovePoint)     // ObsZone=0,Move=Bool
        cup.Append(",Move=").Append(zone.MovePoint ? '1' : '0');
      if (zone.ReduceDistance)     // ObsZone=0,Reduce=Bool
        cup.Append(",Reduce=").Append(zone.ReduceDistance ? '1' : '0');
      if (zone.LineOnly)       // ObsZone=0,Line=Bool
        cup.Append(",Line=").Append(zone.LineOnly ? '1' : '0');
      // Autonext is written only when false, since true is what Load assumes when the key is
      // absent.
      if (!zone.IsAutoNext)      // ObsZone=0,Autonext=Bool
        cup.Append(",Autonext=").Append(zone.IsAutoNext ? '1' : '0');
      // Lat and Lon are written only inside the AAT block, so a zone's target position is saved
      // only when the zone is AAT.
      if (zone.IsAAT)
      {
        cup.Append(",AAT=").Append(zone.IsAAT ? '1' : '0');
        if (zone.AATLat != Globals.NODATA)  // ObsZone=0,Lat=Value
          cup.Append(",Lat=").Append(Globals.LatToIgcStr(zone.AATLat, true, false));
        if (zone.AATLon != Globals.NODATA)  // ObsZone=0,Lon=Value
          cup.Append(",Lon=").Append(Globals.LonToIgcStr(zone.AATLon, true, false));
      }

      return cup.ToString();
    }


    /// <summary>
    /// Loads task waypoint options from task options line.
    /// </summary>
    /// <param name="task">Task object</param>
    /// <param name="line">Task line</param>
    /// <returns>FALSE is loading is successful.</returns>
    public static bool LoadTaskOptions(ref ITaskLX task, string line)
    {
      // Reads the key=value pairs after the first comma into the task. Keys are case-insensitive,
      // and unknown keys or values without '=' are ignored.
      bool err = false;
      string[] vals = Tools.SplitEnvelopedString(line);
      // Index 0 is the "Options" token itself, so parsing starts at 1.
      for (int i = 1; i < vals.Length; i++)
      {
        int idx = vals[i].IndexOf('=');
        if (idx >= 0)
        {
          string key = vals[i].Substring(0, idx).ToUpper();
          string value = vals[i].Substring(idx + 1);
          // Numeric options whose text cannot be parsed mostly fall back to Globals.NODATA, which
          // SaveTaskSettings treats as "not set". NoStart and TaskTime fall back to 0 instead, and
          // the Bool options fall back to the default given in each call.
          if (key == "NOSTART")
          {
            // TaskOptions===,NoStart=Time[s | m]
            task.NoStartBeforeTime = Globals.StrToSecDef(value, 0);
          }
          else if (key == "TASKTIME")
          {
            // TaskOptions===,TaskTime=Time[s]
            task.TaskTime = Globals.StrToSecDef(value, 0);
          }
          else if (key == "RANDOMORDER")
          {
            // TaskOptions===,RandomOrder=Bool
            task.IsRandomOrder = Globals.StrToBoolDef(value, false);
          }
          else if (key == "WPDIS")
          {
            // TaskOptions=,WpDis=Bool
            task.IsWpDist = Globals.StrToBoolDef(value, true);
          }
          else if (key == "MINDIS")
          {
            // TaskOptions=,MinDis=Bool
            task.IsMinDist = Globals.StrToBoolDef(value, true);
          }
          else if (key == "NEARDIS")
          {
            // TaskOptions=,NearDis=Dist[<km | nm | mi | m>]
            task.NearDis = Globals.StrToDistDef(value, Globals.NODATA);
          }
          else if (key == "NEARALT")
          {
            // TaskOptions=,NearAlt=Dist[<km | nm | mi | m>]
            task.NearAlt = Globals.StrToDistDef(value, Globals.NODATA);
          }
          else if (key == "MAXPTS")
          {
            // TaskOptions=,MaxPts=Int
            task.MaxPts = Globals.StrToIntDef(value, Globals.NODATA);
          }
          else if (key == "BEFOREPTS")
          {
            // TaskOptions=,BeforePts=Int
            task.BeforePts = Globals.StrToIntDef(value, Globals.NODATA);
          }
          else if (key == "AFTERPTS")
          {
            // TaskOptions=,AfterPts=Int
            task.AfterPts = Globals.StrToIntDef(value, Globals.NODATA);
          }
          else if (key == "BONUS")
          {
            // TaskOptions=,Bonus=Int
            task.Bonus = Globals.StrToDoubleDef(value, Globals.NODATA);
          }
          else if (key == "STARTONENTRY")
          {
            // TaskOptions=,StartOnEntry=Bool
            task.StartOnEntry = Globals.StrToBoolDef(value, false);
          }
          else if (key == "MULTISTART")
          {
            // TaskOptions=,MultiStart=Bool
            task.MultiStart = Globals.StrToBoolDef(value, false);
          }
          else if (key == "MINFINALT")
          {
            // TaskOptions=,MinFinAlt=Alt[<m | ft>]
            task.MinFinishAlt = Globals.StrToDistDef(value, Globals.NODATA);
          }
          else if (key == "MAXGSP")
          {
            // TaskOptions=,MaxGsp=Speed[<m/s | km/h | kt>]
            task.StartMaxGsp = Globals.StrToSpeedDef(value, Globals.NODATA, 1.0);
          }
          else if (key == "MAXALT")
          {
            // TaskOptions=,MaxAlt=Alt[<m | ft>]
            task.StartMaxAlt = Globals.StrToDistDef(value, Globals.NODATA);
          }
          else if (key == "BELALT")
          {
            // TaskOptions=,BelAlt=Alt[<m | ft>]
            task.StartBelowAlt = Globals.StrToDistDef(value, Globals.NODATA);
          }
          else if (key == "BELTIME")
          {
            // TaskOptions=,BelTime=Time[ms]
            task.StartBelowTimer = Globals.StrToIntDef(value, Globals.NODATA);
          }
          else if (key == "1000M")
          {
            // TaskOptions=,1000m=Bool
            task.Finish1000m = Globals.StrToBoolDef(value, false);
          }
        }
      }
      // No branch here sets err, so this returns true.
      return !err;
    }


    /// <summary>
    /// Saves task waypoint options to task line.
    /// </summary>
    /// <param name="task">Task object</param>
    /// <returns>Task options line.</returns>
    public static string SaveTaskSettings(ITaskLX task)
    {
      // Writes only options that differ from the "not set" value Load uses, so an untouched task
      // produces just "Options".
      StringBuilder cup = new StringBuilder(200);
      cup.Append("Options");
      // Times are written as whole numbers with an "s" suffix, matching the seconds parser Load
      // uses.
      if (task.TaskTime != 0)  // TaskOptions=,TaskTime=Time[s]
        cup.Append(",TaskTime=").Append(task.TaskTime.ToString(NumberFormatInfo.InvariantInfo)).Append('s');
      if (task.NoStartBeforeTime != 0)  // TaskOptions=,NoStart=Time[s | m]
        cup.Append(",NoStart=").Append(task.NoStartBeforeTime.ToString(NumberFormatInfo.InvariantInfo)).Append('s');
      if (task.IsRandomOrder)  // TaskOptions=,RandomOrder=Bool
        cup.Append(",RandomOrder=").Append(task.IsRandomOrder.ToString(NumberFormatInfo.InvariantInfo));
      // WpDis and MinDis are written only when false, since Load's default for them is true.
      if (!task.IsWpDist)   // TaskOptions=,WpDis=Bool
        cup.Append(",WpDis=").Append(task.IsWpDist);
      if (task.NearDis != Globals.NODATA)    // TaskOptions=,NearDis=Dist[<km | nm | mi | m>]
        cup.Append(",NearDis=").Append(task.NearDis.ToString(NumberFormatInfo.InvariantInfo)).Append('m');
      if (task.NearAlt != Globals.NODATA)    // TaskOptions=,NearAlt=Dist[<km | nm | mi | m>]
        cup.Append(",NearAlt=").Append(task.NearAlt.ToString(NumberFormatInfo.InvariantInfo)).Append('m');
      if (!task.IsMinDist)    // TaskOptions=,MinDis=Bool
        cup.Append(",MinDis=").Append(task.IsMinDist);
      if (task.MaxPts != Globals.NODATA)   // TaskOptions=,MaxPts=Int
        cup.Append(",MaxPts=").Append(task.MaxPts.ToString(NumberFormatInfo.InvariantInfo));
      if (task.BeforePts != Globals.NODATA)   // TaskOptions=,BeforePts=Int
        cup.Append(",BeforePts=").Append(task.BeforePts.ToString(NumberFormatInfo.InvariantInfo));
      if (task.AfterPts != Globals.NODATA)   // TaskOptions=,AfterPts=Int
        cup.Append(",AfterPts=").Append(task.AfterPts.ToString(NumberFormatInfo.InvariantInfo));
      if (task.Bonus != Globals.NODATA)   // TaskOptions=,Bonus=Int
        cup.Append(",Bonus=").Append(task.Bonus.ToString(NumberFormatInfo.InvariantInfo));
      if (task.StartOnEntry)  // TaskOptions=,StartOnEntry=Bool
        cup.Append(",StartOnEntry=").Append(task.StartOnEntry);
      if (task.MultiStart)   // TaskOptions=,MultiStart=Bool
        cup.Append(",MultiStart=").Append(task.MultiStart);
      if (task.MinFinishAlt != Globals.NODATA)  // TaskOptions=,MinFinAlt=Alt[<m | ft>]
        cup.Append(",MinFinAlt=").Append(task.MinFinishAlt.ToString(NumberFormatInfo.InvariantInfo)).Append('m');
      if (task.StartMaxGsp != Globals.NODATA)   // TaskOptions=,MaxGsp=Speed[<m/s | km/h | kt>]
      {
        cup.Append(",MaxGsp=");
        // Speeds under 10 keep one decimal and larger ones are rounded. Example: 7.5 becomes
        // "7.5m/s" and 42.3 becomes "42m/s".
        if (Math.Abs(task.StartMaxGsp) < 10)
          cup.Append(task.StartMaxGsp.ToString("F1", NumberFormatInfo.InvariantInfo));
        else
          cup.Append(task.StartMaxGsp.ToString("F0", NumberFormatInfo.InvariantInfo));
        cup.Append("m/s");
      }
      if (task.StartMaxAlt != Globals.NODATA)    // TaskOptions=,MaxAlt=Alt[<m | ft>]
        cup.Append(",MaxAlt=").Append(task.StartMaxAlt.ToString("F0", NumberFormatInfo.InvariantInfo)).Append("m");
      if (task.StartBelowAlt != Globals.NODATA)   // TaskOptions=,BelAlt=Alt[<m | ft>]
        cup.Append(",BelAlt=").Append(task.StartBelowAlt.ToString("F0", NumberFormatInfo.InvariantInfo)).Append("m");
      // BelTime is written without a unit suffix, as Load reads it with an integer parser.
      if (task.StartBelowTimer != Globals.NODATA)    // TaskOptions=,BelTime=Time[ms]
        cup.Append(",BelTime=").Append(task.StartBelowTimer.ToString(NumberFormatInfo.InvariantInfo));
      if (task.Finish1000m)    // TaskOptions=,1000m=Bool
        cup.Append(",1000m=").Append(task.Finish1000m);
      // The result is written on its own line right after the task definition.
      return cup.ToString();
    }
  }

} // end of SeeYouStructure namespace
