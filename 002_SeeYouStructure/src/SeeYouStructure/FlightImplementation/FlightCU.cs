/*
 * Turns a list of recorded fixes into flight analysis. Load reads the fixes, then Calculate runs a
 * fixed pipeline: it cleans, sorts and re-indexes fixes, derives ground speed, track and vertical
 * speed, and classifies circling and straight flight. It then finds takeoff, landing and engine
 * runs, applies altitude and time offsets, and finishes with netto, extreme values and
 * sunrise/sunset. Each step reads fields written by earlier ones (TkfLnd needs GSP and VAR, Engine
 * needs Takeoff, Landing and MaxFix), so the order inside Calculate matters. The soaring and
 * Bundes windows are computed lazily by their getters from NoSoaring flags and cached, with -1
 * meaning not yet computed.
 */
using System;
using System.Globalization;

namespace SeeYouStructure.FlightImplementation
{
	public class FlightCU : Flight, IFlightCU, IFlight, ISettingsClient
	{
		/// <summary>
		/// Data channels present in the recording; Reset sets a default set, and Wind checks TAS,
		/// HDM and HDT here to decide whether to overwrite those values.
		/// </summary>
		public FixData Parameters { get; set; }

		public ITaskCU TaskItem { get; set; }

		public IEtap EtapItem { get; set; }

		public IPolar PolarItem { get; set; }

		public bool Event { get; set; }

		public IFixCU Takeoff { get; set; }

		public IFixCU Landing { get; set; }

		/// <summary>
		/// Per-channel extremes over the fixes, seeded from the first fix in Init and refreshed by
		/// MinMax; Engine uses the ENL range to decide whether to run at all.
		/// </summary>
		public IFixCU MinFix { get; set; }

		public IFixCU MaxFix { get; set; }

		/// <summary>
		/// Largest jump between consecutive fixes found by MinMax, in altitude and time, and in
		/// latitude and longitude for fixes flagged Bad.
		/// </summary>
		public IFixCU DifFix { get; set; }

		public IFixCU SelFix { get; set; }

		/// <summary>
		/// Sum of the vertical speeds computed in Vario, divided by the total fix count rather than
		/// by the number of fixes that contributed.
		/// </summary>
		public double VarioAverage { get; set; }

		public double VarioAbsolute { get; set; }

		public double VarioSq2 { get; set; }

		public double MaxAltGain { get; set; }

		public double AptPressure { get; set; }

		public double AptElevation { get; set; }

		public double AvgGsp { get; set; }

		public double AltCorr { get; set; }

		public double QnhOffset { get; set; }

		/// <summary>
		/// Subtracted from every altitude in Init; Offset and CalculateAltitudeOffset set it
		/// according to the AutoAlt mode.
		/// </summary>
		public double AltOffset { get; set; }

		/// <summary>
		/// Baseline used by CorrectAltitude to recover the takeoff altitude before the current
		/// offset was applied.
		/// </summary>
		public double OldAltOffset { get; set; }

		public int SynTime { get; set; }

		/// <summary>
		/// Subtracted from every fix time in Init, modulo one day, and added back to Sunrise and
		/// Sunset.
		/// </summary>
		public int TimeOffset { get; set; }

		public int OldTimeOffset { get; set; }

		/// <summary>
		/// Added to Takeoff, Landing and every fix in Calculate after Offset has run, so Netto,
		/// MinMax and Sun see shifted times.
		/// </summary>
		public int TimeZoneOffset { get; set; }

		public int Sunset { get; set; }

		public int Sunrise { get; set; }

		/// <summary>
		/// Seconds counted by Engine over intervals where either end fix carries EngineOn.
		/// </summary>
		public int EngineTime { get; set; }

		/// <summary>
		/// When set, Engine returns immediately and no EngineOn flags are produced.
		/// </summary>
		public bool PureGlider { get; set; }

		/// <summary>
		/// When set, TkfLnd leaves its launch index at -1, so SetStatus gets an empty range and no
		/// NoSoaring launch phase is marked.
		/// </summary>
		public bool BeginEqualTakeOff { get; set; }

		/// <summary>
		/// Cache fields for the window getters; -1 (set by Reset) forces a recompute on the next
		/// read.
		/// </summary>
		private int soaringBegin;
		private int soaringEnd;
		private int selfSoaringBegin;
		private int selfSoaringEnd;
		private int bundesBegin;
		private int bundesEnd;

		public int SoaringBegin
		{
			get
			{
				// Recomputes when unset or inconsistent, picking the longest run in time of fixes
				// without NoSoaring between takeoff and landing. si marks where the current run
				// starts and ei the NoSoaring fix that ends it. Example: NoSoaring on 10..12 and
				// 50..55 with takeoff 10 and landing 55 gives begin 13 and end 50, because end is
				// the first NoSoaring fix after the run.
				if (soaringBegin == -1 || soaringEnd < soaringBegin)
				{
					soaringBegin = Takeoff.Index;
					soaringEnd = Takeoff.Index;
					int si = soaringBegin;
					int ei = -1;
					for (int i = Takeoff.Index; i <= Landing.Index; i++)
					{
						if (((IFixCU)Fixes[i]).Status.Contains(FixMode.NoSoaring))
						{
							if (ei == -1)
							{
								ei = i;
								if (Fixes[ei].UtcTime - Fixes[si].UtcTime > Fixes[soaringEnd].UtcTime - Fixes[soaringBegin].UtcTime)
								{
									soaringBegin = si;
									soaringEnd = ei;
								}
								si = -1;
							}
						}
						else
						{
							if (si == -1)
							{
								si = i;
								ei = -1;
							}
						}
					}
					// A run still open at the end of the loop is closed at the landing index.
					if (ei == -1)
					{
						ei = Landing.Index;
						if (Fixes[ei].UtcTime - Fixes[si].UtcTime > Fixes[soaringEnd].UtcTime - Fixes[soaringBegin].UtcTime)
						{
							soaringBegin = si;
							soaringEnd = ei;
						}
					}
					selfSoaringBegin = soaringBegin;
					selfSoaringEnd = soaringEnd;
				}
				return soaringBegin;
			}
			// Reset writes -1 here to force the getter to recompute.
			set { soaringBegin = value; }
		}

		public int SoaringEnd
		{
			get
			{
				// Reading SoaringBegin fills both fields; with end -1 and begin not -1, the
				// getter's end < begin check triggers that recompute.
				if (soaringEnd == -1)
				{
					soaringBegin = SoaringBegin;
				}
				return soaringEnd;
			}
			set { soaringEnd = value; }
		}

		public int BundesBegin
		{
			get
			{
				// Finds the first run without NoSoaring after takeoff whose altitude rises at
				// least 100 above the lowest fix seen so far in that run. Once that happens, every
				// later fix in the run extends the end, and the next NoSoaring fix stops the scan.
				// Example: run starting at index 20 at 500, dipping to 450, reaching 550 at index
				// 40 sets end 40, then end moves on to the last fix before NoSoaring. If no run
				// gains 100, bundesEnd stays -1.
				if (bundesBegin == -1 || bundesEnd < bundesBegin)
				{
					bundesBegin = -1;
					bundesEnd = -1;
					double bestAlt = int.MaxValue;
					for (int i = Takeoff.Index; i <= Landing.Index; i++)
					{
						if (((IFixCU)Fixes[i]).Status.Contains(FixMode.NoSoaring))
						{
							if (bundesEnd > 0)
								break;
							// A NoSoaring fix before any qualifying gain discards the current run
							// and resets the running minimum.
							bestAlt = int.MaxValue;
							bundesBegin = -1;
							continue;
						}
						if (bundesBegin < 0)
						{
							bundesBegin = i;
						}
						if (Fixes[i].Altitude < bestAlt)
						{
							bestAlt = Fixes[i].Altitude;
						}
						if (Fixes[i].Altitude - bestAlt >= 100 || bundesEnd >= 0)
						{
							bundesEnd = i;
						}
					}
				}
				return bundesBegin;
			}
			set { bundesBegin = value; }
		}

