/*
 * Holds one item of a VM2Container: it records where each map layer's block sits in the
 * container's data stream, reads those blocks on first use into arrays of 5-byte records, and
 * paints them with GDI+. Each layer has a status that leaves isNotLoaded after the first load
 * attempt. After that its loader does nothing, except for compressed altitude data. The altitude
 * grid of signed 16-bit samples is read on demand for bilinear lookups in GetAlt. LoadGradAlt
 * derives a clamped per-cell gradient from that grid and asks the parent container for altitudes
 * just beyond the item edge. The painters share the parent's Pts, Pts2Draw and Skip buffers as
 * scratch space. They gather projected points until a flag ends a shape, then fill or stroke it,
 * and contour levels are walked recursively so finer levels come out in altitude order.
 */
using System;
using System.IO;

namespace SeeYouStructure.Vm2
{
	/// <summary>
	/// Summary description for VM2Item.
	/// </summary>
	public class VM2Item
	{
		/// <summary>
		/// Status of Iso 300m level
		/// </summary>
		public VM2Status IsoLvl0Status;
		/// <summary>
		/// Status of Iso 100m level
		/// </summary>
		public VM2Status IsoLvl1Status;
		/// <summary>
		/// Status of Iso 50m level
		/// </summary>
		public VM2Status IsoLvl2Status;
		/// <summary>
		/// Status of Water Object
		/// </summary>
		public VM2Status WaterStatus;
		/// <summary>
		/// Status of Road Object
		/// </summary>
		public VM2Status RoadStatus;
		/// <summary>
		/// Status of Rail Object
		/// </summary>
		public VM2Status RailStatus;
		/// <summary>
		/// Status of Town (or labels) Object
		/// </summary>
		public VM2Status TownStatus;
		/// <summary>
		/// Status of METRIC altitude profile
		/// </summary>
		public VM2Status AltStatus;
        /// <summary>
        /// Status of METRIC flatland profile
        /// </summary>
        public VM2Status FlatlandStatus;
        /// <summary>
        /// Status of METRIC Forest profile
        /// </summary>
        public VM2Status ForestStatus;
        /// <summary>
        /// Status of METRIC MinorRoad profile
        /// </summary>
        public VM2Status MinorRoadStatus;
        /// <summary>
        /// Status of METRIC MinorWater profile
        /// </summary>
        public VM2Status MinorWaterStatus;
        /// <summary>
        /// Status of METRIC Power profile
        /// </summary>
        public VM2Status PowerStatus;
        /// <summary>
        /// Status of METRIC Glacier profile
        /// </summary>
        public VM2Status GlacierStatus;
        /// <summary>
        /// Status of METRIC Track profile
        /// </summary>
        public VM2Status TrackStatus;
        /// <summary>
        /// Status of GradAlt profile
        /// </summary>
        public VM2Status GradAltStatus;
        /// <summary>
        /// Array of Iso 300m level item
        /// </summary>
        public IsoData[] IsoLvl0;
        /// <summary>
        /// Array of Iso 100m level item
        /// </summary>
        public IsoData[] IsoLvl1;
        /// <summary>
        /// Array of Iso 50m level item
        /// </summary>
        public IsoData[] IsoLvl2;
        /// <summary>
        /// Array of Water item
        /// </summary>
        public IsoData[] Water;
        /// <summary>
        /// Array of Road item
        /// </summary>
        public IsoData[] Road;
        /// <summary>
        /// Array of Rail item
        /// </summary>
        public IsoData[] Rail;
        /// <summary>
        /// Array of Town (or labels) item
        /// </summary>
        public IsoData[] Town;
        /// <summary>
        /// Array of Forest item
        /// </summary>
        public IsoData[] Forest;
        /// <summary>
        /// Array of Flatland item
        /// </summary>
        public IsoData[] Flatland;
        /// <summary>
        /// Array of MinorRoad item
        /// </summary>
        public IsoData[] MinorRoad;
        /// <summary>
        /// Array of MinorWater item
        /// </summary>
        public IsoData[] MinorWater;
        /// <summary>
        /// Array of Power item
        /// </summary>
        public IsoData[] Power;
        /// <summary>
        /// Array of Glacier item
        /// </summary>
        public IsoData[] Glacier;
        /// <summary>
        /// Array of Track item
        /// </summary>
        public IsoData[] Track;
        /// <summary>
        /// Array of labels item
        /// </summary>
        public byte[] Names;
		/// <summary>
		/// Array of METRIC altitude profile item
		/// </summary>
		public int[] AltData;
		/// <summary>
		/// Array of byte for METRIC altitude profile
		/// </summary>
        public byte[] AltDataByte;
		/// <summary>
		/// Array of METRIC GradAlt profile item
		/// </summary>
		public Grad[] GradAltData;
        /// <summary>
        /// Parent of the item
        /// </summary>
        public VM2Container Parent;
        /// <summary>
        /// Original index for the instance (for RDetector)
        /// </summary>
        public int FileInd;
        /// <summary>
        /// Data Struct of VM2Item
        /// </summary>
        public VM2ItemRecord Data;
        /// <summary>
        /// Byte Size fo one Iso point
        /// </summary>
        public int SizeOfPoint;
        /// <summary>
        /// Soft Value of LoLaScale
        /// </summary>
        public double LoLaScale;
        /// <summary>
        /// Soft Value on Longitude distance for GradAlt
        /// </summary>
        public double GridDx;
        /// <summary>
        /// Soft Value on Latitude distance for GradAlt
        /// </summary>
        public double GridDy;
        /// <summary>
        /// Alt line size for Prev profile (and then for Grad too)
        /// </summary>
        public int AltRowSize;
        /// <summary>
        /// Size of Data for Prev profile (and then for Grad too)
        /// </summary>
        public int AltDataSize;
        /// <summary>
        /// Is Alt Data compressed false uncompress
        /// </summary>
        public bool IsAltCompress;
        /// <summary>
        /// Visible in Overlay flags
        /// </summary>
        public PaintItems ShowInOverlay;
        //Local value for optimization
        protected int alt0,alt1,alt2;
        /// <summary>
        /// Read cursors into IsoLvl0, IsoLvl1 and IsoLvl2, passed by ref into RecursivePaintIso so
        /// a finer level resumes where it stopped when the coarser level calls it again within the
        /// same PaintIso.
        /// </summary>
        protected int pos0,pos1,pos2;
        /// <summary>
        /// Group end indices per level, set to the block sizes by PaintIso and then overwritten by
        /// each altitude record as its index plus Count.
        /// </summary>
        protected int end0,end1,end2;

