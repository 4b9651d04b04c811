/*
 * Verifies TaskLX geometry against independent spherical formulas. This covers leg distances and
 * courses, total and triangle distance, the task type, assigned-area minimum and maximum
 * distances, zones that shorten legs, task equality, zone copies, zone schemes, and the ZoneTable
 * that orders zone hits. Each test builds a task with MakeTask and reads derived values only after
 * calling Geometry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SeeYouStructure;
using SeeYouStructure.FixImplementation;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class TaskTests
    {
        const double Deg = Math.PI / 180.0;
        /// <summary>
        /// One degree of arc on this sphere is R × Deg ≈ 111191.0 m, the figure the Globals tests
        /// assert.
        /// </summary>
        const double R = 6370775.019839137;     // radius of the library's spherical earth

        // "lat,lon;lat,lon;..." in degrees
        internal static TaskLX MakeTask(string points)
        {
            var task = new TaskLX();
            // Points are named P0, P1… from the count before each Add, and invariant parsing reads
            // "0.5" the same in any culture.
            foreach (string p in points.Split(';'))
            {
                string[] ll = p.Split(',');
                task.Add(new TaskPoint
                {
                    Name = "P" + task.Count,
                    Latitude = double.Parse(ll[0], CultureInfo.InvariantCulture) * Deg,
                    Longitude = double.Parse(ll[1], CultureInfo.InvariantCulture) * Deg
                });
            }
            return task;
        }

        // great circle by the spherical law of cosines and the atan2 course formula
        static double Dist(ITaskPoint a, ITaskPoint b)
        {
            // The spherical law of cosines: the central angle is the arccos of the dot product of
            // the two unit vectors, times R.
            return R * Math.Acos(Math.Sin(a.Latitude) * Math.Sin(b.Latitude)
                + Math.Cos(a.Latitude) * Math.Cos(b.Latitude) * Math.Cos(b.Longitude - a.Longitude));
        }

        static double Course(ITaskPoint a, ITaskPoint b)
        {
            double dl = b.Longitude - a.Longitude;
            double c = Math.Atan2(Math.Sin(dl) * Math.Cos(b.Latitude),
                Math.Cos(a.Latitude) * Math.Sin(b.Latitude) - Math.Sin(a.Latitude) * Math.Cos(b.Latitude) * Math.Cos(dl));
            // atan2 can return a negative angle; ModCrs puts it in the library's course range so
            // it compares directly with CrsIn.
            return Globals.ModCrs(c);
        }

        static double AngleDiff(double a, double b)
        {
            // Wrapping through atan2 gives the smallest absolute difference, so 359° against 1°
            // gives 2°.
            return Math.Abs(Math.Atan2(Math.Sin(a - b), Math.Cos(a - b)));
        }

        [Fact]
        public void Geometry_GivesLegsCoursesDistanceAndFaiTriangle()
        {
            // A right triangle with two 1-degree legs, east along the equator and north along the
            // meridian, closed back to the start.
            TaskLX task = MakeTask("0,0;0,1;1,0;0,0");
            task.Geometry();

            // A point's Dis and CrsIn describe the leg into it, and the previous point's CrsOut
            // equals that CrsIn.
            for (int i = 1; i < 4; i++)
            {
                Assert.Equal(Dist(task[i - 1], task[i]), task[i].Dis, 3);
                Assert.Equal(Course(task[i - 1], task[i]), task[i].CrsIn, 9);
                Assert.Equal(task[i].CrsIn, task[i - 1].CrsOut);
            }
            Assert.Equal(0, task[0].Dis);
            Assert.Equal(Math.PI / 2, task[1].CrsIn, 9);
            // The last leg runs from 1N 0E back to 0,0, due south, a course of pi.
            Assert.Equal(Math.PI, task[3].CrsIn, 9);
            Assert.Equal(TaskPointStyle.Start, task[0].Style);
            Assert.Equal(TaskPointStyle.Point, task[1].Style);
            Assert.Equal(TaskPointStyle.Finish, task[3].Style);

            double total = task.Skip(1).Sum(tp => tp.Dis);
            // Two 1-degree legs plus the hypotenuse, whose central angle is acos(cos 1° × cos 1°)
            // ≈ 1.414 degrees.
            Assert.Equal(R * (2 * Deg + Math.Acos(Math.Cos(Deg) * Math.Cos(Deg))), total, 3);
            Assert.Equal(total, task.TotDis, 6);
            Assert.Equal(total, task.TriDis, 6);
            Assert.Equal(TaskType.FaiTriangle, task.Description);
            Assert.Equal("FAI triangle", task.ShortDescription);
            // Pp is a leg's share of the triangle: 1 / 3.414 ≈ 0.293.
            Assert.Equal(task[1].Dis / total, task[1].Pp, 9);    // shortest leg 29% of the triangle
        }

        /// <summary>
        /// Closing shapes with three turn points are triangles, judged by their shortest leg. Open
        /// routes are named by their count of turn points, and the start may lie on a triangle leg.
        /// </summary>
        [Theory]
        [InlineData("0,0;0,1", TaskType.StraightToGoal)]
        [InlineData("0,0;0,1;1,1", TaskType.BrokenLeg)]
        [InlineData("0,0;0,1;0,0", TaskType.OutAndReturn)]
        [InlineData("0,0;0,2;0.3,1;0,0", TaskType.BasicTriangle)]          // 26% leg
        [InlineData("0,0;0,1;1,1;1,2", TaskType.TwoPointPolygon)]
        [InlineData("0,0.5;0,1;1,0.5;0,0;0,0.5", TaskType.FaiTriangle)]    // start on a leg
        [InlineData("0,0;2,1;2,2;1,2;0,0", TaskType.ThreePointPolygon)]
        [InlineData("0,0;0,1;1,1;1,2;2,2;2,3", TaskType.MultiPointPolygon)]
        public void Geometry_DescribesTheTaskShape(string points, TaskType type)
        {
            TaskLX task = MakeTask(points);
            task.Geometry();
            Assert.Equal(type, task.Description);
        }

        [Fact]
        public void Geometry_FollowsRandomOrderAndAssignedAreaOptions()
        {
            TaskLX random = MakeTask("0,0;0,1;0,0");
            // Random order overrides the shape, so this out-and-return reports RandomOrder.
            random.IsRandomOrder = true;
            random.Geometry();
            Assert.Equal(TaskType.RandomOrder, random.Description);

            // assigned area: the 10 km cylinder around the turn point shortens or lengthens
            // each leg of the out and return by its radius
            TaskLX area = MakeTask("0,0;0,1;0,0");
            // Turning off IsWpDist makes Geometry measure assigned-area distances. A Symmetric
            // zone with only R1 set is a 10 km cylinder, so MinDis ≈ 2 × (111191 - 10000) = 202382
            // m.
            area.IsWpDist = false;
            area[1].OZ.Style = ObservationZoneStyle.Symmetric;
            area[1].OZ.R1 = 10000;
            area.Geometry();
            double leg = Dist(area[0], area[1]);
            Assert.Equal(TaskType.AssignedArea, area.Description);
            Assert.InRange(area.MinDis, 2 * (leg - 10000) - 50, 2 * (leg - 10000) + 50);
            Assert.InRange(area.MaxDis, 2 * (leg + 10000) - 50, 2 * (leg + 10000) + 50);
        }

        [Fact]
        public void Geometry_MeasuresTheShortestAreaDistanceThroughTheCornerOfASector()
        {
            // a 90 degree sector of 10 km opening away from the start: its corner, the turn point, is nearest
            TaskLX area = MakeTask("0,0;0,1;0,0");
            area.IsWpDist = false;
            area[1].OZ.Style = ObservationZoneStyle.Symmetric;
            area[1].OZ.R1 = 10000;
            // A1 of pi/4 is a half-angle, giving a 90-degree sector, whose nearest point to the
            // start is the turn point itself.
            area[1].OZ.A1 = Math.PI / 4;
            area.Geometry();
            Assert.InRange(area.MinDis, 2 * Dist(area[0], area[1]) - 50, 2 * Dist(area[0], area[1]) + 50);
        }

        [Fact]
        public void Geometry_ReducesLegsByTheCylinderOfAReducedZone()
        {
            TaskLX task = MakeTask("0,0;0,1;0,0");
            // ReduceDistance shortens both legs touching this point by R1, so TotDis falls by 2 ×
            // 10000 m.
            task[1].OZ.ReduceDistance = true;
            task[1].OZ.R1 = 10000;
            task.Geometry();
            double leg = Dist(task[0], task[1]);
            Assert.Equal(leg - 10000, task[1].Dis, 1);
            Assert.Equal(leg - 10000, task[2].Dis, 1);
            Assert.Equal(2 * (leg - 10000), task.TotDis, 1);
        }

        [Fact]
        public void IsEqual_ComparesPointsZonesAndStarts()
        {
            TaskLX task = MakeTask("46,14;46.5,14.5;46,15"), same = MakeTask("46,14;46.5,14.5;46,15");
            Assert.True(task.IsEqual(same, true));
            // Changing one zone's radius is enough to make the tasks unequal.
            same[1].OZ.R1 = 500;
            Assert.False(task.IsEqual(same, true));
        }

        [Fact]
        public void CopyZone_GivesAnEqualZone()
        {
            // The source zone differs from a new one, so the copy has to take its values; equal
            // zones must also give equal hash codes.
            var zone = new ObservationZone { IsAutoNext = false };
            var copy = new ObservationZone();
            copy.CopyZone(zone);
            Assert.True(copy.Equals(zone));
            Assert.Equal(zone.GetHashCode(), copy.GetHashCode());
        }

        [Fact]
        public void Assign_CopiesTheStartAndFinishRules()
        {
            // Assign copies the start rules and the minimum finish altitude onto an empty task.
            TaskLX task = new TaskLX(), source = new TaskLX { StartOnEntry = true, MultiStart = true, MinFinishAlt = 500 };
            task.Assign(source);
            Assert.True(task.StartOnEntry && task.MultiStart);
            Assert.Equal(500, task.MinFinishAlt);
        }

        [Fact]
        public void ZoneSchemes_TurnTheZonesAlongTheLegs()
        {
            TaskLX task = MakeTask("0,0;0,1;1,0;0,0");
            // Schemes 0, 1 and 2 set start, turn point and finish zones. The zone axes A12 are
            // read only after Geometry has computed the courses.
            task[0].OZ.CopyScheme(0);
            task[1].OZ.CopyScheme(1);
            task[2].OZ.CopyScheme(1);
            task[3].OZ.CopyScheme(2);
            task.Geometry();

            Assert.Equal(ObservationZoneStyle.Next, task[0].OZ.Style);
            Assert.Equal(ObservationZoneStyle.Symmetric, task[1].OZ.Style);
            Assert.Equal(ObservationZoneStyle.Prev, task[3].OZ.Style);
            Assert.Equal(3000, task[1].OZ.R1);
            Assert.Equal(Math.PI / 4, task[1].OZ.A1, 9);

            // start faces along the first leg, finish back along the last one
            Assert.Equal(0, AngleDiff(task[1].CrsIn, task[0].OZ.A12), 9);
            // The finish zone faces back along the last leg, so its axis is the incoming course
            // plus pi.
            Assert.Equal(0, AngleDiff(task[3].CrsIn + Math.PI, task[3].OZ.A12), 9);

            // a turn point's zone axis halves the angle between the leg back and the leg on
            for (int i = 1; i <= 2; i++)
            {
                double back = Course(task[i], task[i - 1]), on = Course(task[i], task[i + 1]);
                // Adding the unit vectors of the two courses and taking atan2 gives their bisector
                // without wrap-around trouble.
                double bisector = Math.Atan2(Math.Sin(back) + Math.Sin(on), Math.Cos(back) + Math.Cos(on));
                Assert.Equal(0, AngleDiff(bisector, task[i].OZ.A12), 3);
            }
        }

        [Fact]
        public void ZoneTable_ListsTheLongestInOrderSequencesOfZoneHits()
        {
            TaskLX task = MakeTask("0,0;0,1;0,0");
            // Each Zone records a task point index and the fixes where the track entered and left
            // that zone.
            var table = new ZoneTable(task.Count, task);
            // start crossed at fixes 5, 10 and 30, turn point at 20..22, finish at 40
            foreach (var z in new[] { new[] { 0, 5 }, new[] { 0, 10 }, new[] { 1, 20 }, new[] { 0, 30 }, new[] { 2, 40 } })
                table.List.Add(new Zone { Ind = z[0], InInd = z[1], OutInd = z[1] + (z[0] == 1 ? 2 : 0) });
            // The 1000000 weight makes the point index dominate, so hits are ordered by point and
            // then by entry fix.
            table.List.Sort((a, b) => a.InInd - b.InInd + 1000000 * (a.Ind - b.Ind));

            table.MakeNormal(0, 0, 0);
            table.Delete(table.ListCnt - 1);
            table.RemoveNull();
            Assert.Equal(3, table.Table.Count);       // the start at 30 has no later turn point

            // Compress keeps two rows that both run through the turn point at 20 and the finish at
            // 40, the later start at 10 listed first.
            table.Compress();
            Assert.Equal(2, table.Table.Count);
            Assert.Equal(new[] { 10, 20, 40 }, table.Table[0].Select(z => z.InInd));
            Assert.Equal(new[] { 5, 20, 40 }, table.Table[1].Select(z => z.InInd));
        }
    }
}