		public int BundesEnd
		{
			get
			{
				// Same lazy fill as SoaringEnd, through the BundesBegin getter.
				if (bundesEnd == -1)
				{
					bundesBegin = BundesBegin;
				}
				return bundesEnd;
			}
			set { bundesEnd = value; }
		}

		/// <summary>
		/// The window CalcMaxAltGain last searched; while it matches the soaring window, the cached
		/// MaxAltGain is returned.
		/// </summary>
		public int AltGainBegin { get; set; }

		public int AltGainEnd { get; set; }

		public int AltGainSi { get; set; }

		public int AltGainEi { get; set; }

		public IWindContainer WindContainerRef { get; set; }

		public IVm2Container Vm2ContainerRef { get; set; }

		/// <summary>
		/// Selects how Offset derives AltOffset: Qnh uses the elevation difference, Qfe zeroes the
		/// reference fix.
		/// </summary>
		private AutoAlt flightAutoAlt;

		/// <summary>
		/// Thresholds for Status: circling stretches shorter than StatMinCirc seconds and straight
		/// stretches whose summed D is below StatMinDist are reclassified.
		/// </summary>
		private int StatMinCirc;
		private int StatMinDist;


		/// <summary>
		/// Dispatches on the runtime type name of the sender and reads each value through Member,
		/// passing the current value along. Any other settings type throws.
		/// </summary>
		public void ReloadSettings(ISettings sender)
		{
			switch (sender.GetType().Name)
			{
				case "StatisticsSettings":
					StatMinCirc = (int)sender.Member("StatMinCirc", StatMinCirc);
					StatMinDist = (int)sender.Member("StatMinDist", StatMinDist);
					break;
				case "UnitSettings":
					flightAutoAlt = (AutoAlt)sender.Member("flightAutoAlt", flightAutoAlt);
					break;
				default:
					throw new Exception("Unhandled Change Event");
			}
		}

		/// <summary>
		/// Defaults in force until ReloadSettings supplies other values; called from the
		/// constructor.
		/// </summary>
		public void SetDefaultSettings()
		{
			StatMinCirc = 45;
			StatMinDist = 200;
			flightAutoAlt = AutoAlt.Qnh;
		}

		/// <summary>
		/// Vm2ContainerRef is not set here, so Offset returns early until it is assigned; Wind
		/// needs WindContainerRef assigned before use.
		/// </summary>
		public FlightCU()
		{
			TaskItem = new TaskCU();
			PolarItem = new SeeYouStructure.PolarImplementation.Polar();
			WindContainerRef = null;
			SetDefaultSettings();
		}

		/// <summary>
		/// Factory override, so every fix this flight creates is a FixCU; the IFixCU casts
		/// throughout assume this.
		/// </summary>
		public override IFixUtc NewFix()
		{
			return new SeeYouStructure.FixImplementation.FixCU();
		}

		/// <summary>
		/// Returns a new object filled through Assign, distinct from the source, so later writes to
		/// it (such as Takeoff.Altitude in TkfLnd) do not land on the list entry itself.
		/// </summary>
		public override IFixUtc NewFix(IFixUtc fix)
		{
			IFixCU newFix = (IFixCU)NewFix();
			newFix.Assign((IFixCU)fix);
			return newFix;
		}

		/// <summary>
		/// The chained assignment runs right to left through the setters, putting -1 into all four
		/// window caches.
		/// </summary>
		public override void Reset()
		{
			AptElevation = Globals.NODATA;
			BundesEnd = BundesBegin = SoaringEnd = SoaringBegin = -1;
			Parameters = FixData.Time | FixData.Lat | FixData.Lon | FixData.AirAlt | FixData.GpsAlt;
		}

		/// <summary>
		/// Calculate must run before the task loads, since the task receives this flight with
		/// takeoff, landing and status flags in place.
		/// </summary>
		public override void Load()
		{
			base.Load();
			this.Calculate();
			this.TaskItem.Load(this);
		}

		/// <summary>
		/// Performs all available calculations for the task.
		/// If the calculation fails an exception is thrown.
		/// </summary>
		public void Calculate()
		{
			// Every step below reads Fixes[0], so an empty recording is rejected first.
			if (Fixes.Count == 0)
			{
				throw new Exception("Flight file is empty!");
			}
			this.Init();
			this.GspTrk();
			this.Vario();
			this.Status();
			this.TkfLnd();
			this.Engine();
			this.Offset();
			// Takeoff and Landing are separate objects from the list entries, so they are shifted
			// alongside the fixes.
			this.Takeoff.UtcTime += TimeZoneOffset;
			this.Landing.UtcTime += TimeZoneOffset;
			foreach (IFixCU fix in Fixes)
			{
				fix.UtcTime += TimeZoneOffset;
			}
			this.Netto();
			this.MinMax();
			this.Sun();
		}

		/// <summary>
		/// Uses landing as the reference when takeoff sits more than 100 above it, otherwise
		/// takeoff. Example: takeoff 1200 and landing 400 selects Landing. Terrain height from
		/// Vm2ContainerRef sets QnhOffset, and a known AptElevation overrides it. CorrectAltitude
		/// then aligns altitudes, and AptPressure is reset to -1 afterwards.
		/// </summary>
		public void Offset()
		{
			if (Vm2ContainerRef == null)
			{
				return;
			}
			IFixCU point;
			if (Takeoff.Altitude - Landing.Altitude > 100)
			{
				point = Landing;
			}
			else
			{
				point = Takeoff;
			}
			QnhOffset = 0;
			int alt = (int)Vm2ContainerRef.GetAltAt(point.Longitude, point.Latitude);
			if (alt.HasValue())
			{
				QnhOffset = alt - point.Altitude;
			}
			if (AptElevation.HasValue())
			{
				QnhOffset = AptElevation - point.Altitude;
			}
			// Any other AutoAlt value leaves AltOffset unchanged.
			switch (flightAutoAlt)
			{
				case AutoAlt.Qnh:
					AltOffset = QnhOffset;
					break;
				case AutoAlt.Qfe:
					AltOffset = -point.Altitude;
					break;
			}
			if (AptElevation.HasValue())
			{
				CorrectAltitude(AptPressure, AptElevation);
			}
			else
			{
				CorrectAltitude(AptPressure, alt);
			}
			AptPressure = -1;
		}

