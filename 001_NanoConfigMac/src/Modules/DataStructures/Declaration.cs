/*
 * Groups a task, flight information and a waypoint list for one declaration. InitWaypoints appends
 * each point of Task to Waypoints, so Task must be assigned before it is called.
 */
using System.Collections.Generic;
using NanoConfig.Core;
using SeeYouStructure;

namespace NanoConfig.Modules.DataStructures
{
    class Declaration
    {
        #region declaration related fields
        public ITaskLX Task;
        public SeeYouStructure.FlightImplementation.Flight FlightInfo = new SeeYouStructure.FlightImplementation.Flight();
        public WaypointList Waypoints = new WaypointList();
        #endregion
        #region methodes
        public void InitWaypoints()
        {
            foreach (ITaskPoint taskPoint in Task)
            {
                Waypoints.Add(taskPoint);
            }
        }

        #endregion
    }
}