        /// <summary>
		/// Create a new VM2Item, do Nothing
		/// </summary>
		/// <param name="AParent"></param>
		public VM2Item(VM2Container AParent)
		{
            // RefLo and RefLa are the origin that grid cells and point x/y units are measured
            // from; GetAlt, LoadGradAlt, LoadTown and the painters' callers all work relative to
            // them.
            Data.RefLo=0;
            Data.RefLa = 0;
            // -1 marks an absent block. SeekBlock rejects negative offsets, so a loader for an
            // absent layer records isCantLoad. LoadAlt tests IndAlt >= 0 itself and leaves
            // AltStatus at isNotLoaded instead.
            Data.IndIso300 = -1;
            Data.SizeIso300 = 0;
            Data.IndIso100 = -1;
            Data.SizeIso100 = 0;
            Data.IndIso50 = -1;
            Data.SizeIso50 = 0;
            Data.IndWater = -1;
            Data.SizeWater = 0;
            Data.IndRoad = -1;
            Data.SizeRoad = 0;
            Data.IndRail = -1;
            Data.SizeRail = 0;
            Data.IndTown = -1;
            Data.SizeTown = 0;
            Data.IndNames = -1;
            Data.SizeNames = 0;
            Data.IndAlt = -1;
            Data.SizeAlt = 0;
            Data.IndForest = -1;
            Data.SizeForest = 0;
            Data.IndFlatland = -1;
            Data.SizeFlatland = 0;
            Data.IndMinorWater = -1;
            Data.SizeMinorWater = 0;
            Data.IndMinorRoad = -1;
            Data.SizeMinorRoad = 0;
            Data.IndPower = -1;
            Data.SizePower = 0;
            Data.IndGlacier = -1;
            Data.SizeGlacier = 0;
            Data.IndTrack = -1;
            Data.SizeTrack = 0;

            // The layer arrays stay null until their loader succeeds; the painters test both the
            // status and null before walking one.
            IsoLvl0 = null;
            IsoLvl1 = null;
            IsoLvl2 = null;
            Water = null;
            Rail = null;
            Road = null;
            Town = null;
            AltData = null;
            GradAltData = null;
            // These layers start isNotLoaded, so their first paint or query triggers a read from
            // Parent.DataStream.
            IsoLvl0Status = VM2Status.isNotLoaded;
            IsoLvl1Status = VM2Status.isNotLoaded;
            IsoLvl2Status = VM2Status.isNotLoaded;
            WaterStatus = VM2Status.isNotLoaded;
            RoadStatus = VM2Status.isNotLoaded;
            RailStatus = VM2Status.isNotLoaded;
            TownStatus = VM2Status.isNotLoaded;
            AltStatus = VM2Status.isNotLoaded;
            GradAltStatus = VM2Status.isNotLoaded;
            SizeOfPoint=16;
            // Parent supplies the data stream, drawing buffers, style, mask, colour scheme and
            // label list used below; it is dereferenced without a check, so an item needs a
            // container before any load or paint.
            Parent = AParent;
            // Only consulted when Parent.IsOverlay is set: water, rail, road, town and forest
            // painters then draw only if their flag is here, so by default rail, town and forest
            // are skipped in overlay mode.
            ShowInOverlay = PaintItems.Road | PaintItems.Water;
        }

        /// <summary>
        /// Retrive Altitude on the geographic point
        /// </summary>
        /// <param name="Lo">Longitude</param>
        /// <param name="La">Latitude</param>
        /// <returns></returns>
        public double GetAlt(double Lo, double La)
        {
            // Loading is lazy: the first query reads the altitude block, later ones reuse AltData.
            // A compressed profile is not decoded by LoadAlt, its status stays isNotLoaded, and
            // this method then returns NODATA.
            LoadAlt(Parent.DataStream);
            if (AltStatus != VM2Status.isLoaded)
                return Globals.NODATA;
            // dx and dy are the position in grid cells from the item origin; their integer parts
            // pick the cell and their fractions weight the cell's four corners.
            double dx = (Lo - Data.RefLo) / GridDx;
            double dy = (La - Data.RefLa) / GridDy;
            int idx = (int)dx;
            int idy = (int)dy;
            // Samples are stored row by row, AltRowSize per row, so cell (idx, idy) is at idx +
            // AltRowSize*idy. There is no range check: indexes i + 1 and i + AltRowSize + 1 must
            // exist in AltData or the access throws IndexOutOfRangeException.
            int i = idx + AltRowSize * idy;
            double d=AltData[i];
            double dx1,dx2,dx3;
            dx1 = AltData[i + 1];
            dx2 = AltData[i + AltRowSize];
            dx3 = AltData[i + AltRowSize + 1];
            dx -= idx;
            dy -= idy;
            // Bilinear blend: with corners 100 and 120 on row idy, 140 and 160 on row idy+1, and
            // fractions dx = 0.25, dy = 0.5, the first row gives 105, the second 145, and the
            // result is 125.
            return ((d * (1d - dx)) + dx1 * dx) * (1d - dy) + ((dx2 * (1d - dx)) + dx3 * dx) * dy;
        }

        /// <summary>
        /// Load Altitude profile for Current Element
        /// </summary>
        /// <param name="stream">Current DataStream</param>
        public void LoadAlt(System.IO.Stream stream)
        {
            // Runs only while nothing has been attempted; after a successful or failed read
            // AltStatus leaves isNotLoaded. An IndAlt of -1 skips everything.
            if ((AltStatus == VM2Status.isNotLoaded) && (Data.IndAlt >= 0))
            {
                // Seeking by IndAlt minus Position from the current position lands on the absolute
                // offset IndAlt, so the stream must support both Seek and Position.
                stream.Seek(Data.IndAlt-stream.Position, SeekOrigin.Current);
                // Compressed profiles are left unread with AltStatus still isNotLoaded, so every
                // later call repeats just the seek and returns here.
                if (IsAltCompress)
                    return;
                // Each sample takes two bytes; HasBlock refuses the read when a seekable stream
                // has fewer bytes left, and the profile is then marked isCantLoad for good.
                if (!HasBlock(stream, (long)AltDataSize * 2))
                {
                    AltStatus = VM2Status.isCantLoad;
                    return;
                }
                // AltDataByte keeps the raw bytes alongside the decoded AltData.
                AltDataByte = new byte[AltDataSize* 2];
                stream.Read(AltDataByte, 0, AltDataSize* 2);
                AltData = new int[AltDataSize];
                for (int i = 0; i < AltDataSize; i++)
                {
                    // Little-endian signed 16-bit: the high byte is shifted and cast to short so
                    // it carries the sign. Bytes 0x10 and 0xFF give 16 + (short)0xFF00 = 16 - 256
                    // = -240.
                    AltData[i] = AltDataByte[i * 2] + (short)(AltDataByte[i * 2 + 1] << 8);
                }
                // Set only after the whole array is decoded, so GetAlt never reads a partly filled
                // grid marked loaded.
                AltStatus = VM2Status.isLoaded;
            }
        }

        /// <summary>
        /// Retrive Altitude Gradient on the geographic point
        /// </summary>
        /// <param name="Lo">Longitude</param>
        /// <param name="La">Latitude</param>
        /// <param name="xn">cos(Azimuth);</param>
        /// <param name="yn">sin(Azimuth);</param>
        /// <returns></returns>
        public short GetGradAlt(double Lo, double La,double xn,double yn) 
        {
            // Builds the gradient grid on first use, which also loads the altitudes; if either is
            // unavailable a flat 0 is returned.
            LoadGradAlt();
            if (GradAltStatus != VM2Status.isLoaded)
                return 0;
            // Same cell mapping as GetAlt; Math.Truncate rounds toward zero like the int cast
            // there, so both methods pick the same cell.
            double dx = (Lo - Data.RefLo) / GridDx;
            double dy = (La - Data.RefLa) / GridDy;
            int idx = (int)Math.Truncate(dx);
            int idy = (int)Math.Truncate(dy);
            // As in GetAlt there is no range check: i + AltRowSize + 1 must be inside GradAltData.
            int i = idx + AltRowSize * idy;
            Grad d = GradAltData[i];
            Grad dx1, dx2, dx3;
            dx1 = GradAltData[i + 1];
            dx2 = GradAltData[i + AltRowSize];
            dx3 = GradAltData[i + AltRowSize + 1];
            dx -= idx;
            dy -= idy;
            // Each corner's gradient is projected on the direction (xn, yn) by a dot product, then
            // the four projections are blended bilinearly and rounded. With every corner at dx =
            // 10, dy = 0 and xn = 0.6, yn = 0.8, the result is 6.
            i = (int)Math.Round(((d.dx * xn + d.dy * yn) * (1 - dx) + (dx1.dx * xn + dx1.dy * yn) * dx) * (1 - dy) + ((dx2.dx*xn+dx2.dy*yn) * (1 - dx) + (dx3.dx * xn + dx3.dy * yn) * dx) * dy);
            // Clamped to -128..127, the same range LoadGradAlt stores per component, though
            // returned as a short.
            if (i > 127)
                i = 127;
            if (i < -128)
                i = -128;
            return (short)i;
        }