		/// <summary>
		/// Detects engine runs from ENL. A histogram of time-smoothed ENL between takeoff and
		/// landing gives a dominant level and the valley above it; these set a start threshold
		/// (min) and a stay-on threshold (max). Each stretch above them is then tested on climb,
		/// speed and loudness.
		/// </summary>
		public void Engine()
		{
			if (PureGlider || MinFix.ENL >= MaxFix.ENL)
				return;

			int stepWidth = 7;

			int[] hist = new int[100];
			double enlAvg = 0, enlSum = 0;

			for (int actualFix = 0; actualFix <= 99; actualFix++)
				hist[actualFix] = 0;

			// Bin width is MaxFix.ENL/100 rounded, but at least 7. Example: a maximum of 999 gives
			// 10, and 300 gives 7.
			double binWidth = Math.Max(Math.Round(MaxFix.ENL / (double)100), stepWidth);

			IFixCU fix = (IFixCU)Fixes[0], nextFix = (IFixCU)Fixes[0];

			for (int actualFix = Takeoff.Index; actualFix <= Landing.Index; actualFix++)
			{
				IFixCU LFix = fix;
				fix = nextFix;
				if (actualFix < Fixes.Count - 1)
				{
					nextFix = (IFixCU)Fixes[actualFix + 1];
				}
				double lastTime = fix.UtcTime - LFix.UtcTime;
				double nextTime = nextFix.UtcTime - fix.UtcTime;

				// Exponential smoothing: the new sample gets weight lastTime/30, so a 3 s interval
				// weighs 0.1 against the running value.
				enlAvg = (enlAvg + fix.ENL * lastTime / 30) / (lastTime / 30 + 1);

				// Time-weighted integral of ENL using half of each adjacent interval; it is later
				// divided by the time from the first fix to landing to give a mean level.
				enlSum += fix.ENL * (lastTime + nextTime) / 2;

				int index = (int)Math.Round(enlAvg / binWidth);
				if (index > 99)
				{
					index = 99;
				}
				if (index >= 0)
					hist[index]++;
			}
			EngineTime = 0;

			enlSum /= Fixes[Landing.Index].UtcTime - Fixes[0].UtcTime;
			// Scans upward for the highest bin; beyond bin 50 the scan stops at the first bin that
			// does not exceed the current maximum.
			int peak = -1;
			double max = 0;
			for (int actualFix = 0; actualFix <= 99; actualFix++)
			{
				if (hist[actualFix] > max)
				{
					max = hist[actualFix];
					peak = actualFix;
					continue;
				}
				if (hist[actualFix] < 4 * max && actualFix > 50)
					break;
			}
			// From the peak upward, tracks the lowest bin and stops once a bin rises above
			// max(4·min, 4), which marks the next mode.
			int lower = -1;
			double min = 10000;
			if (peak >= 0)
			{
				for (int actualFix = peak; actualFix <= 99; actualFix++)
				{
					if (hist[actualFix] <= min)
					{
						min = hist[actualFix];
						lower = actualFix;
						continue;
					}
					if (hist[actualFix] > Math.Max(4 * min, 4))
						break;
				}
			}
			// Example: bin width 10, peak bin 2 and valley bin 15 give min = clamp(150, 100, 600)
			// = 150 and max = (150 + 20)/2 = 85. Without a peak, lower stays -1, so min clamps to
			// 100.
			max = peak * binWidth;
			min = Math.Min(Math.Max(lower * binWidth, 100), 600);

			max = (min + max) / 2;

			int startPos = -1;
			if (enlSum > 0)
			{
				fix = (IFixCU)Fixes[0];
				nextFix = fix;
				enlAvg = fix.ENL;
				for (int actualFix = Takeoff.Index; actualFix <= Landing.Index; actualFix++)
				{
					IFixCU LFix = fix;
					fix = nextFix;
					if (actualFix < Fixes.Count - 1)
					{
						nextFix = (IFixCU)Fixes[actualFix + 1];
					}
					double lastTime = fix.UtcTime - LFix.UtcTime;

					enlAvg = (enlAvg + fix.ENL * lastTime / 30) / (lastTime / 30 + 1);
					// A stretch opens at the first fix whose raw ENL exceeds min, and stays open
					// while smoothed ENL is at least max, or until landing.
					if (startPos == -1 && fix.ENL > min)
					{
						startPos = actualFix;
						continue;
					}
					if (startPos < 0)
						continue;
					if (enlAvg >= max && actualFix < Landing.Index)
						continue;

					// Moves end back over trailing fixes at or below min, so it lands on the fix
					// after the last loud one.
					int end = actualFix;
					int begin = actualFix;
					for (; begin > startPos; begin--)
					{
						if (((IFixCU)Fixes[begin]).ENL > min)
							break;
						end = begin;
					}
					// Extends the start backwards while the preceding fixes are at least min,
					// stopping before index 0.
					begin = startPos;
					for (; begin > 0; begin--)
					{
						if (((IFixCU)Fixes[begin]).ENL < min)
							break;
						startPos = begin;
					}
					// Stretches of 30 s or less are discarded, and scanning continues.
					if (Fixes[end].UtcTime - Fixes[startPos].UtcTime <= 30)
					{
						startPos = -1;
						continue;
					}
					enlSum = 0;
					double gel = 0;
					// Collects the highest climb above the start fix, the mean ENL and the summed
					// distance gel. Gel then becomes altitude lost per distance, so a negative
					// value means the stretch climbed.
					double altGain = ((IFixCU)Fixes[startPos]).Altitude;

					for (int index = startPos; index <= end; index++)
					{
						if (((IFixCU)Fixes[index]).Altitude > altGain)
							altGain = ((IFixCU)Fixes[index]).Altitude;
						enlSum = (float)(enlSum + ((IFixCU)Fixes[index]).ENL);
						gel += ((IFixCU)Fixes[index]).D;
					}
					altGain -= ((IFixCU)Fixes[startPos]).Altitude;
					double mnSpeed = gel / (Fixes[end].UtcTime - Fixes[startPos].UtcTime);
					if (gel != 0)
					{
						gel = (((IFixCU)Fixes[startPos]).Altitude - ((IFixCU)Fixes[end]).Altitude) / gel;
					}
					else
					{
						gel = 0;
					}
					enlSum /= end - startPos + 1;
					// Since && binds tighter than ||, the middle clause is one test: loud, slow
					// and not descending. Example: start 800, end 900 over gel 2000 gives -0.05,
					// below -0.01, so the stretch is marked.
					if (gel < -0.01 || enlSum > max && mnSpeed < 35 && gel < 0.01 || enlSum > 0.9 * MaxFix.ENL || altGain > 150)
					{
						this.SetStatus(startPos, end, FixMode.NoSoaring | FixMode.EngineOn);
					}
					startPos = -1;
				}
				// Counts each interval whose either end carries EngineOn; this happens only when
				// the mean ENL was positive, otherwise EngineTime stays 0.
				fix = (IFixCU)Fixes[Takeoff.Index + 1];
				for (int actualFix = Takeoff.Index + 1; actualFix <= Landing.Index; actualFix++)
				{
					IFixCU LFix = fix;
					fix = (IFixCU)Fixes[actualFix];
					if (fix.Status.Contains(FixMode.EngineOn) || LFix.Status.Contains(FixMode.EngineOn))
					{
						EngineTime += fix.UtcTime - LFix.UtcTime;
					}
				}
			}

		}

		/// <summary>
		/// Inclusive range, ORing flags into each fix that implements IFixExt; ei &lt; si marks
		/// nothing.
		/// </summary>
		public void SetStatus(int si, int ei, FixMode Status)
		{
			for (int i = si; i <= ei; i++)
			{
				if (Fixes[i] is IFixExt)
				{
					((IFixExt)Fixes[i]).Status |= Status;
				}
			}
		}

