/*
 * Tests that a wind container written by Save comes back unchanged through Load, that Load also
 * reads the older packed layout, and that it rejects a stream with a wrong ident or too few items.
 * Save and Load reach the container only through IWindContainer and IWind, so the test classes
 * below give just the members they use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SeeYouStructure;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class WindTests
    {
        // what a caller keeps its winds in; the parser needs the list, the hashes and NewWind
        class Wind : IWind
        {
            public DateTime t { get; set; }
            public double Longitude { get; set; }
            public double Latitude { get; set; }
            public double Altitude { get; set; }
            public double wx { get; set; }
            public double wy { get; set; }
            public WindStyle Style { get; set; }
            public byte Quality { get; set; }
            public byte Flags { get; set; }
            /// <summary>
            /// Throws so that any call during saving or loading makes the test fail instead of
            /// passing silently.
            /// </summary>
            public double GetDistance(double aLo, double aLa, int aAlt, DateTime aT) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Members throwing NotSupportedException must not be used by Save or Load; only the list,
        /// HashList and NewWind() may be touched.
        /// </summary>
        class WindContainer : List<IWind>, IWindContainer
        {
            public List<byte[]> HashList { get; set; } = new List<byte[]>();
            public IWind NewWind() { return new Wind(); }
            public IWind NewWind(IWind w) { throw new NotSupportedException(); }
            public List<IWind> MakeWindList(IFixUtc min, IFixUtc max, DateTime date) { throw new NotSupportedException(); }
            public IWind GetWindAt(double lo, double la, int alt, DateTime date, List<IWind> list) { throw new NotSupportedException(); }
            public void Calculate(IFlightCU flightCU) { throw new NotSupportedException(); }
        }

        [Fact]
        public void SaveAndLoad_KeepWindsAndHashes()
        {
            var winds = new WindContainer();
            winds.HashList.Add(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            // Style combines two flags, so the round trip must keep all set bits, not just one
            // value; Quality is neither set nor compared.
            winds.Add(new Wind { t = new DateTime(2018, 7, 15, 12, 30, 0), Longitude = 0.25, Latitude = 0.8, Altitude = 1500,
                                 wx = -3.5, wy = 4.25, Style = WindStyle.GroundSpeed | WindStyle.User, Flags = 3 });
            winds.Add(new Wind { t = new DateTime(2018, 7, 15, 13, 0, 0), Longitude = 0.26, Latitude = 0.81, Altitude = 2000,
                                 wx = 1, wy = -2, Style = WindStyle.File });

            var ms = new MemoryStream();
            winds.Save(ms);
            byte[] file = ms.ToArray();
            // 28-byte header plus one 16-byte hash plus 56 bytes for each wind: 28 + 16 + 112 =
            // 156.
            Assert.Equal(28 + 16 + 2 * 56, file.Length);
            Assert.Equal(new byte[] { 0xfa, 0x43, 0x55, 0x57 }, new[] { file[0], file[1], file[2], file[3] });

            var read = new WindContainer();
            read.Load(new MemoryStream(file));
            // xUnit compares the two lists element by element and each byte array by content, so
            // the hash bytes themselves must survive.
            Assert.Equal(winds.HashList, read.HashList);
            Assert.Equal(2, read.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(winds[i].t, read[i].t);
                Assert.Equal(winds[i].Longitude, read[i].Longitude);
                Assert.Equal(winds[i].Latitude, read[i].Latitude);
                Assert.Equal(winds[i].Altitude, read[i].Altitude);
                Assert.Equal(winds[i].wx, read[i].wx);
                Assert.Equal(winds[i].wy, read[i].wy);
                Assert.Equal(winds[i].Style, read[i].Style);
                Assert.Equal(winds[i].Flags, read[i].Flags);
            }
        }

        [Fact]
        public void Load_ReadsTheFirstVersionsPackedItems()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // First-version layout: ident, then item size, item count and offset of the first
            // item; 4 + 3 × 4 = 16, so items start right after the header. One item is 8 + 4 + 4 +
            // 3 × 2 + 1 + 1 = 24 bytes.
            w.Write(new byte[] { 0xee, 0x43, 0x55, 0x57 });
            w.Write(24);        // item size
            w.Write(1);         // items
            w.Write(16);        // first item
            w.Write(new DateTime(2018, 7, 15, 12, 0, 0).ToOADate());
            w.Write(0.25f);
            w.Write(0.75f);
            // Stored as a short in cm/s, so -350 must load as -3.5 m/s; the check allows 9 digits
            // for the division.
            w.Write((short)-350);   // wx in cm/s
            w.Write((short)425);    // wy in cm/s
            w.Write((short)1500);   // altitude
            w.Write((byte)WindStyle.Tas);
            w.Write((byte)7);

            var winds = new WindContainer();
            winds.Load(new MemoryStream(ms.ToArray()));
            IWind wind = Assert.Single(winds);
            // The first version stores no hashes, so HashList stays empty.
            Assert.Empty(winds.HashList);
            Assert.Equal(new DateTime(2018, 7, 15, 12, 0, 0), wind.t);
            Assert.Equal(0.25, wind.Longitude);
            Assert.Equal(0.75, wind.Latitude);
            Assert.Equal(-3.5, wind.wx, 9);
            Assert.Equal(4.25, wind.wy, 9);
            Assert.Equal(1500, wind.Altitude);
            Assert.Equal(WindStyle.Tas, wind.Style);
            Assert.Equal(7, wind.Flags);
        }

        [Theory]
        [InlineData(new byte[] { 0xfa, 0x43, 0x55, 0x58 })]       // not a wind file
        [InlineData(new byte[] { 0xfa, 0x43, 0x55, 0x57 })]       // items missing
        public void Load_RejectsABadStream(byte[] ident)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(ident);
            // Both cases write this same header and one zeroed 56-byte block; the second has the
            // valid ident, so it can only fail because the items it announces are not all there.
            foreach (int v in new[] { 56, 3, 28, 16, 0, 28 }) w.Write(v);
            w.Write(new byte[56]);
            // Load throws the plain Exception type, and Assert.Throws requires that exact type,
            // not a subclass.
            var ex = Assert.Throws<Exception>(() => new WindContainer().Load(new MemoryStream(ms.ToArray())));
            Assert.Equal("Invalid Stream - WindContainer", ex.Message);
        }
    }
}
