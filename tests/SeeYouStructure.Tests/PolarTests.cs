/*
 * Checks that PolarContainer reads comma-separated polar lines and derives best glide and least
 * sink from the quadratic sink coefficients, and that it sorts and matches names.
 * PolarContainer.Get returns one shared container, so each test loads or clears it before
 * asserting on its contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SeeYouStructure;
using SeeYouStructure.PolarImplementation;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class PolarTests
    {
        // best glide and least sink of a polar given per 100 km/h, scanned over 60..200 km/h
        static double[] Scan(IPolar p)
        {
            // The maximum starts at 0 and the minimum at MaxValue, so the first sample replaces
            // both.
            double bestGlide = 0, minSink = double.MaxValue;
            // The 0.01 km/h step only approximates the true optimum, which is why EMax is compared
            // to two decimals.
            for (double kmh = 60; kmh <= 200; kmh += 0.01)
            {
                // x is the speed in hundreds of km/h; for LS 8 at 100 km/h, x = 1 and sink = 1.64
                // - 2.47 + 1.43 = 0.60 m/s.
                double x = kmh / 100, sink = (p.A * x + p.B) * x + p.C;
                bestGlide = Math.Max(bestGlide, kmh / 3.6 / sink);
                minSink = Math.Min(minSink, sink);
            }
            return new[] { bestGlide, minSink };
        }

        [Fact]
        public void Load_ParsesPolarsWithSinkBestGlideAndMinimumSink_SkippingUnreadableAndBlankLines()
        {
            PolarContainer polars = PolarContainer.Get;
            // The fields are name, load, speed, A, B, C, and unit text after a number is
            // tolerated. The "Club" line with "x" is skipped, and so is the blank line.
            polars.Load(new MemoryStream(Encoding.ASCII.GetBytes(
                "LS 8,32kg/m2,75km/h,1.64,-2.47,1.43\r\nClub,30,20,1.71,-2.43,x\r\n\r\nASW 28,29kg/m2,72km/h,1.39,-1.86,1.10\r\n")));

            Assert.Equal(new[] { "LS 8", "ASW 28" }, polars.Select(p => p.Name));
            IPolar ls8 = polars[0];
            Assert.Equal(32, ls8.LoadMin);
            // Vmin is stored in m/s: 75 / 3.6 ≈ 20.83.
            Assert.Equal(75 / 3.6, ls8.Vmin, 3);
            Assert.Equal(1.64, ls8.A);
            Assert.Equal(-2.47, ls8.B);
            Assert.Equal(1.43, ls8.C);

            Assert.Equal(1.64 - 2.47 + 1.43, ls8.W(100 / 3.6), 6);     // sink at 100 km/h
            double[] scan = Scan(ls8);
            Assert.Equal(scan[0], ls8.EMax, 2);
            Assert.Equal(scan[1], ls8.WMin, 4);
            Assert.Equal(Scan(polars[1])[0], polars[1].EMax, 2);
            // Add returns the index of the new entry, here 2 after the two loaded polars.
            Assert.Equal(2, polars.Add(new Polar("A", 1.71, -2.43, 1.46, 21, 30)));    // the new polar's index
        }

        [Fact]
        public void LoadFromString_ReportsAnUnreadableNumber()
        {
            IPolar polar = new Polar();
            Assert.True(polar.LoadFromString("Club,30,20,1.71,-2.43,1.46"));
            Assert.False(polar.LoadFromString("Club,30,20,1.71,-2.43,x"));
        }

        [Fact]
        public void DoSort_OrdersByTheValueBeforeTheName()
        {
            PolarContainer polars = PolarContainer.Get;
            polars.Clear();
            polars.Add(new Polar("A", 1.71, -2.43, 1.46, 21, 30));
            polars.Add(new Polar("B", 1.71, -2.43, 1.46, 20, 30));
            polars.DoSort(PolarSortStyle.Stall, 1);
            // B sorts before A despite the names because its fifth constructor value, 20, is lower
            // than 21.
            Assert.Equal(new[] { "B", "A" }, polars.Select(p => p.Name));
        }

        [Fact]
        public void MatchName_PicksTheClosestPolarName()
        {
            PolarContainer polars = PolarContainer.Get;
            polars.Clear();
            // The container is filled from the built-in DefinedPolars list before matching.
            foreach (IPolar p in polars.DefinedPolars) polars.Add(p);
            // Matching tolerates case, a hyphen for a space, and a missing space.
            Assert.Equal("LS 8", polars.MatchName("ls-8").Name);
            Assert.Equal("Discus 2", polars.MatchName("Discus2").Name);
            Assert.Equal("ASW 28", polars.MatchName("ASW28").Name);
        }
    }
}