		/// <summary>
		/// Computes the statistical values for a leg.
		/// </summary>
		/// <param name="index">Index of an arbitrary figure on that leg.</param>
		public void Etap(int index)
		{
			// Grows a leg from index in both directions while fixes keep EtapItem.Mode and the
			// same NoSoaring state as the start fix. The backward scan stops at Takeoff.Index and
			// the forward scan at Landing.Index. Distance and IAS accumulate along the way, and
			// the results are written to EtapItem as invariant-culture strings.
			int cnt = 0;
			int si = index;
			int dt;
			double vario;
			double ias = 0;
			double d = 0;
			double dh;
			bool isOnGround;
			IFixCU fix = null;
			IFixCU last = null;
			IFixCU next = null;
			last = fix = (IFixCU)Fixes[si];
			isOnGround = fix.Status.Contains(FixMode.NoSoaring);
			while (fix.Status.Contains(EtapItem.Mode) && isOnGround == fix.Status.Contains(FixMode.NoSoaring) && si > Takeoff.Index)
			{
				last = (IFixCU)Fixes[si];
				if (last.D.HasValue())
				{
					d += last.D;
				}
				if (last.TAS.HasValue())
				{
					ias += Globals.TasToIas(last.TAS, last.Altitude);
					cnt++;
				}
				si--;
				fix = (IFixCU)Fixes[si];
			}
			if (isOnGround != last.Status.Contains(FixMode.NoSoaring))
			{
				si++;
			}
			// The forward scan starts after index, clamped to landing, so the start fix is counted
			// once.
			int ei = index + 1;
			if (ei > Landing.Index)
			{
				ei = Landing.Index;
			}
			next = (IFixCU)Fixes[ei];
			while (next.Status.Contains(EtapItem.Mode) && isOnGround == next.Status.Contains(FixMode.NoSoaring) && ei < Landing.Index)
			{
				if (next.D.HasValue())
				{
					d += next.D;
				}
				if (next.TAS.HasValue())
				{
					ias += Globals.TasToIas(next.TAS, next.Altitude);
					cnt++;
				}
				ei++;
				next = (IFixCU)Fixes[ei];
			}
			EtapItem.Empty();
			EtapItem.StartIndex = si;
			EtapItem.EndIndex = ei;
			// Height and time span run from the earliest accumulated fix to the fix where the
			// forward scan stopped.
			dh = next.Altitude - last.Altitude;
			dt = next.UtcTime - last.UtcTime;
			EtapItem.dh = dh.ToString(NumberFormatInfo.InvariantInfo);
			EtapItem.dt = dt.ToString(NumberFormatInfo.InvariantInfo);
			// IAS is averaged over fixes that had TAS, not over the whole leg.
			if (cnt > 0)
			{
				ias /= cnt;
				EtapItem.ias = ias.ToString(NumberFormatInfo.InvariantInfo) + " ";
			}
			vario = 0;
			if (dt > 0)
			{
				vario = dh / dt;
				EtapItem.w = vario.ToString(NumberFormatInfo.InvariantInfo);
			}
			if (cnt > 0 && dt > 0)
			{
				// Netto adds the polar's value at the mean IAS to the leg's mean vertical speed.
				EtapItem.netto = (vario + PolarItem.W(ias)).ToString(NumberFormatInfo.InvariantInfo) + " ";
			}
			// Distance, glide ratio and speed are filled only for straight legs.
			if (EtapItem.Mode.Equals(FixMode.Straight))
			{
				EtapItem.d = d.ToString(NumberFormatInfo.InvariantInfo);
				EtapItem.e = Globals.EToStr(d, dh);
				if (dt > 0)
				{
					EtapItem.v = (d / dt).ToString(NumberFormatInfo.InvariantInfo) + " ";
				}
			}
		}

		/// <summary>
		/// Calculates track and gps speed for all <seealso cref="Flight">Flight</seealso> 
		/// figures.
		/// </summary>
		public void GspTrk()
		{
			// For each fix, Globals.DisCrs gives distance d and course to the next fix, stored in
			// D and TRK. Position jumps are suppressed: if d exceeds 200 per second of interval
			// towards a non-Ok fix, the fix sits at 0/0, or d exceeds both 3000 per second and
			// 100000, the next fix takes the current position (once an Ok fix has been seen) and d
			// becomes 0. Example: dt2 = 1 and d = 500 toward a non-Ok fix triggers this.
			bool okFixSeen = false;
			int i;
			double trk = 0;
			double d = 0;
			double dt, dt2;
			IFixCU actualFix = (IFixCU)Fixes[0];
			IFixCU nextFix = actualFix;
			okFixSeen = false;
			for (i = 0; i < Fixes.Count; i++)
			{
				IFixCU LFix = actualFix;
				actualFix = nextFix;
				if (i < Fixes.Count - 1)
				{
					nextFix = (IFixCU)Fixes[i + 1];
				}
				dt = actualFix.UtcTime - LFix.UtcTime;
				dt2 = nextFix.UtcTime - actualFix.UtcTime;
				Globals.DisCrs(ref d, ref trk, actualFix.Latitude, actualFix.Longitude, nextFix.Latitude, nextFix.Longitude);
				if (actualFix.Status.Contains(FixMode.Ok))
					okFixSeen = true;
				if (d > 200 * dt2 && !nextFix.Status.Contains(FixMode.Ok) || (actualFix.Longitude == 0 && actualFix.Latitude == 0) || d > 3000 * dt2 && d > 100000)
				{
					if (okFixSeen)
					{
						nextFix.Longitude = actualFix.Longitude;
						nextFix.Latitude = actualFix.Latitude;
						Fixes[i + 1] = nextFix;
					}
					d = 0;
				}
				// Under 1 unit of movement the course is unreliable, so the previous fix's track
				// is carried on.
				if (d < 1)
				{
					trk = LFix.TRK;
				}
				if (!actualFix.TRK.HasValue())
				{
					actualFix.TRK = trk;
				}
				actualFix.D = d;
				// GSP weights the two adjacent segments by their intervals. With dt = dt2 = 2, D =
				// 60 and the previous D = 40, it gives (60 + 40)/4 = 25 per second. Existing
				// values are kept.
				if (dt > 0 && dt2 > 0 && !actualFix.GSP.HasValue() && LFix.D.HasValue())
				{
					actualFix.GSP = (actualFix.D * dt / dt2 + LFix.D * dt2 / dt) / (dt + dt2);
				}
				// Fixes near a Bad fix, or with GSP above 150, inherit the previous fix's GSP.
				if (actualFix.Status.Contains(FixMode.Bad) || LFix.Status.Contains(FixMode.Bad) || nextFix.Status.Contains(FixMode.Bad) || actualFix.GSP > 150)
				{
					actualFix.GSP = LFix.GSP;
				}
				Fixes[i] = actualFix;
			}
		}

