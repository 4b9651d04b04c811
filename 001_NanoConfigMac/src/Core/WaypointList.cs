using System.Collections.Generic;
using System.Globalization;
using SeeYouStructure;

namespace NanoConfig.Core
{
    /// <summary>
    /// Waypoints looked up by their upper-case name.
    /// </summary>
    public class WaypointList : List<IWaypoint>
    {
        public IWaypoint this[string name]
        {
            get { return Find(wp => wp.Name != null && wp.Name.ToUpper(CultureInfo.InvariantCulture) == name); }
        }
    }
}
