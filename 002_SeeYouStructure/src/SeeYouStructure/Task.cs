/*
 * Holds a task as an ordered list of task points, plus start alternatives and separate takeoff,
 * landing, photo and extra points, and derives leg geometry from the points' coordinates. Load
 * calls Geometry, which stores each leg's distance and course on the point it arrives at, links
 * outbound courses to the next inbound course and marks start, turn and finish styles.
 * SetObservationZones then turns those courses into each zone's A12 angle, so it has to run after
 * the courses are written. IsEqual and IsSimilar compare two tasks point by point.
 */
using SeeYouStructure.FixImplementation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeeYouStructure
{
    public class Task : List<ITaskPoint>, ITask
    {
        #region Properties

        public string Name { get; set; }
        public List<ITaskPoint> Starts { get; set; }
        public ITaskPoint Takeoff { get; set; }
        public ITaskPoint Landing { get; set; }
        public ITaskPoint TriPnt { get; set; }
        public ITaskPoint Photo { get; set; }
        public DateTime FlightDate { get; set; }
        public DateTime DeclarationDate { get; set; }
        public int Id { get; set; }
        #endregion

        #region Constructor

        public Task()
            : base()
        {
            Starts = new List<ITaskPoint>();
            // NewTaskPoint is virtual, so a subclass override runs here before the subclass
            // constructor body has run.
            Photo = NewTaskPoint();
            TriPnt = NewTaskPoint();
            DeclarationDate = DateTime.MinValue;
            FlightDate = DateTime.MinValue;
        }

        #endregion

        #region Task interface implementation

        /// <summary>
        /// This hides List.Clear rather than overriding it, so a call through a
        /// List&lt;ITaskPoint&gt; reference runs only the base method and leaves Takeoff and
        /// Landing set; Starts, Photo and TriPnt are kept either way.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            this.Takeoff = null;
            this.Landing = null;
        }

        /// <summary>
        /// Create a new task point
        /// </summary>
        public virtual ITaskPoint NewTaskPoint()
        {
            return new SeeYouStructure.FixImplementation.TaskPoint();
        }

        /// <summary>
        /// Prepare a loaded task
        /// </summary>
        public virtual void Load()
        {
            // A one-point task also passes through Geometry unchanged, because Geometry needs at
            // least two points.
            if (Count <= 0)
            {
                return;
            }

            // Calculate distances and courses
            Geometry();
        }

        /// <summary>
        /// Recalculate task geometry (distances and courses)
        /// </summary>
        public virtual void Geometry()
        {
            if (Count < 2)
            {
                return;
            }

            this[0].Style = TaskPointStyle.Start;
            // Pp is reset only on the start point; later points keep theirs.
            this[0].Pp = 0;

            for (int i = 1; i < this.Count; i++)
            {
                if (i < this.Count - 1)
                {
                    this[i].Style = TaskPointStyle.Point;
                }

                // Leg i runs from point i-1 to point i, so with points A, B, C: B.CrsIn is A→B,
                // A.CrsOut equals B.CrsIn, C.CrsIn is B→C and B.CrsOut equals C.CrsIn.
                GetDisCrs(this[i], this[i - 1].Latitude, this[i - 1].Longitude, this[i].Latitude, this[i].Longitude);
                this[i - 1].CrsOut = this[i].CrsIn;
            }

            // The start has no inbound leg, so its Dis and CrsIn hold the first-to-last leg
            // instead, and the last point's CrsOut copies that course.
            GetDisCrs(this[0], this[0].Latitude, this[0].Longitude, this[Count - 1].Latitude, this[Count - 1].Longitude);

            this[Count - 1].CrsOut = this[0].CrsIn;

            this[Count - 1].Style = TaskPointStyle.Finish;

            // Zones read the CrsIn values written above, so this must come last.
            SetObservationZones();
        }


        /// <summary>
        /// Calculate line courses that splits to symmetrical halves angle of turn point
        /// </summary>
        protected double GetSymmetricCourse(int i)
        {
            double result = 0;
            // Courses are radians; an index past the end gives 0, while the first and last points,
            // having one leg, give their own CrsIn.
            if (i >= Count)
            {
                return result;
            }

            result = this[i].CrsIn;

            if ((i == (Count - 1)) || (i == 0))
            {
                return result;
            }

            // a1 becomes the back bearing of the inbound leg and a2 the outbound course. Example:
            // CrsIn 0 and next CrsIn π/2 give a1 = π, a2 = π/2; a2 - a1 = -π/2 becomes 3π/2 > π,
            // so 3π/4 + π + π = 11π/4, reduced below to 3π/4, between the two.
            double a1 = this[i].CrsIn;
            double a2 = this[i + 1].CrsIn;

            if (a1 >= Math.PI)
            {
                a1 -= Math.PI;
            }
            else
            {
                a1 += Math.PI;
            }

            result = a2 - a1;

            if (result <= 0)
            {
                result += Math.PI * 2;
            }

            // Each branch halves whichever gap between a1 and a2 is at most π, starting from the
            // course on that side, then adds π.
            if (result > Math.PI)
            {
                result = result / 2 + a1 + Math.PI;
            }
            else
            {
                result = a1 - a2;
                if (result < 0)
                {
                    result += Math.PI * 2;
                }

                result = result / 2 + a2 + Math.PI;
            }

            if (result >= Math.PI * 2)
            {
                result -= Math.PI * 2;
            }

            return result;
        }

        protected void GetDisCrs(ITaskPoint taskpoint, double Latitude1, double Longitude1, double Latitude2, double Longitude2)
        {
            // The current Dis and CrsIn go in by reference, and whatever Globals.DisCrs leaves in
            // them is written back to the point.
            double dist = taskpoint.Dis;
            double crs = taskpoint.CrsIn;

            Globals.DisCrs(ref dist, ref crs, Latitude1, Longitude1, Latitude2, Longitude2);

            taskpoint.Dis = dist;
            taskpoint.CrsIn = crs;
        }

        protected void SetObservationZones()
        {
            // dist and crs are shared across the loop; only the Start case reads them, right after
            // its own DisCrs call.
            double crs = 0;
            double dist = 0;

            for (int i = 0; i < Count; i++)
            {
                switch (this[i].OZ.Style)
                {
                    case ObservationZoneStyle.Start:
                        {
                            // A Start zone faces the first task point; for that point itself dist
                            // is zero and A12 keeps its old value.
                            Globals.DisCrs(ref dist, ref crs, this[i].Latitude, this[i].Longitude, this[0].Latitude, this[0].Longitude);
                            if (dist > 0)
                            {
                                this[i].OZ.A12 = crs;
                            }
                            break;
                        }
                    case ObservationZoneStyle.Symmetric:
                        {
                            this[i].OZ.A12 = GetSymmetricCourse(i);
                            break;
                        }
                    case ObservationZoneStyle.Prev:
                        {
                            // Prev faces back along the inbound leg: CrsIn π/2 gives 3π/2, and
                            // CrsIn 3π/2 gives 5π/2, wrapped to π/2.
                            this[i].OZ.A12 = this[i].CrsIn + Math.PI;
                            if (this[i].OZ.A12 > Math.PI * 2)
                            {
                                this[i].OZ.A12 -= Math.PI * 2;
                            }
                            break;
                        }
                    case ObservationZoneStyle.Next:
                        {
                            // Next takes the following leg's course; the last point has none and
                            // keeps its A12.
                            if (i < this.Count - 1)
                            {
                                this[i].OZ.A12 = this[i + 1].CrsIn;
                            }
                        }
                        break;
                }
            }

        }

        public bool IsEqual(ITask TaskItem, bool CmpNames)
        {
            if (TaskItem.Count != this.Count)
                return false;

            for (int i = 0; i < this.Count; i++)
            {
                // && binds tighter than ||, so a name mismatch fails only when CmpNames is true,
                // while coordinates and zones always count.
                if ((this[i].Latitude != TaskItem[i].Latitude) || (this[i].Longitude != TaskItem[i].Longitude)
                   || !this[i].OZ.Equals(TaskItem[i].OZ) || (this[i].Name != TaskItem[i].Name) && CmpNames)
                {
                    return false;
                }
            }

            // Start alternatives must match in count and order under the same rules.
            if (this.Starts.Count != TaskItem.Starts.Count)
                return false;

            for (int i = 0; i < this.Starts.Count; i++)
            {
                if ((this.Starts[i].Latitude != TaskItem.Starts[i].Latitude) || (this.Starts[i].Longitude != TaskItem.Starts[i].Longitude)
                    || !this.Starts[i].OZ.Equals(TaskItem.Starts[i].OZ) || (this.Starts[i].Name != TaskItem.Starts[i].Name) && CmpNames)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsSimilar(ITask TaskItem)
        {
            if (this.Count != TaskItem.Count)
                return false;

            double dist = 0;
            double crs = 0;

            for (int i = 0; i < this.Count; i++)
            {
                Globals.DisCrs(ref dist, ref crs, this[i].Latitude, this[i].Longitude, TaskItem[i].Latitude, TaskItem[i].Longitude);
                // Any same-index pair farther apart than 100, in whatever unit DisCrs returns,
                // makes the tasks dissimilar; Starts, names and zones are not checked.
                if (dist > 100)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