		/// <summary>
		/// Eliminates anomalies in a flight recording,
		/// sorts the figures by time and reads the
		/// extreme values
		/// </summary>
		public void Init()
		{
			// Normalises raw fixes before analysis. Times are shifted by TimeOffset into one day
			// and altitudes lowered by AltOffset, and analysis flags are cleared so a rerun starts
			// clean. Example: 3600 with offset 7200 and 86400 s per day gives (3600 - 7200 +
			// 86400) % 86400 = 82800.
			int i = 0;
			bool pastMidnight;
			double lon, lat;
			IFixCU fix;
			for (; i <= Fixes.Count - 1; i++)
			{
				fix = (IFixCU)Fixes[i];
				if (fix.UtcTime.HasValue())
				{
					fix.UtcTime = ((fix.UtcTime - TimeOffset) + Globals.SecsPerDay) % Globals.SecsPerDay;
				}
				if (fix.UtcTime.HasValue())
				{
					fix.Altitude -= AltOffset;
				}
				fix.Status &= ~FixMode.Extrapolated;
				fix.Status &= ~FixMode.Event;
				fix.Status &= ~FixMode.Declutter;
				fix.Status &= ~(FixMode.NoSoaring);
				fix.Status &= ~(FixMode.Bad);
				fix.Status &= ~(FixMode.Ok);
				fix.Status &= ~(FixMode.Side);
			}
			// Fills 0/0 positions with the last real position; leading 0/0 fixes keep 0/0 and are
			// removed by the next loop.
			lon = 0;
			lat = 0;
			i = 0;
			for (; i <= Fixes.Count - 1; i++)
			{
				fix = (IFixCU)Fixes[i];
				if ((fix.Longitude == 0) && (fix.Latitude == 0))
				{
					fix.Longitude = lon;
					fix.Latitude = lat;
				}
				else
				{
					lon = fix.Longitude;
					lat = fix.Latitude;
				}
			}
			// Drops fixes with out-of-day times or 0/0 positions. It adds a day to every fix after
			// a midnight crossing, detected when a fix in the last 15 minutes is followed by one
			// in the first 15. It also resolves non-increasing times by removing one of the pair;
			// i advances only when a fix is kept.
			i = 0;
			pastMidnight = false;
			while (i < Fixes.Count)
			{
				fix = (IFixCU)Fixes[i];
				if ((fix.UtcTime > Globals.SecsPerDay) || (fix.UtcTime < 0) || ((fix.Longitude == 0) && (fix.Latitude == 0)))
				{
					Fixes.RemoveAt(i);
				}
				else
				{
					if (i > 0)
					{
						IFixCU LFix = (IFixCU)Fixes[i - 1];
						if (!pastMidnight && (LFix.UtcTime > (Globals.SecsPerDay - (15 * 60))) && (fix.UtcTime < 15 * 60))
						{
							pastMidnight = true;
						}
						if (pastMidnight)
						{
							fix.UtcTime += Globals.SecsPerDay;
						}
						if (LFix.UtcTime >= fix.UtcTime)
						{
							if (LFix.Status.Contains(FixMode.Ok))
							{
								Fixes.RemoveAt(i);
							}
							else
							{
								Fixes.RemoveAt(i - 1);
								i--;
							}
						}
						else
						{
							i++;
						}
					}
					else
					{
						i++;
					}
				}
			}
			// Extremes start from a detached copy of the first fix so GetMin and GetMax do not
			// write into the list entry.
			MinFix = (IFixCU)NewFix(Fixes[0]);
			MaxFix = (IFixCU)NewFix(Fixes[0]);
			i = 0;
			for (; i <= Fixes.Count - 1; i++)
			{
				fix = (IFixCU)Fixes[i];
				// Index is rewritten to match list position after the removals; later code indexes
				// Fixes by it.
				if (fix.Index != i)
				{
					fix.Index = i;
				}
				Globals.GetMin(fix, MinFix);
				Globals.GetMax(fix, MaxFix);
			}
			// When every altitude is zero (min and max both 0), GA values are used as altitudes.
			if ((MinFix.Altitude == 0) && (MaxFix.Altitude == 0))
			{
				foreach (IFixCU fixk in Fixes)
				{
					fixk.Altitude = fixk.GA;
				}
			}
		}

		/// <summary>
		/// Reads the extreme values for the activities parameters.
		/// </summary>
		public void MinMax()
		{
			// Refreshes extremes and step sizes after the timezone shift, then widens each scale
			// to a minimum span so that no range collapses to zero.
			int i;
			double sum = 0;
			double sq_sum = 0, ar_sum = 0;
			double dif;
			DifFix = (IFixCU)NewFix();
			// If any fix is Bad, extremes are reseeded from the first Bad fix before accumulating.
			for (i = 0; i <= Fixes.Count - 1; i++)
			{
				if (((IFixExt)Fixes[i]).Status.Contains(FixMode.Bad))
				{
					MinFix = (IFixCU)NewFix(Fixes[i]);
					MaxFix = (IFixCU)NewFix(Fixes[i]);
					break;
				}
			}
			IFixCU fix = (IFixCU)Fixes[0];
			IFixCU LFix;
			IFixCU nextFix = (IFixCU)Fixes[0];
			for (i = 0; i < Fixes.Count - 1; i++)
			{
				LFix = fix;
				fix = nextFix;
				nextFix = (IFixCU)Fixes[i + 1];
				if (fix.VAR.HasValue())
				{
					sq_sum += fix.VAR * fix.VAR;
					sum += fix.VAR;
					ar_sum += Math.Abs(fix.VAR);
				}
				Globals.GetMin(fix, MinFix);
				Globals.GetMax(fix, MaxFix);
				dif = Math.Abs(fix.Altitude - LFix.Altitude);
				if (dif > DifFix.Altitude)
				{
					DifFix.Altitude = dif;
				}
				if (Math.Abs(fix.UtcTime - LFix.UtcTime) > DifFix.UtcTime)
				{
					DifFix.UtcTime = Math.Abs(fix.UtcTime - LFix.UtcTime);
				}
				if (fix.Status.Contains(FixMode.Bad))
				{
					dif = Math.Abs(fix.Latitude - LFix.Latitude);
					if (dif > DifFix.Latitude)
					{
						DifFix.Latitude = dif;
					}
					dif = Math.Abs(fix.Longitude - LFix.Longitude);
					if (dif > DifFix.Longitude)
					{
						DifFix.Longitude = dif;
					}
				}
			}
			MinFix.ENL = 0;
			if (MaxFix.ENL < 100)
			{
				MaxFix.ENL = 100;
			}
			MinFix.GSP = 0;
			if (MaxFix.GSP < 1)
			{
				MaxFix.GSP = 1;
			}
			MinFix.TAS = 0;
			if (MaxFix.TAS < 1)
			{
				MaxFix.TAS = 1;
			}
			MinFix.FXA = 0;
			if (MaxFix.FXA < 100)
			{
				MaxFix.FXA = 100;
			}
			if (MaxFix.Altitude < 100)
			{
				MaxFix.Altitude = 100;
			}
			if (MaxFix.GA < 100)
			{
				MaxFix.GA = 100;
			}
			// The VAR band is ±3 standard deviations. Example: mean 0.5 and mean square 1.25 give
			// variance 1, so ±3. A zero spread falls back to ±5, and NET shares the band.
			sum = sum / Fixes.Count;
			sq_sum = sq_sum / Fixes.Count;
			MaxFix.SoT = Globals.KphToMps(10);
			MinFix.VAR = -3 * Math.Sqrt(sq_sum - sum * sum);
			MaxFix.VAR = 3 * Math.Sqrt(sq_sum - sum * sum);
			if (MinFix.VAR == 0)
			{
				MinFix.VAR = -5;
			}
			if (MaxFix.VAR == 0)
			{
				MaxFix.VAR = 5;
			}
			MinFix.NET = MinFix.VAR;
			MaxFix.NET = MaxFix.VAR;
		}