        /// <summary>
        /// Load GradAlt profile
        /// </summary>
        protected void LoadGradAlt()
        {
            // The gradient is derived from the altitude grid, so that grid is read first.
            LoadAlt(Parent.DataStream);
            // Only an unattempted altitude load stops here; any exception while building the
            // gradient is left to the try block below.
            if (AltStatus == VM2Status.isNotLoaded)
                return;
            if (GradAltStatus == VM2Status.isNotLoaded)
            {
                try
                {
                    // One Grad per altitude sample in the same row-major order, so GetGradAlt
                    // reuses the AltRowSize indexing; elements are written in place, relying on
                    // Grad being a value type.
                    GradAltData = new Grad[AltDataSize];
                    int dx, dy;
                    double acc_x, acc_y;
                    for (int i = 0; i < AltDataSize; i++)
                    {
                        // dx is the column and dy the row of sample i; they decide whether a
                        // neighbour lies inside this item or must be fetched through the
                        // container.
                        dx = i % AltRowSize;
                        dy = i / AltRowSize;
                        // acc_x is the left neighbour's altitude minus the right one's. At the
                        // first or last column the missing neighbour comes from Parent.GetAltAt at
                        // the coordinate one grid step outside this item, so gradients continue
                        // across item borders.
                        if (dx > 0)
                            acc_x = AltData[i - 1];
                        else
                            acc_x = Parent.GetAltAt((dx - 1) * GridDx + Data.RefLo, dy * GridDy + Data.RefLa);
                        if (dx < AltRowSize - 1)
                            acc_x -= AltData[i + 1];
                        else
                            acc_x -= Parent.GetAltAt((dx + 1) * GridDx + Data.RefLo, dy * GridDy + Data.RefLa);
                        // acc_y is likewise the previous row's sample (i - AltRowSize) minus the
                        // next row's (i + AltRowSize), falling back to Parent.GetAltAt one step
                        // beyond the first or last row.
                        if (dy > 0)
                            acc_y = AltData[i - AltRowSize];
                        else
                            acc_y = Parent.GetAltAt(dx * GridDx + Data.RefLo, (dy - 1) * GridDy + Data.RefLa);
                        if (i + AltRowSize < AltDataSize)
                            acc_y -= AltData[i + AltRowSize];
                        else
                            acc_y -= Parent.GetAltAt(dx * GridDx + Data.RefLo, (dy + 1) * GridDy + Data.RefLa);
                        // 2 cm resolution for each point @ 1 m altitude differences
                        acc_x = (128d * acc_x) / (GridDx * Globals.LATRADM);
                        // Each difference spans two grid steps but is divided by one step times
                        // Globals.LATRADM and multiplied by 128; a difference of 20 with
                        // GridDy*LATRADM of 40 gives 64.
                        acc_y = (128d * acc_y) / (GridDy * Globals.LATRADM);
                        // Clamping before rounding keeps each stored component inside the signed
                        // byte range -128..127.
                        if (acc_x > 127)
                            acc_x = 127;
                        if (acc_x < -128)
                            acc_x = -128;
                        if (acc_y > 127)
                            acc_y = 127;
                        if (acc_y < -128)
                            acc_y = -128;
                        GradAltData[i].dx = (short)Math.Round(acc_x);
                        GradAltData[i].dy = (short)Math.Round(acc_y);
                    }
                    // Marked loaded only once every cell is computed.
                    GradAltStatus = VM2Status.isLoaded;
                }
                catch
                {
                    // Any exception raised while building, including one from Parent.GetAltAt,
                    // leaves the gradient isCantLoad with no partial array; GetGradAlt then
                    // returns 0 for every point.
                    GradAltStatus = VM2Status.isCantLoad;
                    GradAltData = null;
                }
            }
        }



        /// <summary>
		/// Load Byte Array for IsoData
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public static IsoData[] LoadFromBuffer(byte[] buffer)
		{
            // Each record is 5 bytes: a flag byte followed by four bytes read as an unsigned
            // 32-bit Area in the machine's byte order. Trailing bytes short of a full record are
            // ignored, so 12 bytes give 2 records, and an empty buffer gives an empty array.
            IsoData[] P = new IsoData[buffer.Length / 5];
            for (int i = 0; i < buffer.Length / 5; i++)
			{
				// Array slots are filled in place without allocation, which relies on IsoData
				// being a value type.
				P[i].flag=buffer[i*5];
				P[i].Area=BitConverter.ToUInt32(buffer,i*5+1);
			}
			return P;
		}

        /// <summary>
        /// Moves to offset only when the whole block from offset to offset + size lies inside the
        /// stream; otherwise returns false without moving. With Length 1000, offset 900 and size
        /// 150 the block overruns by 50 bytes and is refused, as is the -1 offset of an absent
        /// block. Reading Length needs a seekable stream.
        /// </summary>
        private static bool SeekBlock(System.IO.Stream stream, long offset, long size)
        {
            if (offset < 0 || size < 0 || offset > stream.Length || size > stream.Length - offset)
                return false;
            // Seeking by offset minus Position from the current position is an absolute seek to
            // offset.
            stream.Seek(offset - stream.Position, SeekOrigin.Current);
            return true;
        }

        /// <summary>
        /// Checks only that size bytes remain after the current position. A stream that cannot seek
        /// has no readable Length, so it is assumed to hold enough and only a negative size is
        /// refused.
        /// </summary>
        private static bool HasBlock(System.IO.Stream stream, long size)
        {
            if (size < 0)
                return false;
            return !stream.CanSeek || size <= stream.Length - stream.Position;
        }

