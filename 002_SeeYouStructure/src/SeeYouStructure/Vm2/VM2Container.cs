namespace SeeYouStructure.Vm2 {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// Label of a town (or other named place) read with the Town object of an item
    /// </summary>
    public class VM2Label {
        /// <summary>
        /// Resolution flags of the label
        /// </summary>
        public byte flag;
        /// <summary>
        /// Longitude
        /// </summary>
        public float lo;
        /// <summary>
        /// Latitude
        /// </summary>
        public float la;
        public string Name;
    }

    /// <summary>
    /// VM2 map file: header, item table and the items read from it.
    /// <remarks>The header (as Globals.ReadVM2Header reads it) is followed by HdrItems item records of SizeOfItem bytes;
    /// every Ind* of a record is an absolute offset in the file, every Size* a count of 5 byte points (bytes for names).</remarks>
    /// </summary>
    public class VM2Container : IVm2Container {
        /// <summary>
        /// Stream of the VM2 file, the items load their objects from it
        /// </summary>
        public Stream DataStream;
        public VM2Header Header;
        public List<VM2Item> Items = new List<VM2Item>();
        /// <summary>
        /// Labels read with the Town objects of the items
        /// </summary>
        public List<VM2Label> Labels = new List<VM2Label>();
        public VM2Options Options;
        /// <summary>
        /// Colors of the map objects
        /// </summary>
        public ColorSchemes OsmScheme = new ColorSchemes();
        /// <summary>
        /// Point buffer the items paint with (MaxPts of the header)
        /// </summary>
        public Point[] Pts;
        /// <summary>
        /// Points of the polygon or polyline being drawn
        /// </summary>
        public Point[] Pts2Draw;
        /// <summary>
        /// Starts of the parts of a polyline (MaxSkip of the header)
        /// </summary>
        public int[] Skip;
        /// <summary>
        /// Resolution flag of the points drawn (FLAG_MOVE: all points)
        /// </summary>
        public byte IsoMask = Flags.FLAG_RALL;
        /// <summary>
        /// Isolines are drawn every IsoIncVal meters
        /// </summary>
        public int IsoIncVal = 300;
        /// <summary>
        /// Contours of smaller area are not drawn
        /// </summary>
        public uint IsoMinArea;
        /// <summary>
        /// Size of a town point in pixels
        /// </summary>
        public int ItemSize = 6;
        /// <summary>
        /// Map drawn as overlay: items draw only their ShowInOverlay objects
        /// </summary>
        public bool IsOverlay;

        /// <summary>
        /// RampAlt and RampColor are parallel arrays and must keep the same length, with altitudes
        /// rising.
        /// </summary>
        private static readonly int[] RampAlt = { 0, 500, 1000, 2000, 3000, 4000 };
        private static readonly Color[] RampColor = {
            Color.FromArgb(80, 150, 80), Color.FromArgb(180, 200, 110), Color.FromArgb(215, 190, 120),
            Color.FromArgb(165, 115, 75), Color.FromArgb(200, 200, 200), Color.FromArgb(255, 255, 255) };

        /// <summary>
        /// Read header and item table of a VM2 file
        /// </summary>
        /// <param name="stream">VM2 file, kept open for loading the items' objects</param>
        public VM2Container(Stream stream) {
            DataStream = stream;
            Header = Globals.ReadVM2Header(stream);
            if (System.Text.Encoding.ASCII.GetString(Header.Ident, 0, 3) != "VM2"
                || (long)Header.HdrItems * Header.SizeOfItem > stream.Length - stream.Position)
                throw new Exception("Invalid Stream - VM2Container");
            // Pts and Skip are shared by all items and by every level of isoline recursion. Their
            // sizes cap the points and parts of one drawn shape.
            Pts = new Point[Header.MaxPts];
            Skip = new int[Header.MaxSkip];
            for (int i = 0; i < Header.HdrItems; i++) {
                VM2Item Item = new VM2Item(this);
                Item.Data = Globals.ReadVM2ItemDataRecord(stream, Header.SizeOfItem);
                Item.FileInd = i;
                // Each item gets its own copy of the grid values of the header, so items never
                // read the header.
                Item.SizeOfPoint = Header.SizeOfPoint;
                Item.LoLaScale = Header.LoLaScale;
                Item.GridDx = Header.dx;
                Item.GridDy = Header.dy;
                Item.AltRowSize = Header.RowSize;
                Item.AltDataSize = Header.AltSize;
                Item.IsAltCompress = Header.Compress != 0;
                Items.Add(Item);
            }
            Options.IsoStyle = IsoStyle.Filled;
            Options.Scale100m = 100;
            Options.Scale50m = 50;
            Options.ScaleWater = 50;
            Options.ScaleRoad = 50;
            Options.ScaleRail = 50;
            Options.ScaleTown = 99;
            Options.ScaleLabel = 10;
            // These names are the keys the painters of VM2Item pass to OsmScheme.Get.
            OsmScheme.Add("water", 100, 160, 230);
            OsmScheme.Add("highway", 220, 60, 40);
            OsmScheme.Add("road", 240, 150, 40);
            OsmScheme.Add("minor road", 150, 150, 150);
            OsmScheme.Add("street", 190, 190, 190);
            OsmScheme.Add("rail", 60, 60, 60);
            OsmScheme.Add("town", 230, 110, 110);
            OsmScheme.Add("forest", 60, 130, 60);
            OsmScheme.Add("grassfield", 180, 220, 140);
            OsmScheme.Add("farmfield", 230, 220, 160);
            OsmScheme.Add("power", 120, 90, 160);
            OsmScheme.Add("glacier", 230, 245, 255);
            OsmScheme.Add("aeroway", 180, 180, 220);
            OsmScheme.Add("raceway", 200, 120, 200);
        }

        /// <summary>
        /// Style of isoline drawing
        /// </summary>
        public IsoStyle Style {
            get { return Options.IsoStyle; }
        }

        /// <summary>
        /// Item whose altitude profile covers the geographic point
        /// </summary>
        /// <param name="Lo">Longitude</param>
        /// <param name="La">Latitude</param>
        /// <returns>null when no item covers the point</returns>
        public VM2Item GetItemAt(double Lo, double La) {
            foreach (VM2Item Item in Items) {
                double dx = (Lo - Item.Data.RefLo) / Item.GridDx;
                double dy = (La - Item.Data.RefLa) / Item.GridDy;
                // One row and one column of margin are kept so GetAlt can read the right and upper
                // neighbours of the cell (i + 1, i + AltRowSize + 1). With AltRowSize 100 and
                // AltDataSize 10000, both dx and dy must stay below 99. The first matching item
                // wins.
                if (Item.Data.IndAlt >= 0 && dx >= 0 && dy >= 0 && dx < Item.AltRowSize - 1
                    && dy < (double)Item.AltDataSize / Item.AltRowSize - 1)
                    return Item;
            }
            return null;
        }

        /// <summary>
        /// Altitude on the geographic point
        /// </summary>
        /// <param name="Lo">Longitude</param>
        /// <param name="La">Latitude</param>
        /// <returns>Altitude in meters, NODATA where no item has it</returns>
        public double GetAltAt(double Lo, double La) {
            VM2Item Item = GetItemAt(Lo, La);
            return Item == null ? Globals.NODATA : Item.GetAlt(Lo, La);
        }

        /// <summary>
        /// Color of the altitude (green lowland, brown mountains, white above 4000 m)
        /// </summary>
        /// <param name="Alt">Altitude in meters</param>
        public Color GetAltRGB(int Alt) {
            // Altitudes at or below 0 get the first color, and those at or above 4000 m get the
            // last.
            if (Alt <= RampAlt[0])
                return RampColor[0];
            for (int i = 1; i < RampAlt.Length; i++) {
                if (Alt < RampAlt[i]) {
                    // Linear blend between the two ramp stops around Alt; for 250 m, f is 0.5 and
                    // the color is (130, 175, 95).
                    double f = (double)(Alt - RampAlt[i - 1]) / (RampAlt[i] - RampAlt[i - 1]);
                    Color c0 = RampColor[i - 1], c1 = RampColor[i];
                    return Color.FromArgb((int)Math.Round(c0.R + (c1.R - c0.R) * f), (int)Math.Round(c0.G + (c1.G - c0.G) * f),
                        (int)Math.Round(c0.B + (c1.B - c0.B) * f));
                }
            }
            return RampColor[RampColor.Length - 1];
        }

        /// <summary>
        /// Paint the items within the geographic rectangle onto the Graphic
        /// <remarks>The Scale* options are the widest view, in km, the objects are drawn at.</remarks>
        /// </summary>
        /// <param name="g">Where to draw</param>
        /// <param name="TopLeft">North-west corner of the view</param>
        /// <param name="BottomRight">South-east corner of the view</param>
        /// <param name="Width">Width of the view in pixels</param>
        /// <param name="Height">Height of the view in pixels</param>
        /// <param name="Layers">Objects to draw</param>
        public void Paint(Graphics g, IFix TopLeft, IFix BottomRight, int Width, int Height, PaintItems Layers) {
            // kx is pixels per unit of longitude. ky is negative because screen y grows downward
            // while latitude falls.
            double kx = Width / (BottomRight.Longitude - TopLeft.Longitude);
            double ky = -Height / (TopLeft.Latitude - BottomRight.Latitude);
            // This is the width of the view in km at its middle latitude. The latitudes go to
            // Math.Cos as they are, so they are radians here, and Globals.LATRADM turns that angle
            // into meters.
            double km = (BottomRight.Longitude - TopLeft.Longitude) * Globals.LATRADM
                * Math.Cos((TopLeft.Latitude + BottomRight.Latitude) / 2) / 1000;
            double mpp = km * 1000 / Width;
            // Meters per pixel choose the resolution flag a point must carry to be drawn. For
            // example, 20 km across 800 pixels gives 25 m per pixel and FLAG_R50.
            IsoMask = mpp <= 50 ? Flags.FLAG_R50 : mpp <= 100 ? Flags.FLAG_R100 : mpp <= 500 ? Flags.FLAG_R500
                : mpp <= 1000 ? Flags.FLAG_R1000 : Flags.FLAG_R5000;
            // One pixel covers 1 / (kx * -ky) coordinate units squared, and dividing by LoLaScale
            // twice gives that area in the units of IsoData.Area, so contours smaller than a pixel
            // are skipped. Math.Min runs before the cast so a very small view scale cannot
            // overflow the uint.
            IsoMinArea = (uint)Math.Min(uint.MaxValue, 1d / (kx * -ky * Header.LoLaScale * Header.LoLaScale));
            bool level1 = Layers.Contains(PaintItems.Iso100) && km <= Options.Scale100m;
            bool level2 = level1 && Layers.Contains(PaintItems.Iso50) && km <= Options.Scale50m;
            // Finer isolines are used only when their layer is asked for and the view is narrow
            // enough; Iso50 also needs Iso100.
            IsoIncVal = level2 ? 50 : level1 ? 100 : 300;
            SolidBrush brush = new SolidBrush(Color.Black);
            // Within one item the layers are drawn in this order, each over the ones before it.
            foreach (VM2Item Item in Items) {
                // An item spans 65535 LoLaScale steps east and 32767 steps north of RefLo/RefLa.
                // Items whose rectangle misses the view are skipped before any of their objects
                // are loaded.
                if (Item.Data.RefLo > BottomRight.Longitude || Item.Data.RefLo + 65535d * Item.LoLaScale < TopLeft.Longitude
                    || Item.Data.RefLa > TopLeft.Latitude || Item.Data.RefLa + 32767d * Item.LoLaScale < BottomRight.Latitude)
                    continue;
                double nx = Item.Data.RefLo - TopLeft.Longitude;
                double ny = Item.Data.RefLa - TopLeft.Latitude;
                if (Layers.Contains(PaintItems.Iso300) && Style != IsoStyle.None)
                    Item.PaintIso(g, brush, nx, ny, kx, ky, level1, level2);
                if (Layers.Contains(PaintItems.Flatland))
                    Item.PaintFlatland(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Forest))
                    Item.PaintForest(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Glacier))
                    Item.PaintGlacier(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Water))
                    Item.PaintWater(g, Item, nx, ny, kx, ky, km <= Options.ScaleWater);
                if (Layers.Contains(PaintItems.MinorWater))
                    Item.PaintMinorWater(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Rail) && km <= Options.ScaleRail)
                    Item.PaintRail(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Road))
                    Item.PaintRoad(g, Item, nx, ny, kx, ky, km <= Options.ScaleRoad);
                if (Layers.Contains(PaintItems.MinorRoad))
                    Item.PaintMinorRoad(g, Item, nx, ny, kx, ky, km <= Options.ScaleRoad);
                if (Layers.Contains(PaintItems.Power))
                    Item.PaintPower(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Track))
                    Item.PaintTrack(g, Item, nx, ny, kx, ky);
                if (Layers.Contains(PaintItems.Town) && km <= Options.ScaleTown)
                    Item.PaintTown(g, Item, nx, ny, kx, ky);
            }
            // Labels live in the container-wide list, so they are drawn once after all items,
            // called through the first item. This runs after the loop so PaintTown has already
            // loaded the towns that fill the list.
            if (Items.Count > 0 && Layers.Contains(PaintItems.Town) && km <= Options.ScaleLabel)
                Items[0].PaintLabels(g, brush, kx, ky, TopLeft, BottomRight);
            // The brush is shared with PaintIso, which changes its color for every altitude.
            brush.Dispose();
        }
    }
}