		/// <summary>
		/// Netto works in indicated terms: VAR and TAS are converted to IAS, the polar value is
		/// added, and the result is converted back to true. GetNetto returns NODATA when either
		/// input lacks a value.
		/// </summary>
		public void Netto()
		{
			if (PolarItem != null)
			{
				foreach (IFixCU figure in Fixes)
				{
					figure.NET = Globals.IasToTas(GetNetto(Globals.TasToIas(figure.VAR, figure.Altitude), Globals.TasToIas(figure.TAS, figure.Altitude)), figure.Altitude);
				}
			}
		}

		private double GetNetto(double W, double TAS)
		{
			if (!W.HasValue() || !TAS.HasValue())
			{
				return Globals.NODATA;
			}
			return W + PolarItem.W(TAS);
		}

		/// <summary>
		/// Perform flight status analysis.
		/// </summary>
		public void Status()
		{
			// Labels each fix Circling (Left or Right) or Straight from a smoothed turn rate. This
			// is a weighted mean of dif/deltaTime with weight deltaTime/6. Example: rate 0, then
			// 0.2 rad over 2 s gives (0 + 0.1·2/6)/(2/6 + 1) = 0.025 rad/s.
			int si, ei, straightStart;
			double dif, straightDis = 0;
			double turnRate = 0, circlingStart = 0;
			FixMode laststatus = FixMode.None;
			FixMode mode;
			IFixCU nextFix = (IFixCU)Fixes[0];
			IFixCU LFix;
			straightStart = nextFix.UtcTime;
			circlingStart = nextFix.UtcTime;
			for (si = 0; si < Fixes.Count; si++)
			{
				LFix = nextFix;
				nextFix = (IFixCU)Fixes[si];
				double deltaTime = nextFix.UtcTime - LFix.UtcTime;
				if (deltaTime > 0)
				{
					dif = Globals.AngleDif(nextFix.TRK, LFix.TRK);
					turnRate = (turnRate + ((dif / deltaTime) * deltaTime / 6)) / (deltaTime / 6 + 1);
				}
				// Dense logging needs more than 6°/s, or more than 2°/s while already circling and
				// climbing. Sparse logging needs more than 3°/s, or speed under 80 km/h while
				// already circling and climbing.
				if (deltaTime < 10)
				{
					if (Math.Abs(turnRate) > Globals.DegreeToRadian(6) || (Math.Abs(turnRate) > Globals.DegreeToRadian(2) && LFix.Status.IsSupersetOf(FixMode.Circling) && nextFix.VAR > 0))
					{
						nextFix.Status |= FixMode.Circling;
						// A negative turn rate is taken as Right.
						if (turnRate < 0)
						{
							nextFix.Status |= FixMode.Right;
						}
						else
						{
							nextFix.Status |= FixMode.Left;
						}
					}
					else
					{
						nextFix.Status |= FixMode.Straight;
					}
				}
				else
				{
					if ((Math.Abs(turnRate) > Globals.DegreeToRadian(3)) || (nextFix.GSP < Globals.KphToMps(80) && LFix.Status.IsSupersetOf(FixMode.Circling) && nextFix.VAR > 0))
					{
						nextFix.Status |= FixMode.Circling;
						// Coming out of straight flight, direction comes from the turn sign; an
						// ongoing circle inherits the previous fix's direction.
						if (LFix.Status.IsSupersetOf(FixMode.Straight))
						{
							if (turnRate < 0)
							{
								nextFix.Status |= FixMode.Right;
							}
							else
							{
								nextFix.Status |= FixMode.Left;
							}
						}
						else
						{
							if (LFix.Status.IsSupersetOf(FixMode.Right))
							{
								nextFix.Status |= FixMode.Right;
							}
							else
							{
								nextFix.Status |= FixMode.Left;
							}
						}
					}
					else
					{
						nextFix.Status |= FixMode.Straight;
					}
				}
				// On a mode change, a straight stretch whose summed D is under StatMinDist is
				// rewritten back to straightStart using the flag difference between the old and
				// new mode.
				if (!nextFix.Status.IsSupersetOf(laststatus))
				{
					mode = nextFix.Status & (FixMode.Circling | FixMode.Straight | FixMode.Left | FixMode.Right);
					if (laststatus.Contains(FixMode.Straight) && straightDis < StatMinDist)
					{
						ei = si - 1;
						for (; (Fixes[ei].UtcTime >= straightStart) && (ei > 0); ei--)
						{
							((IFixExt)Fixes[ei]).Status -= laststatus - mode;
						}
					}
					else
					{
						straightDis = 0;
						straightStart = nextFix.UtcTime;
					}
					laststatus = mode & (FixMode.Circling | FixMode.Straight);
				}
				else
				{
					// Distance accumulates only while the mode is unchanged.
					straightDis += nextFix.D;
				}
			}
			laststatus = FixMode.None;
			// Second pass with the same scheme, rewriting circling stretches shorter than
			// StatMinCirc seconds.
			for (si = 0; si < Fixes.Count; si++)
			{
				nextFix = (IFixCU)Fixes[si];
				if (!nextFix.Status.IsSupersetOf(laststatus))
				{
					mode = nextFix.Status & (FixMode.Circling | FixMode.Straight | FixMode.Left | FixMode.Right);
					if (laststatus.Contains(FixMode.Circling) && Math.Abs(nextFix.UtcTime - circlingStart) < StatMinCirc)
					{
						ei = si - 1;
						for (; (Fixes[ei].UtcTime >= circlingStart) && (ei > 0); ei--)
						{
							((IFixExt)Fixes[ei]).Status -= (laststatus - mode);
						}
					}
					else
					{
						circlingStart = nextFix.UtcTime;
					}
					laststatus = mode & (FixMode.Circling | FixMode.Straight);
				}
			}

		}