        /// <summary>
		/// Load Isohipse and contour data
		/// </summary>
		/// <param name="stream">Input Stream</param>
		/// <param name="lvl1">Is Level 1 loadend?</param>
		/// <param name="lvl2">Is Level 2 loadend?</param>
		public void LoadIso(System.IO.Stream stream,bool lvl1,bool lvl2)
        {
            // Level 0 is always loaded; levels 1 and 2 only when asked. On the container's own
            // stream each block is located by its stored offset. On any other stream no seek is
            // made, so the caller must position it at the next block and the levels are read one
            // after another in the order 0, 1, 2.
            if (IsoLvl0Status == VM2Status.isNotLoaded)
			{
                // For standard streams Equals compares references, so only the very same object as
                // Parent.DataStream takes the seeking path; each record is 5 bytes, and the long
                // product keeps the size check from overflowing.
                if (stream.Equals(Parent.DataStream) ? !SeekBlock(stream, Data.IndIso300, (long)Data.SizeIso300 * 5) : !HasBlock(stream, (long)Data.SizeIso300 * 5))
                {
                    IsoLvl0Status = VM2Status.isCantLoad;
                    // A failure returns at once, so higher levels are not attempted in this call
                    // and stay isNotLoaded.
                    return;
                }
                if (stream.Equals(Parent.DataStream))
                {
                    byte[] buffer = new byte[Data.SizeIso300 * 5];
                    stream.Read(buffer, 0, buffer.Length);
                    IsoLvl0 = VM2Item.LoadFromBuffer(buffer);
                }
                else
                {
                    byte[] buffer = new byte[Data.SizeIso300 * 5];
                    stream.Read(buffer, 0, buffer.Length);
                    IsoLvl0 = VM2Item.LoadFromBuffer(buffer);
                }
				IsoLvl0Status = VM2Status.isLoaded;	
			}			
			if (lvl1 && (IsoLvl1Status == VM2Status.isNotLoaded))
			{
                // Level 1 follows the same pattern with the IndIso100 and SizeIso100 block; it is
                // reached only if level 0 is loaded or was already attempted without returning
                // here.
                if (stream.Equals(Parent.DataStream) ? !SeekBlock(stream, Data.IndIso100, (long)Data.SizeIso100 * 5) : !HasBlock(stream, (long)Data.SizeIso100 * 5))
                {
                    IsoLvl1Status = VM2Status.isCantLoad;
                    return;
                }
                if (stream.Equals(Parent.DataStream))
                {
                    byte[] buffer = new byte[Data.SizeIso100 * 5];
                    stream.Read(buffer, 0, buffer.Length);
                    IsoLvl1 = VM2Item.LoadFromBuffer(buffer);
                }
                else
                {
                    byte[] buffer = new byte[Data.SizeIso100 * 5];
                    stream.Read(buffer, 0, buffer.Length);
                    IsoLvl1 = VM2Item.LoadFromBuffer(buffer);
                }
				IsoLvl1Status = VM2Status.isLoaded;	
			}			
			// Level 2 mirrors the others; its failure leaves levels 0 and 1 as they were.
			if (lvl2 && (IsoLvl2Status == VM2Status.isNotLoaded))
			{
                if (stream.Equals(Parent.DataStream) ? !SeekBlock(stream, Data.IndIso50, (long)Data.SizeIso50 * 5) : !HasBlock(stream, (long)Data.SizeIso50 * 5))
                {
                    IsoLvl2Status = VM2Status.isCantLoad;
                    return;
                }
                if (stream.Equals(Parent.DataStream))
                {
                    byte[] buffer = new byte[Data.SizeIso50 * 5];
                    stream.Read(buffer, 0, buffer.Length);
                    IsoLvl2 = VM2Item.LoadFromBuffer(buffer);
                }
                else
                {
                    byte[] buffer = new byte[Data.SizeIso50 * 5];
                    stream.Read(buffer, 0, buffer.Length);
                    IsoLvl2 = VM2Item.LoadFromBuffer(buffer);
                }
				IsoLvl2Status = VM2Status.isLoaded;	
			}	
		}
		/// <summary>
		/// Load Town object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadTown(System.IO.Stream stream)
		{
			// Town shapes are loaded first; labels from the Names block are optional. If that
			// block is absent or out of range, the town layer is still marked loaded, just without
			// labels.
			if (TownStatus == VM2Status.isNotLoaded )
			{
                if (!SeekBlock(stream, Data.IndTown, (long)Data.SizeTown * 5))
                {
                    TownStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeTown * 5];
                stream.Read(buffer, 0, Data.SizeTown * 5);
                Town = VM2Item.LoadFromBuffer(buffer);
                // The Names block is a run of label records up to IndNames + SizeNames, each a
                // 5-byte header (flag, then x and y as unsigned 16-bit offsets), one length byte
                // and that many UTF-8 bytes.
                if (Data.IndNames >= 0 && SeekBlock(stream, Data.IndNames, Data.SizeNames))
                {
                    Names = new byte[Data.SizeNames];
                    int ByteRead = 0;
                    buffer = new byte[5];
                    while (stream.Position < Data.IndNames + Data.SizeNames)
                    {
                        // A short header read ends the loop instead of decoding a partial record.
                        if (stream.Read(buffer, 0, 5) < 5)
                            break;
                        ByteRead += 5;
                        IsoData LTown = default(IsoData);
                        LTown.flag = buffer[0];
                        LTown.x = BitConverter.ToUInt16(buffer, 1);
                        LTown.y = BitConverter.ToUInt16(buffer, 3);
                        byte l = (byte)stream.ReadByte();
                        byte[] Buffer = new byte[l];
                        stream.Read(Buffer, 0, l);
                        ByteRead += l;
                        VM2Label Label = new VM2Label();
                        Label.flag = LTown.flag;
                        switch (LTown.flag)
                        {
                            case 4:
                                Globals.DoNothing();
                                break;
                            case 1:
                                Globals.DoNothing();
                                break;
                            default:
                                Globals.DoNothing();
                                break;
                        }
                        // x and y are in LoLaScale units from the item origin: with x = 1000,
                        // LoLaScale = 0.0001 and RefLo = 10 the label sits at longitude 10.1.
                        Label.lo=(float)(LTown.x * LoLaScale+Data.RefLo);
                        Label.la = (float)(LTown.y * LoLaScale + Data.RefLa);
                        Label.Name = System.Text.Encoding.UTF8.GetString(Buffer);
                        // Labels go into the container's shared list, not into this item; because
                        // TownStatus leaves isNotLoaded afterwards, each item adds its labels only
                        // once.
                        Parent.Labels.Add(Label);
                    }
                }
                TownStatus = VM2Status.isLoaded;
			}
		}
		/// <summary>
		/// Load Rail object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadRail(System.IO.Stream stream)
		{
			// Same lazy pattern as the other vector layers: one attempt, guarded by SeekBlock, so
			// an absent or overrunning block becomes isCantLoad without any read.
			if (RailStatus == VM2Status.isNotLoaded )
			{
                if (!SeekBlock(stream, Data.IndRail, (long)Data.SizeRail * 5))
                {
                    RailStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeRail * 5];
                stream.Read(buffer, 0, Data.SizeRail * 5);
                // The stream is left just after the block; the next loader seeks from there by its
                // own offset.
                Rail = VM2Item.LoadFromBuffer(buffer);
                RailStatus = VM2Status.isLoaded;
			}
		}
		/// <summary>
		/// Load Road object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadRoad(System.IO.Stream stream)
		{
			// Road records are decoded by LoadFromBuffer; on failure Road stays null and PaintRoad
			// draws nothing.
			if (RoadStatus == VM2Status.isNotLoaded )
			{
                if (!SeekBlock(stream, Data.IndRoad, (long)Data.SizeRoad * 5))
                {
                    RoadStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeRoad * 5];
                stream.Read(buffer, 0, Data.SizeRoad * 5);
                Road = VM2Item.LoadFromBuffer(buffer);
                RoadStatus = VM2Status.isLoaded;
			}
		}
		/// <summary>
		/// Load Water object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadWater(System.IO.Stream stream)
		{
			// Water is loaded once; PaintWater calls this before every paint, and after the first
			// attempt it returns at this test.
			if (WaterStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndWater, (long)Data.SizeWater * 5))
                {
                    WaterStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeWater * 5];
                stream.Read(buffer, 0, Data.SizeWater * 5);
                Water = VM2Item.LoadFromBuffer(buffer);
                WaterStatus = VM2Status.isLoaded;
			}
		}

		/// <summary>
		/// Load Forest section
		/// </summary>
		/// <param name="stream"></param>
		public void LoadForest(System.IO.Stream stream)
		{
			// Forest data follows the same single-attempt scheme; an IndForest of -1 ends in
			// isCantLoad.
			if (ForestStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndForest, (long)Data.SizeForest * 5))
                {
                    ForestStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeForest * 5];
                stream.Read(buffer, 0, Data.SizeForest * 5);
                Forest = VM2Item.LoadFromBuffer(buffer);
                ForestStatus = VM2Status.isLoaded;
			}
		}

		/// <summary>
		/// Load Flatland setion
		/// </summary>
		/// <param name="stream"></param>
		public void LoadFlatland(System.IO.Stream stream)
		{
			// Flatland records use the same 5-byte layout as every other vector layer.
			if (FlatlandStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndFlatland, (long)Data.SizeFlatland * 5))
                {
                    FlatlandStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeFlatland * 5];
                stream.Read(buffer, 0, Data.SizeFlatland * 5);
                Flatland = VM2Item.LoadFromBuffer(buffer);
                FlatlandStatus = VM2Status.isLoaded;
			}
		}
		/// <summary>
		/// Load MinorRoad object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadMinorRoad(System.IO.Stream stream)
		{
			// MinorRoad is loaded once per item, on the first PaintMinorRoad.
			if (MinorRoadStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndMinorRoad, (long)Data.SizeMinorRoad * 5))
                {
                    MinorRoadStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeMinorRoad * 5];
                stream.Read(buffer, 0, Data.SizeMinorRoad * 5);
                MinorRoad = VM2Item.LoadFromBuffer(buffer);
                MinorRoadStatus = VM2Status.isLoaded;
			}
		}
		/// <summary>
		/// Load MinorWater object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadMinorWater(System.IO.Stream stream)
		{
			// MinorWater uses the same offset and size check before reading.
			if (MinorWaterStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndMinorWater, (long)Data.SizeMinorWater * 5))
                {
                    MinorWaterStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeMinorWater * 5];
                stream.Read(buffer, 0, Data.SizeMinorWater * 5);
                MinorWater = VM2Item.LoadFromBuffer(buffer);
                MinorWaterStatus = VM2Status.isLoaded;
			}
		}

		/// <summary>
		/// Load Power setion
		/// </summary>
		/// <param name="stream"></param>
		public void LoadPower(System.IO.Stream stream)
		{
			// Power records are read as a block of SizePower times 5 bytes.
			if (PowerStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndPower, (long)Data.SizePower * 5))
                {
                    PowerStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizePower * 5];
                stream.Read(buffer, 0, Data.SizePower * 5);
                Power = VM2Item.LoadFromBuffer(buffer);
                PowerStatus = VM2Status.isLoaded;
			}
		}
		/// <summary>
		/// Load Glacier object
		/// </summary>
		/// <param name="stream"></param>
		public void LoadGlacier(System.IO.Stream stream)
		{
			// Glacier loading marks isCantLoad when the block does not fit in the stream.
			if (GlacierStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndGlacier, (long)Data.SizeGlacier * 5))
                {
                    GlacierStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeGlacier * 5];
                stream.Read(buffer, 0, Data.SizeGlacier * 5);
                Glacier = VM2Item.LoadFromBuffer(buffer);
                GlacierStatus = VM2Status.isLoaded;
			}
		}

		/// <summary>
		/// Load Track setion
		/// </summary>
		/// <param name="stream"></param>
		public void LoadTrack(System.IO.Stream stream)
		{
			// Track data is loaded on the first PaintTrack and kept for later paints.
			if (TrackStatus == VM2Status.isNotLoaded)
			{
                if (!SeekBlock(stream, Data.IndTrack, (long)Data.SizeTrack * 5))
                {
                    TrackStatus = VM2Status.isCantLoad;
                    return;
                }
                byte[] buffer = new byte[Data.SizeTrack * 5];
                stream.Read(buffer, 0, Data.SizeTrack * 5);
                Track = VM2Item.LoadFromBuffer(buffer);
                TrackStatus = VM2Status.isLoaded;
			}
		}

        /// <summary>
        /// PaintElement to Graphic
        /// </summary>
        /// <param name="g">Where to draw</param>
        /// <param name="brush"></param>
        /// <param name="looffset"></param>
        /// <param name="laoffset"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        /// <param name="level1"></param>
        /// <param name="level2"></param>
        public virtual void PaintIso(System.Drawing.Graphics g, System.Drawing.SolidBrush brush, double looffset, double laoffset, double kx, double ky, bool level1, bool level2)
		{
			// Resets the per-level state: cursors to each level's first record, altitudes to 0 and
			// group ends to the block sizes. These fields carry state between the nested
			// RecursivePaintIso calls of this one paint.
			alt0=alt1=alt2=0;
            pos0 = pos1 = pos2 = 0;
            end0 = Data.SizeIso300;
            end1 = Data.SizeIso100;
            end2 = Data.SizeIso50;
			// Loads the requested contour levels on first use; a level that failed stays null and
			// is skipped because RecursivePaintIso returns on a null array.
			LoadIso(Parent.DataStream,level1,level2);
            // Level 0 starts with no altitude cap (Int32.MaxValue); levels 1 and 2 are passed only
            // when requested, as the child and grandchild of the walk.
            RecursivePaintIso(g, brush, IsoLvl0, looffset, laoffset, LoLaScale, kx, ky, Int32.MaxValue, (level1 ? IsoLvl1 : null), (level2 ? IsoLvl2 : null), ref pos0, ref alt0, ref end0, 0);
		}
        /// <summary>
        /// Paint Iso Element
        /// </summary>
        /// <param name="g">Graphic Context</param>
        /// <param name="brush">Brush to use</param>
        /// <param name="Item">Item to Draw</param>
        /// <param name="looffset">Item longitude drawing offset</param>
        /// <param name="laoffset">Item latitude drawing offset</param>
        /// <param name="LoLaScale">LoLaScale used to retrive coordinate</param>
        /// <param name="kx">Pixel/min Longitude for proportion</param>
        /// <param name="ky">Pixel/min Latitude for proportion</param>
        /// <param name="MaxAlt">Max child alt to use to draw</param>
        /// <param name="RecursiveItem">Another profile to use as child</param>
        /// <param name="NextRecursiveItem">If RecursiveItem, this Item is HIS RecursiveItem too </param>
        /// <param name="i">Position Where to Start</param>
        /// <param name="a">Current altitude</param>
        /// <param name="n">End position to draw</param>
        /// <param name="level">Recursion Level</param>
		protected void RecursivePaintIso(System.Drawing.Graphics g, System.Drawing.SolidBrush brush, IsoData[] Item, double looffset, double laoffset, double LoLaScale, double kx, double ky, int MaxAlt, IsoData[] RecursiveItem, IsoData[] NextRecursiveItem,ref int i,ref int a,ref int n,int level)
        {
            // A level that was not loaded or not requested draws nothing.
            if (Item == null)
                return;
            // h counts the points gathered in Parent.Pts for the current shape; Skipy is the next
            // free slot in Parent.Skip, whose entries mark where pen-up (FLAG_MOVE) runs begin.
            int h=0;
            int Skipy = 1;
            while (i < Item.Length)
            {
                // Records with FLAG_EXTENDED_INFO are control records (area, altitude or full
                // contour); every other record is a point. A control record first closes the shape
                // gathered so far, if it has at least three points.
                if ((Item[i].flag & Flags.FLAG_EXTENDED_INFO) > 0)
                {
                    if (h > 2)
                    {
                        // Filled style: the outline is filled and the walk returns with i still on
                        // this control record, so the next call on this level resumes here with h
                        // back at 0.
                        if (Extensions.Contains(Parent.Style, IsoStyle.Filled))
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            g.FillPolygon(brush, Parent.Pts2Draw);
                            return;
                        }
                        // Line style strokes only altitudes that are multiples of
                        // Parent.IsoIncVal: with IsoIncVal 100 the 1200 contour is drawn and 1250
                        // is not.
                        if (Extensions.Contains(Parent.Style, IsoStyle.Line) && (a % Parent.IsoIncVal == 0))
                        {
                            // The last gathered index closes the final run, and each run from
                            // Skip[j] to Skip[j+1] inclusive is stroked separately so pen-up
                            // points break the line. With Skip[0] = 0, one move at point 4 and h =
                            // 9, the runs are 0..4 and 4..8.
                            Parent.Skip[Skipy] = h - 1;
                            for (int j = 0; j < Skipy; j++)
                            {
                                // A run is drawn only if its ends are more than one index apart,
                                // that is with three or more points.
                                if (Parent.Skip[j + 1] - Parent.Skip[j] > 1)
                                {
                                    Parent.Pts2Draw = new System.Drawing.Point[Parent.Skip[j + 1] - Parent.Skip[j] + 1];
                                    Array.Copy(Parent.Pts, Parent.Skip[j], Parent.Pts2Draw, 0, Parent.Skip[j + 1] - Parent.Skip[j] + 1);
                                    using (System.Drawing.Pen pen = new System.Drawing.Pen(brush)) g.DrawLines(pen, Parent.Pts2Draw);
                                }
                            }
                        }
                    }
                    // Every control record starts a new shape with an empty point buffer and one
                    // run.
                    h = 0;
                    Skipy = 1;
                    if ((Item[i].flag & Flags.FLAG_AREA) > 0)
                    {
                        // A shape whose Area is below Parent.IsoMinArea is skipped with the rest
                        // of its altitude group: i jumps to n and the i++ below resumes at n + 1.
                        // With an altitude record at 10 and Count 20, n is 30 and the walk
                        // continues at 31.
                        if (Item[i].Area< Parent.IsoMinArea)
                            i = n;
                    }
                    else if ((Item[i].flag & Flags.FLAG_ALTITUDE) > 0)
                    {
                        // An altitude record sets the current altitude and n, the index that ends
                        // its group.
                        a = Item[i].Alt;
                        n = i + Item[i].Count;
                        // Before this altitude is drawn, the finer level is walked up to
                        // min(MaxAlt, a). It paints its contours at or below that altitude and
                        // returns at the first higher one, leaving its cursor there for the next
                        // call, so finer contours come out in altitude order between coarser ones.
                        // Level 1 passes level 2 down as its own child; level 2 has none.
                        if (RecursiveItem != null)
                        {
                            switch (level)
                            {
                                case 0:
                                    RecursivePaintIso(g, brush, RecursiveItem, looffset, laoffset, LoLaScale, kx, ky, Math.Min(MaxAlt, a),NextRecursiveItem,null, ref pos1, ref alt1, ref end1, 1);
                                    break;
                                case 1:
                                    RecursivePaintIso(g, brush, RecursiveItem, looffset, laoffset, LoLaScale, kx, ky, Math.Min(MaxAlt, a), NextRecursiveItem, null, ref pos2, ref alt2, ref end2, 2);
                                    break;
                            }
                        }
                        // A contour above the cap belongs to a later call from the coarser level;
                        // returning without i++ keeps this record to be processed again then.
                        if (a > MaxAlt)
                            return;
                        // The colour set here applies to every shape until the next altitude
                        // record.
                        brush.Color = Parent.GetAltRGB(a);
                        // A full-contour record in Filled style covers the whole item extent,
                        // 65535 by 32767 point units scaled by LoLaScale, with the current colour
                        // and ends this call.
                        if (((Item[i].flag & Flags.FLAG_FULLCONTOUR) > 0) && Extensions.Contains(Parent.Style,IsoStyle.Filled))
                        {
                            System.Drawing.Point[] Corners = new System.Drawing.Point[4];
                            Corners[0] = new System.Drawing.Point((int)Math.Round((looffset) * kx), (int)Math.Round((laoffset) * ky));
                            Corners[1] = new System.Drawing.Point((int)Math.Round((looffset + 65535d * LoLaScale) * kx), (int)Math.Round((laoffset) * ky));
                            Corners[2] = new System.Drawing.Point((int)Math.Round((looffset + 65535d * LoLaScale) * kx), (int)Math.Round((laoffset + 32767d * LoLaScale) * ky));
                            Corners[3] = new System.Drawing.Point((int)Math.Round((looffset) * kx), (int)Math.Round((laoffset + 32767d * LoLaScale) * ky));
                            g.FillPolygon(brush, Corners);
                            return;
                        }
                    }
                }
                else
                {
                    // Points are kept only while Pts has room and the point's flag shares a bit
                    // with Parent.IsoMask; a mask equal to FLAG_MOVE admits every point. Points
                    // past the buffer size are dropped.
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        // Pixel = (offset + units * LoLaScale) * scale, rounded: looffset 2, x
                        // 500, LoLaScale 0.01 and kx 10 give X = 70.
                        Parent.Pts[h].X = (int)Math.Round((looffset + Item[i].x * LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((laoffset + Item[i].y * LoLaScale) * ky);
                        // A FLAG_MOVE point starts a new pen-up run for the Line style; the test
                        // keeps one Skip slot free for the closing index.
                        if ((Item[i].flag & Flags.FLAG_MOVE) > 0 && Skipy < Parent.Skip.Length - 1)
                        {
                            Parent.Skip[Skipy] = h;
                            Skipy++;
                        }
                        // A point on the same pixel as the previous one is written but not
                        // counted, so the next point overwrites it and consecutive duplicates
                        // collapse into one.
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Paint Water object (only Poly and Polyline)
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        /// <param name="River"></param>
        public virtual void PaintWater(System.Drawing.Graphics g,VM2Item Item, double nx, double ny, double kx, double ky, bool River)
        {
            // Layer data and LoLaScale come from Item, while buffers, mask and colours come from
            // this item's Parent. In overlay mode water draws only if ShowInOverlay includes it,
            // which it does by default.
            if (Parent.IsOverlay && !Extensions.Contains(ShowInOverlay,PaintItems.Water))
                return;
			Item.LoadWater(Parent.DataStream);
            if (Item.WaterStatus == VM2Status.isLoaded && Item.Water != null)
            {
                int h = 0;
                // The point test runs before the end test, so the record carrying an end flag is
                // itself the last point of its shape.
                for (int i = 0; i < Item.Data.SizeWater; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Water[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Water[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Water[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.Water[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        // Pts2Draw gets an exact-length copy because the GDI+ calls draw every
                        // element of the array they receive.
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        // FillClosedCurve draws a smoothed closed spline through the points rather
                        // than straight edges; three points are needed.
                        if (h > 2)
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("water"))) g.FillClosedCurve(fill, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.Water[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        // Rivers (polyline ends) are stroked only when River is true and two or
                        // more points exist; the buffer is reset either way.
                        if ((h > 1) & River)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("water"))) g.DrawLines(pen, Parent.Pts2Draw);
                        }
                        h = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Paint Rail object (only Polyline)
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        public virtual void PaintRail(System.Drawing.Graphics g,VM2Item Item, double nx, double ny, double kx, double ky)
        {
            // Rail draws in overlay mode only if ShowInOverlay is extended beyond its default of
            // Road and Water.
            if (Parent.IsOverlay && !Extensions.Contains( ShowInOverlay, PaintItems.Rail))
                return;
            Item.LoadRail(Parent.DataStream);
            if (Item.RailStatus == VM2Status.isLoaded && Item.Rail != null)
            {
                int h = 0;
                for (int i = 0; i < Item.Data.SizeRail; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Rail[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Rail[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Rail[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    // A polyline end strokes the gathered points in the rail colour when there are
                    // two or more, and always resets h.
                    if ((Item.Rail[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 1)
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("rail"))) g.DrawLines(pen, Parent.Pts2Draw);
                        h = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Paint Road object (only Polyline)
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        /// <param name="Road"></param>
        public virtual void PaintRoad(System.Drawing.Graphics g,VM2Item Item,double nx,double ny,double kx,double ky,bool Road)
        {
            if (Parent.IsOverlay && !Extensions.Contains(ShowInOverlay , PaintItems.Road))
                return;
			Item.LoadRoad(Parent.DataStream);
            if (Item.RoadStatus == VM2Status.isLoaded && Item.Road != null)
            {
                    int h=0;
                    for (int i = 0; i < Item.Data.SizeRoad;i++)
                    {
                        // This painter counts every accepted point, so repeated pixels are kept
                        // rather than collapsed.
                        if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Road[i].flag & (Parent.IsoMask)) > 0)))
                        {
                            Parent.Pts[h].X=(int)Math.Round((nx+Item.Road[i].x*Item.LoLaScale)*kx);
                            Parent.Pts[h].Y=(int)Math.Round((ny+Item.Road[i].y*Item.LoLaScale)*ky);
                            h++;
                        }
                        // Polygon ends are stroked as open lines in the highway colour with two or
                        // more points, whatever the Road flag says.
                        if ((Item.Road[i].flag & Flags.FLAG_ENDPOLYGON)== Flags.FLAG_ENDPOLYGON)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            if (h > 1)
                                using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("highway"))) g.DrawLines(pen, Parent.Pts2Draw);
                            h=0;
                        }
                        // This is a separate if, not else-if: when a record carries both end flags
                        // the polygon branch has already reset h, so nothing more is drawn. Plain
                        // polylines use the road colour and need Road to be true.
                        if ((Item.Road[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                        {
                            if (Road)
                            {
                                Parent.Pts2Draw = new System.Drawing.Point[h];
                                Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                                if (h > 1)
                                    using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("road"))) g.DrawLines(pen, Parent.Pts2Draw);
                            }
                            h=0;
                        }
                    }
            }
        }

        /// <summary>
        /// Paint Town object (and draw Names)
        /// </summary>
        /// <param name="g">Where To Draw</param>
        /// <param name="Item">Item To Draw</param>
        /// <param name="nx">Offset from 0E</param>
        /// <param name="ny">Offset from 0N</param>
        /// <param name="kx">PixeL/minuteLo</param>
        /// <param name="ky">Pixel</param>
        public virtual void PaintTown(System.Drawing.Graphics g, VM2Item Item, double nx, double ny, double kx, double ky)
        {
            if (Parent.IsOverlay && !Extensions.Contains(ShowInOverlay,PaintItems.Town))
                return;
            Item.LoadTown(Parent.DataStream);
            if (Item.TownStatus != VM2Status.isLoaded)
                return;
            // ItemSize from the container sets the diameter of the dot drawn for point towns.
            int tSize = Parent.ItemSize;
            if (Item.Town != null)
			{
                int  j;
                int Skipy = 1;
                int h = 0;

                for (int i = 0; i < Item.Data.SizeTown; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Town[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Town[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Town[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    // Polygon towns are filled with the town colour when three or more points
                    // exist, then outlined.
                    if ((Item.Town[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("town"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        // Skipy is not advanced in this method, so the outline loop runs once,
                        // from Parent.Skip[0] up to the h written here into the shared Skip array.
                        Parent.Skip[Skipy] = h;
                        for (j = 0; j < Skipy; j++)
                        {
                            if (Parent.Skip[j + 1] - Parent.Skip[j] > 1)
                            {
                                Parent.Pts2Draw = new System.Drawing.Point[h];
                                Array.Copy(Parent.Pts, Parent.Skip[j], Parent.Pts2Draw, 0, Parent.Skip[j + 1] - Parent.Skip[j]);
                                if (h > 2)
                                    using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("town"))) g.DrawPolygon(pen, Parent.Pts2Draw);
                            }
                        }
                        h = 0;
                        Skipy = 1;
                    }
                    else if ((Item.Town[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        // A polyline end in this layer marks a point town: a filled circle tSize
                        // across is centred on the first buffered point, and skipped when that
                        // point's X or Y is 8192 or more.
                        if ((Parent.Pts[0].X < 8192) && (Parent.Pts[0].Y < 8192))
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("town"))) g.FillEllipse(fill, Parent.Pts[0].X - tSize / 2, Parent.Pts[0].Y - tSize / 2, tSize, tSize);
                        h = 0;
                    }
                }

            }
        }


        /// <summary>
        /// Paint Labels
        /// </summary>
        /// <param name="g"></param>
        /// <param name="brush"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        /// <param name="TopLeft"></param>
        /// <param name="BottomRight"></param>
        public void PaintLabels(System.Drawing.Graphics g, System.Drawing.SolidBrush brush, double kx, double ky, IFix TopLeft, IFix BottomRight)
        {
            // Labels always draw black, overwriting the caller's brush colour. Every label in the
            // container's shared list qualifies if it lies strictly inside the TopLeft/BottomRight
            // box and its flag shares a bit with IsoMask or with bit 0, which always passes.
            brush.Color = System.Drawing.Color.Black;
            // The font size follows the vertical scale: ky must be negative so -ky/20000 is
            // positive (ky = -400000 gives 20), since System.Drawing.Font rejects sizes of zero or
            // less. Positions are measured from TopLeft: x = (lo - left)*kx and y = (top -
            // la)*(-ky).
            using (System.Drawing.Font LabelFont = new System.Drawing.Font("Verdana", (float)(-ky / 20000)))
            foreach (VM2Label l in Parent.Labels)
                if ((TopLeft.Longitude < l.lo) && (BottomRight.Longitude > l.lo) && (TopLeft.Latitude > l.la) && (BottomRight.Latitude < l.la) && (((Parent.IsoMask | 1) & l.flag) > 0))
                    g.DrawString(l.Name, LabelFont, brush, (float)((l.lo - TopLeft.Longitude) * kx), -(float)((TopLeft.Latitude - l.la) * ky));
        }



        /// <summary>
        /// Paint Forest object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        public virtual void PaintForest(System.Drawing.Graphics g,VM2Item Item, double nx, double ny, double kx, double ky)
        {
            // Forest draws in overlay mode only if ShowInOverlay includes it, which the default
            // does not.
            if (Parent.IsOverlay && !Extensions.Contains(ShowInOverlay , PaintItems.Forest))
                return;
            Item.LoadForest(Parent.DataStream);
            if (Item.ForestStatus == VM2Status.isLoaded && Item.Forest != null)
            {
                int h=0;
                for (int i = 0; i < Item.Data.SizeForest; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Forest[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Forest[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Forest[i].y * Item.LoLaScale) * ky);
                        if (h==0 || (Parent.Pts[h].X!=Parent.Pts[h-1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    // Exact-value flags are tested first: a flag equal to FLAG_SUPPRESSPOLYGON
                    // closes a filled polygon needing only two points, and one equal to
                    // FLAG_SUPPRESSPOLYLINE closes a stroked line; neither reaches the bit tests
                    // below.
                    if (Item.Forest[i].flag==Flags.FLAG_SUPPRESSPOLYGON)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("forest"))) g.FillPolygon(fill, Parent.Pts2Draw); 
                        }
                        h=0;
                    }
                    else if (Item.Forest[i].flag==Flags.FLAG_SUPPRESSPOLYLINE)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("forest"))) g.DrawLines(pen, Parent.Pts2Draw); 
                        }
                        h=0;
                    }
                    else if ((Item.Forest[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        // Regular polygon ends fill only with three or more points, while polyline
                        // ends below stroke with two.
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("forest"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        h=0;
                    }
                    else if ((Item.Forest[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("forest"))) g.DrawLines(pen, Parent.Pts2Draw);
                        }
                        h=0;
                    }
                }
            }
        }

        /// <summary>
        /// Paint Flatland object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        public virtual void PaintFlatland(System.Drawing.Graphics g,VM2Item Item,double nx, double ny, double kx, double ky)
        {
            // There is no overlay check, so flatland is drawn in overlay mode too.
            Item.LoadFlatland(Parent.DataStream);
            if (Item.FlatlandStatus == VM2Status.isLoaded && Item.Flatland != null)
			{
                int h = 0;
                for (int i = 0; i < Item.Data.SizeFlatland; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Flatland[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Flatland[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Flatland[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.Flatland[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("grassfield"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.Flatland[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        // Polyline ends in this layer are filled as polygons in the farmfield
                        // colour, needing two points, while polygon ends use the grassfield colour
                        // and need three.
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("farmfield"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        }
                        h = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Paint MinorRoad object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        /// <param name="DoStreets"></param>
        public virtual void PaintMinorRoad(System.Drawing.Graphics g,VM2Item Item,double nx,double ny,double kx,double ky,bool DoStreets)
		{
            // There is no overlay check, so minor roads are drawn in overlay mode too.
            Item.LoadMinorRoad(Parent.DataStream);
            if (Item.MinorRoadStatus == VM2Status.isLoaded && Item.MinorRoad != null)
            {
                int h = 0;
                for (int i = 0; i < Item.Data.SizeMinorRoad; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.MinorRoad[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.MinorRoad[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.MinorRoad[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.MinorRoad[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        // Polygon ends are stroked as open lines in the minor road colour with
                        // three or more points; polyline ends are streets, drawn only when
                        // DoStreets is true.
                        if (h > 2)
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("minor road"))) g.DrawLines(pen, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.MinorRoad[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        if (DoStreets && h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("street"))) g.DrawLines(pen, Parent.Pts2Draw);
                        }
                        h = 0;
                    }
                }
            }
        }

		/// <summary>
		/// Paint MinorWater object
		/// </summary>
		/// <param name="g"></param>
		/// <param name="Item"></param>
		/// <param name="nx"></param>
		/// <param name="ny"></param>
		/// <param name="kx"></param>
		/// <param name="ky"></param>
        public virtual void PaintMinorWater(System.Drawing.Graphics g,VM2Item Item,double nx,double ny,double kx,double ky)
		{
            // Both shape kinds use the scheme's water colour: polygons are filled, polylines
            // stroked.
            Item.LoadMinorWater(Parent.DataStream);
            if (Item.MinorWaterStatus == VM2Status.isLoaded && Item.MinorWater != null)
            {
                int h = 0;
                for (int i = 0; i < Item.Data.SizeMinorWater; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.MinorWater[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.MinorWater[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.MinorWater[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.MinorWater[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("water"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.MinorWater[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("water"))) g.DrawLines(pen, Parent.Pts2Draw);
                        }
                        h = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Paint Power object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        public virtual void PaintPower(System.Drawing.Graphics g,VM2Item Item,double nx,double ny,double kx,double ky)
        {
			// Both shape kinds are stroked with the power colour; polygon ends need three points,
			// polyline ends two.
			Item.LoadPower(Parent.DataStream);
            if (Item.PowerStatus == VM2Status.isLoaded && Item.Power != null)
            {
                int h = 0;
                for (int i = 0; i < Item.Data.SizePower; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Power[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Power[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Power[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.Power[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("power"))) g.DrawLines(pen, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.Power[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("power"))) g.DrawLines(pen, Parent.Pts2Draw);
                        }
                        h = 0;
                    }
                }
            }
        }

        /// <summary>
		/// Paint Glacier object
		/// </summary>
		/// <param name="g"></param>
		/// <param name="Item"></param>
		/// <param name="nx"></param>
		/// <param name="ny"></param>
		/// <param name="kx"></param>
		/// <param name="ky"></param>
        public virtual void PaintGlacier(System.Drawing.Graphics g,VM2Item Item,double nx,double ny,double kx,double ky)
		{
            // Both shape kinds are filled with the glacier colour, so an open polyline is closed
            // by FillPolygon's implicit last edge.
            Item.LoadGlacier(Parent.DataStream);
            if (Item.GlacierStatus == VM2Status.isLoaded && Item.Glacier != null)
            {
                int h = 0;
                for (int i = 0; i < Item.Data.SizeGlacier; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Glacier[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Glacier[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Glacier[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.Glacier[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("glacier"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.Glacier[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(Parent.OsmScheme.Get("glacier"))) g.FillPolygon(fill, Parent.Pts2Draw);
                        }
                        h = 0;
                    }

                }
			}
		}

        /// <summary>
        /// Paint Track object
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Item"></param>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="kx"></param>
        /// <param name="ky"></param>
        public virtual void PaintTrack(System.Drawing.Graphics g,VM2Item Item,double nx,double ny,double kx,double ky)
        {
			// Polygon ends use the aeroway colour and polyline ends the raceway colour, both drawn
			// as open lines.
			Item.LoadTrack(Parent.DataStream);
            if (Item.TrackStatus == VM2Status.isLoaded && Item.Track != null)
            {
                int h = 0;
                for (int i = 0; i < Item.Data.SizeTrack; i++)
                {
                    if (h < Parent.Pts.Length && ((Parent.IsoMask == Flags.FLAG_MOVE) || ((Item.Track[i].flag & (Parent.IsoMask)) > 0)))
                    {
                        Parent.Pts[h].X = (int)Math.Round((nx + Item.Track[i].x * Item.LoLaScale) * kx);
                        Parent.Pts[h].Y = (int)Math.Round((ny + Item.Track[i].y * Item.LoLaScale) * ky);
                        if (h == 0 || (Parent.Pts[h].X != Parent.Pts[h - 1].X || Parent.Pts[h].Y != Parent.Pts[h - 1].Y))
                            h++;
                    }
                    if ((Item.Track[i].flag & Flags.FLAG_ENDPOLYGON) == Flags.FLAG_ENDPOLYGON)
                    {
                        Parent.Pts2Draw = new System.Drawing.Point[h];
                        Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                        if (h > 2)
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("aeroway"))) g.DrawLines(pen, Parent.Pts2Draw);
                        h = 0;
                    }
                    else if ((Item.Track[i].flag & Flags.FLAG_ENDPOLYLINE) == Flags.FLAG_ENDPOLYLINE)
                    {
                        if (h > 1)
                        {
                            Parent.Pts2Draw = new System.Drawing.Point[h];
                            Array.Copy(Parent.Pts, 0, Parent.Pts2Draw, 0, h);
                            using (System.Drawing.Pen pen = new System.Drawing.Pen(Parent.OsmScheme.Get("raceway"))) g.DrawLines(pen, Parent.Pts2Draw);
                        }
                        h = 0;
                    }
                }
            }
        }

    }
}
