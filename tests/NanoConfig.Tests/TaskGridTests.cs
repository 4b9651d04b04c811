/*
 * Exercises the task table. Names typed into it are checked against the loaded waypoints and fill
 * in positions, legs and the task title. Buttons add, delete and clear rows within limits, and the
 * row comparer orders labels as Start, numbered points, Finish, then empty. Most tests start from
 * a drive holding only the autoload waypoint file, so the new task shows eight rows.
 */
using System.Linq;
using Xunit;

namespace NanoConfig.Tests
{
    // editing the task
    public class TaskGridTests
    {
        static NanoHarness WithWaypoints()
        {
            return new NanoHarness(NanoHarness.Files("system/autoload.cup", NanoHarness.Waypoints));
        }

        [Fact]
        public void EditingNames_FillsRowsWithPositionsLegsAndTaskTitle()
        {
            using (NanoHarness h = WithWaypoints())
            {
                // Row 6 is Finish, so this makes a task of start, one point and finish. The empty
                // points between do not count, and the title calls it an out and return.
                h.Run("edit gridTask 0 colName Lesce Bled", "edit gridTask 1 colName Celje", "edit gridTask 6 colName Lesce Bled");

                Assert.Equal(new[] { "Start", "1. Point", "2. Point", "3. Point", "4. Point", "5. Point", "Finish", "" }, h.Rows.Select(r => r[0]));
                // The start row has no leg, so its distance and bearing cells stay empty. Each
                // later row holds the leg from the point before it.
                Assert.Equal(new[] { "Start", "Lesce Bled", "N46°21.500'", "E014°10.633'", "", "" }, h.Rows[0]);
                Assert.Equal(new[] { "1. Point", "Celje", "N46°14.117'", "E015°13.950'", "82.2km", "99°" }, h.Rows[1]);
                // The length adds both 82.2 km legs.
                Assert.Equal("Task: 164.4km, Out and return", h.Controller.taskGroup.Title);
            }
        }

        /// <summary>
        /// A typed name matches a waypoint ignoring case, completes from a prefix, and is refused
        /// when no waypoint matches.
        /// </summary>
        [Theory]
        [InlineData("Celje", "Celje")]
        [InlineData("PTUJ", "Ptuj")]      // any case, the waypoint's own name
        [InlineData("les", "Lesce Bled")] // the name cell completes from the waypoints
        [InlineData("Nowhere", "")]       // not a loaded waypoint: refused
        public void TypedName_IsCheckedAgainstLoadedWaypoints(string typed, string name)
        {
            using (NanoHarness h = WithWaypoints())
            {
                h.Run("edit gridTask 2 colName " + typed);
                Assert.Equal(name, h.Names[2]);
            }
        }

        [Fact]
        public void AddPoint_GoesAfterTheSelectedRow_ReadyForItsName()
        {
            using (NanoHarness h = WithWaypoints())
            {
                // The new row goes in after selected row 1 and pushes Ptuj from row 2 to row 3.
                // The table then starts editing the new row.
                h.Run("edit gridTask 1 colName Celje", "edit gridTask 2 colName Ptuj", "select gridTask 1", "click bPointAdd");

                Assert.Equal(new[] { "", "Celje", "", "Ptuj", "", "", "", "", "" }, h.Names);
                Assert.Equal("Finish", h.Rows[7][0]);
                Assert.Equal(2, (int)h.Controller.gridTask.EditedRow);
            }
        }

        [Fact]
        public void AddPoint_StopsAt20PointsBetweenStartAndFinish()
        {
            using (NanoHarness h = WithWaypoints())
            {
                // Fifteen adds take the five points to twenty, which with start, finish and the
                // empty row makes 23 rows. The sixteenth add is refused with a popover.
                string shown = h.Run(Enumerable.Repeat("click bPointAdd", 16).Concat(new[] { "show" }).ToArray());

                Assert.Equal(23, h.Rows.Length);
                Assert.Contains("popover at bPointAdd: Cannot add more than 20 points.", shown);
            }
        }

        [Fact]
        public void DeletePoint_RemovesTheSelectedRow_OrAsksForASelection()
        {
            using (NanoHarness h = WithWaypoints())
            {
                string shown = h.Run("click bPointDelete", "show");
                Assert.Contains("popover at bPointDelete: You need to select a waypoint first.", shown);
                // With no selection nothing is deleted.
                Assert.Equal(8, h.Rows.Length);

                h.Run("edit gridTask 1 colName Celje", "edit gridTask 2 colName Ptuj", "select gridTask 1", "click bPointDelete");
                Assert.Equal(new[] { "", "Ptuj", "", "", "", "", "" }, h.Names);
                Assert.Equal("Finish", h.Rows[5][0]);
                // After row 1 is deleted the selection moves to the row before it.
                Assert.Equal(0, (int)h.Controller.gridTask.SelectedRow);
            }
        }

        [Fact]
        public void ClearTask_EmptiesEveryRow_KeepingTheirCount()
        {
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/decl", NanoHarness.Declaration)))
            {
                Assert.Equal(new[] { "Lesce Bled", "Celje", "Ptuj", "Lesce Bled", "" }, h.Names);

                // Clearing keeps the number of rows the loaded task had and resets the title to
                // plain Task.
                h.Run("click bDeleteTask");
                Assert.Equal(new[] { "", "", "", "", "" }, h.Names);
                Assert.Equal(new[] { "Start", "1. Point", "2. Point", "Finish", "" }, h.Rows.Select(r => r[0]));
                Assert.Equal("Task", h.Controller.taskGroup.Title);
            }
        }

        [Theory]
        [InlineData("Start", "1. Point")]
        [InlineData("2. Point", "10. Point")]
        [InlineData("12. Point", "Finish")]
        [InlineData("Finish", "")]
        public void Rows_SortStartPointsByNumberFinishThenEmpty(string first, string second)
        {
            using (NanoHarness h = WithWaypoints())
            {
                // SortCompare orders by number, so 2. Point comes before 10. Point.
                Assert.True(h.Form.SortCompare(first, second) < 0);
                Assert.True(h.Form.SortCompare(second, first) > 0);
                Assert.Equal(0, h.Form.SortCompare(first, first));
            }
        }

        [Fact]
        public void Rows_SortedWithoutTheTasksOrder_KeepTheEmptyRowLast_OrFirstDescending()
        {
            // Besides the two added rows the source holds an empty row, which sorts last ascending
            // and first descending.
            LXTableViewDataSource rows = new LXTableViewDataSource(null);
            rows.RowsAdd(new[] { "b" });
            rows.RowsAdd(new[] { "a" });
            rows.Sort(0, System.ComponentModel.ListSortDirection.Ascending);
            Assert.Equal(new[] { "a", "b", "" }, rows.Rows.Select(r => r[0]));
            rows.Sort(0, System.ComponentModel.ListSortDirection.Descending);
            Assert.Equal(new[] { "", "b", "a" }, rows.Rows.Select(r => r[0]));
        }
    }
}