		/// <summary>
		/// Derives takeoff and landing. AvgGsp is the time-weighted GSP over straight, non-Bad
		/// fixes, or 30 when there are none, and a segment opens above 30% of it or when |VAR|
		/// exceeds 1. The segment closes when 60 s-smoothed GSP is under 0.5 with little vertical
		/// movement below 2000, or at the last fix. It is marked Flying and kept when it lasts
		/// longer, or has more than five times the fixes.
		/// </summary>
		public void TkfLnd()
		{
			int c, ctim, j;
			double gspAvg;
			double minGsp;
			IFixCU fix;
			IFixCU startFix = (IFixCU)NewFix();
			Takeoff = (IFixCU)NewFix(Fixes[0]);
			Landing = (IFixCU)NewFix(Fixes[0]);
			AvgGsp = 0;
			ctim = 0;
			j = 1;
			for (; j < Fixes.Count; j++)
			{
				fix = (IFixCU)Fixes[j];
				if (fix.GSP.HasValue() && fix.Status.Contains(FixMode.Straight) && !fix.Status.Contains(FixMode.Bad))
				{
					c = Math.Abs(fix.UtcTime - Fixes[j - 1].UtcTime);
					AvgGsp += fix.GSP * c;
					ctim += c;
				}
			}
			if (ctim > 0)
			{
				AvgGsp /= ctim;
			}
			else
			{
				AvgGsp = 30;
			}
			gspAvg = 0;
			minGsp = 0.3 * AvgGsp;
			// UtcTime -1 on startFix means no segment is open.
			startFix.UtcTime = -1;
			j = 0;
			for (; j < Fixes.Count; j++)
			{
				fix = (IFixCU)Fixes[j];
				if (fix.GSP.HasValue())
				{
					if (gspAvg > 0 && j > 0)
					{
						gspAvg = (fix.GSP * (fix.UtcTime - Fixes[j - 1].UtcTime) + 60 * gspAvg) / (fix.UtcTime - Fixes[j - 1].UtcTime + 60);

					}
					else
					{
						gspAvg = fix.GSP;
					}
				}
				if (fix.GSP > minGsp || (Math.Abs(fix.VAR) > 1 && fix.VAR.HasValue()))
				{
					if (startFix.UtcTime < 0)
					{
						startFix = fix;
						if (fix.Index > 0)
						{
							startFix = (IFixCU)Fixes[fix.Index - 1];
						}
						continue;
					}
				}
				if ((gspAvg < 0.5 && (Math.Abs(fix.VAR) < 0.3) && (fix.Altitude < 2000)) || j == Fixes.Count - 1)
				{
					if (startFix.UtcTime > 0)
					{
						// Moves the landing back over trailing fixes slower than minGsp.
						while ((fix.Index > startFix.Index) && (fix.GSP < minGsp))
						{
							fix = (IFixCU)Fixes[fix.Index - 1];
						}
						SetStatus(startFix.Index, fix.Index, FixMode.Flying);
						if (Globals.TimeDif(Takeoff.UtcTime, Landing.UtcTime) < Globals.TimeDif(startFix.UtcTime, fix.UtcTime) || (Landing.Index - Takeoff.Index) * 5 < (fix.Index - startFix.Index))
						{
							Takeoff = startFix;
							Landing = fix;
							// startFix now also refers to the fix held as Takeoff, so it is
							// replaced by a copy before setting -1, leaving Takeoff's time intact.
							startFix = (IFixCU)NewFix(startFix);
							startFix.UtcTime = -1;
						}
						else
						{
							startFix = (IFixCU)NewFix(startFix);
							startFix.UtcTime = -1;
						}
					}
				}
			}
			// Detached copies, so the altitude averaging below does not alter the list entries.
			Takeoff = (IFixCU)NewFix(Takeoff);
			Landing = (IFixCU)NewFix(Landing);
			c = 1;
			j = Takeoff.Index - 1;
			// Takeoff altitude averages it with the preceding non-Flying fixes, stopping at a zero
			// altitude; landing uses the following non-Flying fixes.
			for (; (j >= 0) && (!((IFixExt)Fixes[j]).Status.Contains(FixMode.Flying)) && (Fixes[j].Altitude != 0); j--)
			{
				Takeoff.Altitude += Fixes[j].Altitude;
				c++;
			}
			Takeoff.Altitude /= c;
			c = 1;
			j = Landing.Index + 1;
			for (; (j < Fixes.Count) && (!((IFixExt)Fixes[j]).Status.Contains(FixMode.Flying)); j++)
			{
				Landing.Altitude += Fixes[j].Altitude;
				c++;
			}
			Landing.Altitude /= c;
			c = -1;
			// The launch phase runs from takeoff to the highest straight fix reached before
			// release. Release is a circle more than 30 s after takeoff, or sink below -0.9, while
			// more than 20 above takeoff altitude. Everything before that fix gets NoSoaring.
			if (!BeginEqualTakeOff)
			{
				double altLimit = Takeoff.Altitude + 20;
				int timeLimit = Takeoff.UtcTime + 30;
				c = Takeoff.Index;
				j = Takeoff.Index + 1;
				for (; j < Fixes.Count; j++)
				{
					fix = (IFixCU)Fixes[j];
					if (fix.Status.Contains(FixMode.Straight) && fix.Altitude > Fixes[c].Altitude)
					{
						c = j;
					}
					if (((fix.Status.Contains(FixMode.Circling) && fix.UtcTime > timeLimit) || (fix.VAR < -0.9)) && fix.Altitude > altLimit)
					{
						break;
					}
				}
			}
			SetStatus(Takeoff.Index, c - 1, FixMode.NoSoaring);
		}

		/// <summary>
		/// Vertical speed per fix weights the two adjacent altitude changes by interval and adds
		/// the change in energy height v²/(2·9.81). Example: TAS going from 30 to 32 adds (1024 -
		/// 900)/19.62 ≈ 6.3. Fixes with a zero interval or a zero altitude in the triple are
		/// skipped, and existing VAR is kept.
		/// </summary>
		public void Vario()
		{
			int i;
			double ele, deltaTime, nextDeltaTime, lastEnergyHeight, nextEnergyHeight, varSqSum, varSum, varAbsSum;
			IFixCU fix = (IFixCU)Fixes[0];
			IFixCU nextFix = fix;
			VarioAverage = 0;
			VarioAbsolute = 0;
			VarioSq2 = 0;
			varSqSum = 0;
			varSum = 0;
			varAbsSum = 0;
			nextEnergyHeight = 0;
			lastEnergyHeight = 0;
			for (i = 0; i < Fixes.Count - 1; i++)
			{
				IFixCU LFix = fix;
				fix = nextFix;
				if (i < Fixes.Count)
				{
					nextFix = (IFixCU)Fixes[i + 1];
				}
				deltaTime = fix.UtcTime - LFix.UtcTime;
				nextDeltaTime = nextFix.UtcTime - fix.UtcTime;
				if (deltaTime > 0 && nextDeltaTime > 0 && fix.Altitude != 0 && LFix.Altitude != 0 && nextFix.Altitude != 0)
				{
					nextEnergyHeight = 0;
					lastEnergyHeight = 0;
					if (fix.TAS.HasValue())
					{
						ele = (fix.TAS * fix.TAS);
						if (nextFix.TAS.HasValue())
						{
							nextEnergyHeight = ((nextFix.TAS * nextFix.TAS) - ele) / 19.62;
						}
						if (LFix.TAS.HasValue())
						{
							lastEnergyHeight = (ele - (LFix.TAS * LFix.TAS)) / 19.62;
						}
					}
					ele = ((deltaTime / nextDeltaTime) * (nextFix.Altitude - fix.Altitude + nextEnergyHeight) + ((nextDeltaTime / deltaTime) * (fix.Altitude - LFix.Altitude + lastEnergyHeight))) / (deltaTime + nextDeltaTime);
					VarioAverage += ele;
					VarioAbsolute += Math.Abs(ele);
					VarioSq2 += ele * ele;
					if (!fix.VAR.HasValue())
					{
						fix.VAR = ele;
					}
					if (fix.VAR.HasValue())
					{
						varSqSum += fix.VAR * fix.VAR;
						varSum += fix.VAR;
						varAbsSum += Math.Abs(fix.VAR);
					}
				}
			}
			VarioAverage /= Fixes.Count;
			VarioAbsolute /= Fixes.Count;
			VarioSq2 /= Fixes.Count;
			varAbsSum /= Fixes.Count;
			// Rescales recorded VAR by the power of ten nearest the ratio of computed to recorded
			// mean magnitude. Example: 1.2 against 118 gives log10 ≈ -1.99, rounded to -2, so each
			// VAR is multiplied by 0.01.
			if (varAbsSum > 0 && VarioAbsolute > 0)
			{
				varAbsSum = Math.Pow(10, Math.Round(Math.Log10(VarioAbsolute / varAbsSum)));
				if (varAbsSum != 1)
				{
					foreach (IFixCU fix2 in Fixes)
					{
						fix2.VAR *= varAbsSum;
					}
				}
			}
		}

		/// <summary>
		/// Needs WindContainerRef set. Missing wind is looked up per fix, and the Wind flag marks
		/// fixes where the value changed. Wind is then smoothed with a 30 s weight and added to the
		/// ground vector to give the air vector. That yields TAS and heading unless recorded.
		/// Example: smoothed 5, new 8, 10 s gives (150 + 80)/40 = 5.75.
		/// </summary>
		public void Wind()
		{
			MinMax();
			WindContainerRef.Calculate(this);
			double airX, airY, windX = Globals.NODATA, windY = Globals.NODATA, lastWindX = Globals.NODATA, lastWindY = Globals.NODATA;
			double deltaTime;
			IWind wind;
			var windList = WindContainerRef.MakeWindList(MinFix, MaxFix, UtcDate);
			foreach (IFixCU fix in Fixes)
			{
				deltaTime = 0;
				if (fix.Index > 0)
				{
					deltaTime = fix.UtcTime - Fixes[fix.Index - 1].UtcTime;
				}
				if (!fix.WX.HasValue() || !fix.WY.HasValue())
				{
					wind = WindContainerRef.GetWindAt(fix.Longitude, fix.Latitude, (int)Math.Round(fix.Altitude), UtcDate.AddSeconds(fix.UtcTime), windList);
					fix.WX = Globals.NODATA;
					fix.WY = Globals.NODATA;
					if (wind != null)
					{
						fix.WX = wind.wx;
						fix.WY = wind.wy;
					}
				}

				if ((fix.WX != lastWindX || fix.WY != lastWindY) && fix.WX.HasValue() && fix.WY.HasValue())
				{
					fix.Status |= FixMode.Wind;
					lastWindX = fix.WX;
					lastWindY = fix.WY;
				}
				else
				{
					fix.Status &= ~FixMode.Wind;
				}
				if (fix.WX.HasValue() && fix.WY.HasValue())
				{
					if (!windX.HasValue() || !windY.HasValue())
					{
						windX = fix.WX;
						windY = fix.WY;
					}
					windX = ((30 * (windX)) + deltaTime * fix.WX) / (30 + deltaTime);
					windY = ((30 * (windY)) + deltaTime * fix.WY) / (30 + deltaTime);
				}
				fix.WX = windX;
				fix.WY = windY;
				if (fix.WX.HasValue() && fix.WY.HasValue() && fix.GSP.HasValue() && fix.TRK.HasValue())
				{
					airX = fix.GSP * Math.Sin(fix.TRK) + fix.WX;
					airY = fix.GSP * Math.Cos(fix.TRK) + fix.WY;
					if (!Parameters.Contains(FixData.TAS))
					{
						fix.TAS = Math.Sqrt(airX * airX + airY * airY);
					}
					if (!Parameters.Contains(FixData.HDM) || !Parameters.Contains(FixData.HDT))
					{
						fix.HDG = Globals.RadianToDegree(Math.Atan2(airX, airY));
					}
				}
			}
			windList.Clear();
		}

		/// <summary>
		/// Same reference choice and offset logic as Offset, but with the mode passed in. It then
		/// adds TimeOffset and AltOffset to takeoff, landing and every fix, and records them as the
		/// Old values used by CorrectAltitude.
		/// </summary>
		public void CalculateAltitudeOffset(AutoAlt FlightAutoAlt)
		{
			IFixCU fix;

			if (Takeoff.Altitude - Landing.Altitude > 100)
			{
				fix = Landing;
			}
			else
			{
				fix = Takeoff;
			}

			QnhOffset = 0;
			double myAlt = 0;
			if (myAlt.HasValue())
			{
				QnhOffset = myAlt - fix.Altitude;
			}

			if (AptElevation.HasValue())
			{
				QnhOffset = AptElevation - fix.Altitude;
			}

			switch (FlightAutoAlt)
			{
				case AutoAlt.Qnh:
					AltOffset = QnhOffset;
					break;
				case AutoAlt.Qfe:
					AltOffset = -fix.Altitude;
					break;
			}

			if (AptElevation.HasValue())
			{
				CorrectAltitude(AptPressure, AptElevation);
			}
			else
			{
				CorrectAltitude(AptPressure, myAlt);
			}

			AptPressure = -1;

			Takeoff.UtcTime += TimeOffset;
			Takeoff.Altitude += AltOffset;
			Landing.UtcTime += TimeOffset;
			Landing.Altitude += AltOffset;
			foreach (IFixCU fix3 in Fixes)
			{
				fix3.UtcTime += TimeOffset;
				fix3.Altitude += AltOffset;
			}
			OldTimeOffset = TimeOffset;
			OldAltOffset = AltOffset;
		}

		/// <summary>
		/// Shifts all altitudes so that takeoff, without OldAltOffset, matches the pressure
		/// altitude of elev corrected by Qnh's deviation from standard. The shift is subtracted
		/// from AltOffset and QnhOffset so both stay consistent with the moved altitudes.
		/// </summary>
		public void CorrectAltitude(double Qnh, double elev)
		{
			AptPressure = Qnh;
			AptElevation = elev;
			double deltaElevation = Globals.PressureToAlt(Globals.AltToPressure(elev) + Qnh - Globals.QNH_STANDARD) - (Takeoff.Altitude - OldAltOffset);
			Takeoff.Altitude += deltaElevation;
			Landing.Altitude += deltaElevation;
			foreach (IFixCU fix in Fixes)
			{
				fix.Altitude += deltaElevation;
			}
			AltOffset -= deltaElevation;
			QnhOffset -= deltaElevation;
		}

		/// <summary>
		/// Calculates the maximum altitude gain within
		/// the soaring period of the activity.
		/// </summary>
		private double CalcMaxAltGain()
		{
			// Searches every earlier/later pair inside the soaring window for the largest rise,
			// storing its indices; the result is cached until the window changes. The end index
			// itself is excluded.
			int i1, i2;
			if (AltGainBegin != SoaringBegin || AltGainEnd != SoaringEnd)
			{
				AltGainBegin = SoaringBegin;
				AltGainEnd = SoaringEnd;
				MaxAltGain = -99999;
				for (i1 = AltGainBegin; i1 < AltGainEnd; i1++)
				{
					for (i2 = i1; i2 < AltGainEnd; i2++)
					{
						double dH;
						IFixCU fix;
						fix = (IFixCU)Fixes[i2];
						dH = fix.Altitude - Fixes[i1].Altitude;
						if (dH > MaxAltGain)
						{
							AltGainSi = i1;
							AltGainEi = i2;
							MaxAltGain = dH;
						}
					}
				}
			}
			return MaxAltGain;
		}

		/// <summary>
		/// Returns the index of the fix nearest in time among those carrying all Status flags (any
		/// fix for None); earlier fixes win ties, and -1 means no match.
		/// </summary>
		public int FindNearestTime(int Time, FixMode Status)
		{
			int minDif = int.MaxValue, dif;
			int retindex = -1;
			foreach (IFixCU fix in Fixes)
			{
				if (Status.Equals(FixMode.None) || fix.Status.IsSupersetOf(Status))
				{
					dif = Math.Abs(Time - fix.UtcTime);
					if (dif < minDif)
					{
						retindex = fix.Index;
						minDif = dif;
					}
				}
			}
			return retindex;
		}

		/// <summary>
		/// Sunset uses the landing position and sunrise the takeoff position, both shifted by
		/// TimeOffset.
		/// </summary>
		public void Sun()
		{
			Sunset = Globals.Sunset(Landing.Latitude, Landing.Longitude, this.UtcDate) + TimeOffset;
			Sunrise = Globals.Sunrise(Takeoff.Latitude, Takeoff.Longitude, this.UtcDate) + TimeOffset;
		}

	}
}
