/*
 * Shared static helpers for navigation work: conversion factors and unit marker strings, distance
 * and course between two points on a WGS84 ellipsoid or on a sphere, and the reverse step of
 * projecting a point from a start, a distance and a course. It also parses unit-suffixed text into
 * SI values and coordinate text into radians, formats coordinates and times back to fixed-width
 * text, scores how alike two strings are, and does small integer geometry, file-extension checks
 * and binary map-header reading. The static field DisForm chooses the formula used by DisCrs and
 * DcLaLo, and QDis reads the cosines that QDisInit must store first. All text parsing ends in
 * StrToInt or StrToDouble, which use the invariant culture and report failure by setting a ref
 * bErr flag instead of throwing. The *Def wrappers replace a failed parse with a caller default.
 * Angles are in radians except where degree text is parsed or written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;

namespace SeeYouStructure
{
	/// <summary>
	/// This class is the scene of lot of public static constants and little methods
	/// </summary>
	public static class Globals
	{
		/// <summary>
		/// Missing-value marker. LonToIgcStr, LatToIgcStr and EToStr write it, and IgcStrToLon and
		/// IgcStrToLat return NODATA for text that starts with it.
		/// </summary>
		const string NA = "---";

		/// <summary>
		/// Unit marker strings. StrToDist, StrToSpeed, StrToLoad, StrToPressure, StrToWeight and
		/// StrToTemp look for these before any plain-letter suffix, so a marker found anywhere in
		/// the text wins over letters such as "KM".
		/// </summary>
		public const string UNIT_KM = "\u00E2\u0098\u008E";
		public const string UNIT_NM = "\u00E2\u0098\u008F";
		public const string UNIT_MI = "\u00E2\u0098\u0090";
		public const string UNIT_M = "\u00E2\u0098\u0093";
		public const string UNIT_FT = "\u00E2\u0098\u0094";
		public const string UNIT_M2 = "\u00E2\u0098\u009D";
		public const string UNIT_FT2 = "\u00E2\u0098\u009E";
		public const string UNIT_MS = "\u00E2\u0098\u0092";
		public const string UNIT_KMH = "\u00E2\u0098\u008D";
		public const string UNIT_KTS = "\u00E2\u0098\u0091";
		public const string UNIT_FPM = "\u00E2\u0098\u0095";
		public const string UNIT_MPH = "\u00E2\u0098\u009C";
		public const string UNIT_KG = "\u00E2\u0098\u0096";
		public const string UNIT_LBS = "\u00E2\u0098\u0097";
		public const string UNIT_KGM2 = "\u00E2\u0098\u0098";
		public const string UNIT_LBFT2 = "\u00E2\u0098\u0099";
		public const string UNIT_CEL = "\u00E2\u0098\u009A";
		public const string UNIT_FAR = "\u00E2\u0098\u009B";
		public const string UNIT_MBAR = "\u00E2\u0098\u009F";
		public const string UNIT_MMHG = "\u00E2\u0098\u00A0";
		public const string UNIT_INHG = "\u00E2\u0098\u00A1";
		public const string UNIT_HPA = "\u00E2\u0098\u00A2";
		public const string UNIT_DEG = "\u00C2\u00B0";
		public const string UNIT_DEGT = "\u00E2\u0098\u00A3";
		public const string UNIT_DEGM = "\u00E2\u0098\u00A4";


		/// <summary>
		/// LATRADM turns a central angle in radians into metres in DisCrsSph, DisOnlySph and the
		/// spherical branch of DcLaLo. LATDEGM equals LATRADM × π/180 to whole metres, and M2LATRAD
		/// is the reciprocal of LATRAD2M.
		/// </summary>
		public const double LATRADM = 6370775.019839137;
		public const int LATDEGM = 111191;
		/// <summary>
		/// Multiply by RAD2DEG to go from radians to degrees, and by DEG2RAD to go back.
		/// </summary>
		public const double RAD2DEG = 360.0 / (2.0 * Math.PI);
		public const double DEG2RAD = (2.0 * Math.PI) / 360.0;
		public const double LATRAD2M = 6370775.019839136;
		public const double M2LATRAD = 1.5696677356929333E-07;
		public const double POLMER = 6370767.0;

		/// <summary>
		/// Length factors named SOURCE2TARGET. The M2* values are the reciprocals of the matching
		/// *2M values, for example M2FT × FT2M ≈ 1.
		/// </summary>
		public const double MM2M = 0.001;
		public const double CM2M = 0.01;
		public const double INCH2M = 0.0254;
		public const double FT2M = 0.3048;
		public const double KM2M = 1000.0;
		public const double MI2M = 1609.343;
		public const double NM2M = 1852.0;
		public const double M2KM = 0.001;
		public const double M2NM = 0.0005399568;
		public const double M2MI = 0.0006213712;
		public const double M2FT = 3.2808399;

		/// <summary>
		/// Speed factors into metres per second. KPH2MS is 1/3.6, the reciprocal of MS2KPH.
		/// </summary>
		public const double KPH2MS = 0.2777777777;
		public const double KTS2MS = 0.5147724242;
		public const double KTS2KMH = 1.853181;
		public const double KMH2KTS = 0.5396127;
		public const double KMH2MPH = 0.6213712;
		public const double MPH2MS = 0.4470397222;
		public const double FPM2MS = 0.0050799999;

		public const double MS2KPH = 3.6;
		public const double MS2KTS = 1.942606;
		public const double MS2MPH = 2.236937682;
		public const double MS2FPM = 196.85039757579523;
		/// <summary>
		/// MsToPolar multiplies by MS2PLR. PLR2MS is its reciprocal (0.036 × 27.78 ≈ 1).
		/// </summary>
		public const double MS2PLR = 0.036;

		public const double PLR2MS = 27.77777777;

		/// <summary>
		/// Pressure factors into and out of pascals. M2PA and PA2M are reciprocals (11.7647 × 0.085
		/// ≈ 1).
		/// </summary>
		public const double M2PA = 11.76470588;
		public const double MBAR2PA = 100.0;
		public const double HPA2PA = 100.0;
		public const double MMHG2PA = 133.32239;
		public const double INHG2PA = 3386.38866666;

		public const double PA2M = 0.085;
		public const double PA2MBAR = 0.01;
		public const double PA2HPA = 0.01;
		public const double PA2MMHG = 0.0075006156;
		public const double PA2INHG = 0.0002952998;

		/// <summary>
		/// Area-load factors between pounds per square foot and kilograms per square metre.
		/// StrToLoad uses LBPFT22KGPM2.
		/// </summary>
		public const double LBPFT22KGPM2 = 4.8824276;
		public const double KGPM22LBPFT2 = 0.20481614514;

		public const double KG2LBS = 2.20462262;
		public const double LBS2KG = 0.45359237;

		/// <summary>
		/// Day, second and millisecond factors. SEC2DAY is 1/86400 and MSEC2DAY is 1/86400000.
		/// </summary>
		public const int DAY2SEC = 86400;
		public const int DAY2MSEC = 86400000;
		public const double SEC2DAY = 1.1574074074074073E-05;
		public const double MSEC2DAY = 1.1574074074074074E-08;

		/// <summary>
		/// QDisInit stores these values and QDis reads them. They start as NODATA, not as a cosine,
		/// so QDisInit has to run before the first QDis call.
		/// </summary>
		private static double cos2lat = Globals.NODATA;
		private static double coslat = Globals.NODATA;

		/// <summary>
		/// Same value as DAY2SEC. TimeDif uses it as the wrap-around length.
		/// </summary>
		public const int SecsPerDay = 86400;
		public const int MSecsPerDay = 86400000; //24 * 60 * 60 * 1000;

		/// <summary>
		/// QNH_STANDARD is in hectopascals and is the pressure that AltToPressure returns at zero
		/// altitude. P_STD is the same pressure in pascals.
		/// </summary>
		public const int P_STD = 101325;
		public const double GRAVITY = 9.81;
		public const double QNH_STANDARD = 1013.25;

		public const int ROUTEGRIDAUTODIS = 10;
		public const int ROUTEGRIDAUTODEG = 11;

		public const int crWptCross = 100;
		public const int crLegCross = 101;
		public const int crInsCross = 102;
		public const int crDelCross = 103;
		public const int crArrowT = 104;
		public const int crArrowB = 105;
		public const int crArrowL = 106;
		public const int crArrowR = 107;
		public const int crArrowTL = 108;
		public const int crArrowTR = 109;
		public const int crArrowBL = 110;
		public const int crArrowBR = 111;
		public const int crZoomUp = 112;
		public const int crZoomDown = 113;
		public const int crHand = 114;

		public const double WIND_DIS_FAC = 0.0;
		public const double WIND_ALT_FAC = 5.0;
		public const double MAX_ALLOWED_WIND_DIST = 7200.0;

		/// <summary>
		/// WGS84_A (semi-major axis in metres) and WGS84_F (flattening) feed the Ellipsoid branches
		/// of DisCrs and DcLaLo. EPS is both their convergence tolerance and the tolerance for
		/// treating positions as the same.
		/// </summary>
		public const double WGS84_A = 6.378137E+06;
		public const double WGS84_F = 0.0033528106647474805;
		public const double EPS = 5E-11;

		/// <summary>
		/// Sentinel for "no value". Parsers return it when no other default is given, and
		/// formatters and lookups compare against it.
		/// </summary>
		public const int NODATA = -16384;

		/// <summary>
		/// Display texts. The %d and %s placeholders are printf-style, so string.Format will not
		/// fill them.
		/// </summary>
		public const string STaskAST = "Racing task";
		public const string STaskAA = "Assigned Areas task";
		public const string STaskTDT = "Pilot selected task";
		public const string SDistance = "Distance";
		public const string SDuration = "Duration";
		public const string SSpeed = "Speed";
		public const string STriangleSpeed = "Speed over triangle";
		public const string SStartOnLeg = "Start on leg";

		public const string SPolygonMore = "Polygon with %d points";
		public const string SAATWithAreas = "Assigned area task with %d areas";
		public const string STaskTime = "Task time";
		public const string STaskType = "Type";

		public const string SeeYouExtension = "LCU::";


		public const string SDrawingVectorMaps = "Drawing vector maps ...";
		public const string SDrawingRasterMaps = "Drawing raster maps ...";
		public const string SDrawingRoutes = "Drawing route ...";
		public const string STaskDistance = "Task distance";
		public const string SCalculating = "Calculating ...";
		public const string SCalculatingTask = "Calculating Task ...";
		public const string SCalculatingFlight = "Calculating: %s ...";
		public const string SCheckingIntegrity = "Checking integrity ...";
		public const string SUploadCompleted = "Upload completed.";

		public const string SLonOutOfRange = "Longitude value out of range.";
		public const string SLatOutOfRange = "Latitude value out of range.";

		public const string SPointsBefore = "Mandatory points at the beginning:";
		public const string SPointsAfter = "Mandatory points at the end:";
		public const string SPointsRandom = "Random points (Maximum: %d):";
		public const string SXCSpeed = "XC   public const string Speed";
		public const string SOutLanding = "Outlanding";
		public const string SPhotoLanding = "Photo Landing";

		public const string SDontShowMsgText = "Don't show this message again";
		public const string SAllTpOk = "All reached turn points rounded ok.";
		public const string SPointsNotRoundedOk = "Points %s not rounded ok.";
		public const string STaskCompleted = "Task completed.";
		public const string SNotFinished = "Task not finished.";
		public const string SNoTaskSpecified = "No task specified";
		public const string SNoValidStart = "No valid start found";
		public const string SOutOfMemory = "Computer is running out of memory.";
		public const string SRellocatingNotWorking = "Rellocating is not working.";
		public const string SIndexOutOfRange = "Index is out of range.";
		public const string SFlightFileIsEmpty = "File %s contains no flight data.";
		public const string SFlightLoading = "Loading: %s ...";
		public const string SFlightFileNotRecognized = "File %s is not a valid flight file.";

		public const string SNoSelection = "No selection defined";
		/// <summary>
		/// Selects the Ellipsoid or Spheroid branch in DisCrs and DcLaLo. For any other value
		/// neither branch runs: DisCrs returns true with zero distance and heading, and DcLaLo
		/// returns the start point.
		/// </summary>
		public static DistanceFormula DisForm;

		/// <summary>
		/// Stores the cosine of the mean latitude (radians) of the two points, and its square, for
		/// QDis. Example: la1 = la2 = 0.8 gives coslat ≈ 0.697 and cos2lat ≈ 0.486.
		/// </summary>
		public static void QDisInit(double la1, double la2)
		{
			coslat = Math.Cos((la1 + la2) / 2.0);
			cos2lat = coslat * coslat;
		}

		/// <summary>
		/// Quick distance calculation (valid at small distances for changing latitudes)
		/// </summary>
		/// <param name="la1">latitude 1</param>
		/// <param name="lo1">longitude 1</param>
		/// <param name="la2">latitude 2</param>
		/// <param name="lo2">longitude 2</param>
		public static double QDis(double la1, double lo1, double la2, double lo2)
		{
			// The result is a central angle in radians, not metres. Near the stored latitude it
			// uses the flat approximation sqrt(dLat² + dLon²·cos²lat). Example: dLat = 0.001, dLon
			// = 0.002 and cos2lat = 0.5 give 0.00173.
			double dista;
			double daLat = la2 - la1;
			double daLon = lo2 - lo1;

			dista = Math.Sqrt((daLat * daLat) + (daLon * daLon) * Globals.cos2lat);

			// Above this threshold the flat estimate is replaced by the spherical law of cosines
			// written with colatitudes, which does not depend on QDisInit.
			if (dista > 0.007848338678464666)
			{
				double colatb = (Math.PI / 2.0) - la2;
				double colata = (Math.PI / 2.0) - la1;

				dista = Math.Acos((Math.Cos(colatb) * Math.Cos(colata)) + (Math.Sin(colatb) * Math.Sin(colata) * Math.Cos(daLon)));
			}
			return dista;

		}

		/// <summary>
		/// Calculates distance and heading/course
		/// </summary>
		/// <param name="dis">[m] Returns the calculated distance</param>
		/// <param name="hdg">[rad] Returns the calculated heading</param>
		/// <param name="la1">[rad] Start position latitude</param>
		/// <param name="lo1">[rad] Start position longitude</param>
		/// <param name="la2">[rad] End position latitude</param>
		/// <param name="lo2">[rad] End position longitude</param>
		/// <returns>True if successful, false if positions are the same</returns>
		public static bool DisCrs(ref double dis, ref double hdg, double la1, double lo1, double la2, double lo2)
		{

			// Outputs are zeroed first, so each early "false" return leaves distance and heading
			// at 0.
			bool result = true;
			dis = 0.0;
			hdg = 0.0;

			switch (Globals.DisForm)
			{
				case DistanceFormula.Ellipsoid:
					double a = Globals.WGS84_A;
					double f = Globals.WGS84_F;

					int i = 1;

					double r, tanU1, tanU2, sinU1, cosU1, cosU2;
					double cosU1cosU2, cosU1sinU2, sinU1sinU2;
					double L, sinL, cosL;
					double X, Y;
					double sinX, cosX, sigma;
					double sinY, cosY;
					double cosZ, cos2Z;
					double C, oldL;
					double azimut, dist;

					// Points on the equator exactly π apart in longitude: la1 is shifted by 1e-5
					// rad so the iteration has a direction. A distance is still computed, but the
					// method returns false.
					if ((la1 + la2 == 0.0) && (Math.Abs(lo1 - lo2) == Math.PI))
					{
						la1 = la1 + 0.00001;
						result = false;
					}

					// Same point, or same latitude with longitudes a full 2π apart: returns false
					// with zero outputs.
					if ((la1 == la2) && ((lo1 == lo2) || (Math.Abs(Math.Abs(lo1 - lo2) - 2.0 * Math.PI) < Globals.EPS)))
						return false;

					// Reduced latitudes come from tanU = (1 − f)·tan(lat). Their cosine and sine
					// are built from the tangent, and the cross products are precomputed for the
					// loop.
					r = 1.0 - f;
					tanU1 = r * Math.Tan(la1);
					tanU2 = r * Math.Tan(la2);

					cosU1 = 1.0 / Math.Sqrt(1.0 + tanU1 * tanU1);
					sinU1 = cosU1 * tanU1;
					cosU2 = 1.0 / Math.Sqrt(1.0 + tanU2 * tanU2);

					cosU1cosU2 = cosU1 * cosU2;
					cosU1sinU2 = cosU1cosU2 * tanU2;
					sinU1sinU2 = cosU1sinU2 * tanU1;

					L = lo2 - lo1;

					// Iterates the longitude difference on the auxiliary sphere until it changes
					// by less than EPS. i starts at 1 and is incremented first, so the loop makes
					// at most 100 passes.
					do
					{
						i++;
						sinL = Math.Sin(L);
						cosL = Math.Cos(L);

						X = cosU2 * sinL;
						Y = cosU1sinU2 - sinU1 * cosU2 * cosL;
						sinX = Math.Sqrt(X * X + Y * Y);

						cosX = cosU1cosU2 * cosL + sinU1sinU2;

						sigma = Math.Atan2(sinX, cosX);

						// sinY is the sine of the geodesic's azimuth at the equator. cosY holds
						// its squared cosine (1 − sin²).
						sinY = cosU1cosU2 * sinL / sinX;
						cosY = 1.0 - sinY * sinY;

						// cosZ starts as 2·sinU1·sinU2 and becomes cosX − that/cosY. When cosY is
						// 0 (a geodesic along the equator) the division is skipped.
						cosZ = sinU1sinU2 + sinU1sinU2;
						if (cosY > 0.0)
							cosZ = cosX - cosZ / cosY;

						cos2Z = cosZ * cosZ * 2.0 - 1.0;

						C = (((-3.0 * cosY + 4.0) * f + 4.0) * cosY * f) / 16.0;
						oldL = L;
						L = ((cos2Z * cosX * C + cosZ) * sinX * C + sigma) * sinY;
						L = (1.0 - C) * L * f + lo2 - lo1;
					}
					while (!((Math.Abs(oldL - L) < Globals.EPS) || (i > 100)));

					// The forward azimuth from atan2 is shifted from (−π, π] into [0, 2π).
					azimut = Math.Atan2(X, Y);

					if (azimut < 0.0)
						azimut += (2.0 * Math.PI);

					// After the loop, L, C and oldL are reused as series coefficients built from
					// cosY. The distance is sigma plus a correction series in sinX, cosZ and
					// cos2Z, multiplied by C·a·(1 − f), where a·(1 − f) is the semi-minor axis.
					L = Math.Sqrt((1.0 / (r * r) - 1.0) * cosY + 1.0);
					L++;
					L = (L - 2.0) / L;
					C = 1.0 - L;
					C = (L * L / 4.0 + 1.0) / C;
					oldL = (0.375 * L * L - 1.0) * L;
					L = cos2Z * cosX;
					dist = ((((sinX * sinX * 4.0 - 3.0) * (1.0 - cos2Z - cos2Z) * cosZ * oldL / 6.0 - L) * oldL / 4.0 + cosZ) * sinX * oldL + sigma) * C * a * r;
					// Without convergence the method returns false, and the outputs keep their
					// zero values even though dist was computed.
					if (i > 100)
					{
						return false;
					}

					dis = dist;
					hdg = azimut;
					break;

				case DistanceFormula.Spheroid:
					result = DisCrsSph(ref dis, ref hdg, la1, lo1, la2, lo2);
					break;
			}
			return result;
		}

		/// <summary>
		/// Calculates distance and heading (course) with spherical formula
		/// </summary>
		/// <param name="dis">[m] Returns the calculated distance</param>
		/// <param name="hdg">[rad] Returns the calculated heading</param>
		/// <param name="la1">[rad] Start position latitude</param>
		/// <param name="lo1">[rad] Start position longitude</param>
		/// <param name="la2">[rad] End position latitude</param>
		/// <param name="lo2">[rad] End position longitude</param>
		/// <returns>True if successful, false if positions are the same</returns>
		public static bool DisCrsSph(ref double dis, ref double hdg, double la1, double lo1, double la2, double lo2)
		{
			// Haversine formula: d = 2·asin(sqrt(sin²(Δlat/2) + cos la1·cos la2·sin²(Δlon/2))).
			// Example: la1 = 0, la2 = 0.001, same longitude gives d = 0.001 and dis ≈ 6370.8 m.
			bool result = true;
			dis = 0.0;
			hdg = 0.0;

			// Spherische Breiten werden verwendet !!!
			double i = Math.Sin((la1 - la2) / 2.0);
			double j = Math.Sin((lo2 - lo1) / 2.0);
			double d = Math.Sqrt(i * i + Math.Cos(la1) * Math.Cos(la2) * j * j);
			d = 2.0 * Math.Asin(d);

			dis = Globals.LATRADM * d; // Meter !!!
			// Points that coincide return true with heading 0.
			if (d == 0)
				return true;

			// At a pole the course formula would divide by almost zero, so the heading is fixed: π
			// from the north pole, 2π from the south pole.
			i = Math.Cos(la1);
			if (i < 1E-08)
			{
				if (la1 > 0)
					hdg = Math.PI;
				else
					hdg = 2.0 * Math.PI;
			}
			else
			{
				// cos(hdg) = (sin la2 − sin la1·cos d)/(sin d·cos la1), clamped to ±1 because
				// rounding can push it past acos's domain. acos only gives 0..π, so a westward
				// target (sin Δlon < 0) is mirrored to 2π − hdg. Example: due west on the equator
				// gives π/2, then 3π/2.
				hdg = (Math.Sin(la2) - Math.Sin(la1) * Math.Cos(d)) / (Math.Sin(d) * i);
				hdg = Math.Acos(Math.Abs(hdg) > 1 ? Math.Sign(hdg) : hdg); // Rad !!!
				if (Math.Sin(lo2 - lo1) < 0)
					hdg = 2.0 * Math.PI - hdg;
			}

			return result;
		}

		/// <summary>
		/// Calculates distance only using spherical coordinates
		/// </summary>
		/// <param name="la1">[rad] Start position latitude</param>
		/// <param name="lo1">[rad] Start position longitude</param>
		/// <param name="la2">[rad] End position latitude</param>
		/// <param name="lo2">[rad] End position longitude</param>
		/// <returns>[m] Distance between the given points</returns>
		public static double DisOnlySph(double la1, double lo1, double la2, double lo2)
		{
			// Spherische Breiten werden verwendet !!!
			double i = Math.Sin((la1 - la2) / 2.0);
			// Same haversine as DisCrsSph without the course. Coincident points simply give 0 m.
			double j = Math.Sin((lo2 - lo1) / 2.0);
			double d = Math.Sqrt(i * i + Math.Cos(la1) * Math.Cos(la2) * j * j);
			d = 2.0 * Math.Asin(d);

			return Globals.LATRADM * d; // Meter !!!
		}

		/// <summary>
		/// Finds the point reached from (lat1, lon1) after s metres on forward course faz. It
		/// returns false when the start is at a pole and the course is not along a meridian, but
		/// still computes a point. If s is 0 the start point is returned.
		/// </summary>
		public static bool DcLaLo(ref double la, ref double lo, double lat1, double lon1, double s, double faz)
		{
			bool Result = true;
			if (Math.Abs(Math.Cos(lat1)) < Globals.EPS && !(Math.Abs(Math.Sin(faz)) < Globals.EPS))
				Result = false;

			la = lat1;
			lo = lon1;

			if (s == 0.0) return Result;

			switch (Globals.DisForm)
			{
				case DistanceFormula.Ellipsoid:
					double F;
					double R;
					double r;
					double sinU1, cosU1, U1;
					double sinFaz;
					double cosFaz;
					double tanU1;
					double faz2;
					double sinU2, cosU2, U2;
					double sinX, cosX, X;
					double SS;
					double cosSS;
					double obgz;
					double sinAlpha;
					double cos2Alpha;
					double lat2;
					double Lam;
					double Lon2;

					// Ellipsoid direct problem. When cosFaz is exactly 0 (course due east or
					// west), faz2 is set to 0 instead of the atan2 value.
					R = Globals.WGS84_A;
					F = Globals.WGS84_F;
					r = 1.0 - F;
					tanU1 = r * Math.Tan(lat1);
					sinFaz = Math.Sin(faz);
					cosFaz = Math.Cos(faz);
					if (cosFaz == 0.0)
						faz2 = 0.0;
					else
						faz2 = 2.0 * Math.Atan2(tanU1, cosFaz);

					cosU1 = 1.0 / Math.Sqrt(1.0 + tanU1 * tanU1);
					sinU1 = tanU1 * cosU1;
					sinAlpha = cosU1 * sinFaz;
					cos2Alpha = 1.0 - sinAlpha * sinAlpha;
					// X, SS and obgz are series coefficients from cos²α. U1 = s/((1 − f)·a·SS) is
					// the first estimate of the arc on the auxiliary sphere, and U2 is refined
					// from it.
					X = 1.0 + Math.Sqrt(1.0 + cos2Alpha * (1.0 / (r * r) - 1.0));
					X = (X - 2.0) / X;
					SS = 1.0 - X;
					SS = ((X * X / 4.0) + 1.0) / SS;
					obgz = (0.375 * X * X - 1.0) * X;

					U1 = s / (r * R * SS);
					U2 = U1;

					// Each pass keeps the previous U2 in SS and stops when the new U2 differs by
					// less than EPS.
					do
					{
						sinU2 = Math.Sin(U2);
						cosU2 = Math.Cos(U2);
						cosSS = Math.Cos(faz2 + U2);
						cosX = 2.0 * cosSS * cosSS - 1.0;
						SS = U2;
						sinX = cosX * cosU2;
						U2 = cosX + cosX - 1.0;
						U2 = (((sinU2 * sinU2 * 4.0 - 3.0) * U2 * cosSS * obgz / 6.0 + sinX) * obgz / 4.0 - cosSS) * sinU2 * obgz + U1;
					} while (!(Math.Abs(U2 - SS) < Globals.EPS));

					// After convergence, the latitude comes from atan2 and is passed through
					// ModLat. The longitude difference Lam is corrected by the C-type term in SS,
					// then wrapped by ModLon into [−π, π).
					faz2 = cosU1 * cosU2 * cosFaz - sinU1 * sinU2;
					SS = r * Math.Sqrt(sinAlpha * sinAlpha + faz2 * faz2);
					obgz = sinU1 * cosU2 + cosU1 * sinU2 * cosFaz;
					lat2 = Globals.ModLat(Math.Atan2(obgz, SS));
					SS = cosU1 * cosU2 - sinU1 * sinU2 * cosFaz;
					Lam = Math.Atan2(sinU2 * sinFaz, SS);
					SS = (((-3.0 * cos2Alpha + 4.0) * F + 4.0) * cos2Alpha * F) / 16.0;
					obgz = ((cosX * cosU2 * SS + cosSS) * sinU2 * SS + U2) * sinAlpha;
					Lon2 = Globals.ModLon(lon1 + Lam - (1.0 - SS) * obgz * F);
					la = lat2;
					lo = Lon2;
					break;

				case DistanceFormula.Spheroid:
					// Spherical case: the distance becomes a central angle, and the latitude comes
					// from the spherical law of cosines. Modul returns [0, 2π), so π minus it
					// keeps the longitude in (−π, π]. If the end point is a pole (cos la = 0), the
					// start longitude is kept.
					s = s / Globals.LATRADM;
					la = Math.Asin(Math.Sin(lat1) * Math.Cos(s) + Math.Cos(lat1) * Math.Sin(s) * Math.Cos(faz));
					SS = Math.Cos(la);
					if (SS == 0.0)
						lo = lon1;
					else
						lo = Math.PI - Globals.Modul(Math.PI - lon1 - Math.Asin(Math.Sin(faz) * Math.Sin(s) / SS), 6.283185307179586);
					break;
			}

			return Result;
		}
		/// <summary>
		/// Seconds from s to f, wrapping past midnight: s = 86000 and f = 400 give 800. Both inputs
		/// must lie in 0..86399, because C# % keeps a negative sign.
		/// </summary>
		public static int TimeDif(int s, int f)
		{
			return (f - s + Globals.SecsPerDay) % Globals.SecsPerDay;
		}

		/// <summary>
		/// Signed shortest turn from a to b, in [−π, π]. Example: a = 6.0, b = 0.2 gives −5.8, then
		/// +2π ≈ 0.483. Only one 2π correction is made, so the inputs must be within one turn of
		/// each other. The result is 0 when HasValue is false for either input.
		/// </summary>
		public static double AngleDif(double a, double b)
		{
			double dif = 0.0;

			if (!a.HasValue() || !b.HasValue())
				return dif;

			dif = b - a;
			if (dif > Math.PI) dif = dif - 2.0 * Math.PI;
			if (dif < -Math.PI) dif = dif + 2.0 * Math.PI;
			return dif;
		}


		/// <summary>
		/// Casts string parameter into a bool type
		/// </summary>
		/// <param name="s">String which is casted. Must be 1 (for true) or 0 (for false) or 'True', 'true', 'tRuE', or 'False', 'FALSE', 'false'</param>
		/// <returns></returns>
		public static bool StrToBoolDef(string s)
		{
			// Boolean.TryParse text form, with false as the default.
			return StrToBoolDef(s, false, false);
		}

		/// <summary>
		/// Casts string parameter into a bool type
		/// </summary>
		/// <param name="s">String which is casted. Must be 1 (for true) or 0 (for false) or 'True', 'true', 'tRuE', or 'False', 'FALSE', 'false'</param>
		/// <param name="defVal">The default value if input could not be casted</param>
		/// <returns></returns>
		public static bool StrToBoolDef(string s, bool defVal)
		{
			return StrToBoolDef(s, defVal, false);
		}

		/// <summary>
		/// Casts string parameter into a bool type
		/// </summary>
		/// <param name="s">String which is casted. If isIntString == true then must be 1 (for true) or 0 (for false)
		/// else must be 'True', 'true', 'tRuE', or 'False', 'FALSE', 'false'</param>
		/// <param name="defVal">The default value if input could not be casted</param>
		/// <param name="isIntString">Flag which switches between "True"/"true"/"False" test (false) or test for 1/0 (true)</param>
		/// <returns></returns>
		public static bool StrToBoolDef(string s, bool defVal, bool isIntString)
		{
			// In integer mode NumberStyles.Any allows spaces and a sign, but only the values 0 and
			// 1 count; "2" falls back to defVal. Otherwise Boolean.TryParse accepts "true"/"false"
			// in any case, so "1" gives defVal. bErr is never involved.
			if (isIntString)
			{
				int res;
				if (Int32.TryParse(s, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out res))
				{
					if (res == 0) return false;
					if (res == 1) return true;
				}
			}
			else
			{
				bool outBool;
				if (Boolean.TryParse(s, out outBool))
				{
					return outBool;
				}
			}
			return defVal;
		}


		/// <summary>
		/// With a negative iBegin the whole string is parsed; with a negative iLen the rest from
		/// iBegin is parsed. A range past the end of the string makes Substring throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static int StrToIntPos(string s, int iBegin, int iLen, ref bool bErr)
		{
			return StrToIntPos(s, iBegin, iLen, ref bErr, 0);
		}
		public static int StrToIntPos(string s, int iBegin, int iLen, ref bool bErr, int defVal)
		{
			if (iBegin >= 0)
				s = iLen >= 0 ? s.Substring(iBegin, iLen) : s.Substring(iBegin);
			return Globals.StrToInt(s, defVal, ref bErr);
		}

		public static int StrToIntDef(string s)
		{
			return StrToIntDef(s, 0);
		}
		public static int StrToIntDef(string s, int defVal)
		{
			bool bErr = false;
			return Globals.StrToInt(s, defVal, ref bErr);
		}
		public static int StrToInt(string s, ref bool bErr)
		{
			// Uses NODATA as the fallback, so the caller must check bErr or compare with NODATA.
			return Globals.StrToInt(s, Globals.NODATA, ref bErr);
		}
		/// <summary>
		/// NumberStyles.Any accepts surrounding spaces, a sign, thousands separators and a decimal
		/// point, so "12.0" parses but "12.5" fails for an int. A failure sets bErr and never
		/// clears it, so one flag collects errors across several calls, as IgcStrToLon relies on.
		/// </summary>
		public static int StrToInt(string s, int defVal, ref bool bErr)
		{
			int value;
			if (int.TryParse(s, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out value))
			{
				return value;
			}
			bErr = true;
			return defVal;
		}

		public static double StrToDoublePos(string s, int iBegin, int iLen, ref bool bErr)
		{
			return StrToDoublePos(s, iBegin, iLen, ref bErr, 0.0);
		}
		public static double StrToDoublePos(string s, int iBegin, int iLen, ref bool bErr, double defVal)
		{
			if (iBegin >= 0)
				s = iLen >= 0 ? s.Substring(iBegin, iLen) : s.Substring(iBegin);
			return Globals.StrToDouble(s, defVal, ref bErr);
		}

		public static double StrToDoubleDef(string s)
		{
			return Globals.StrToDoubleDef(s, 0.0);
		}
		public static double StrToDoubleDef(string s, double defVal)
		{
			bool bErr = false;
			return Globals.StrToDouble(s, defVal, ref bErr);
		}
		public static double StrToDouble(string s, ref bool bErr)
		{
			return Globals.StrToDouble(s, Globals.NODATA, ref bErr);
		}
		/// <summary>
		/// Invariant culture with NumberStyles.Any: "1,234.5" gives 1234.5 and "12e3" gives 12000.
		/// On failure bErr is set and defVal returned.
		/// </summary>
		public static double StrToDouble(string s, double defVal, ref bool bErr)
		{
			double outValue;
			if (Double.TryParse(s, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out outValue))
			{
				return outValue;
			}
			bErr = true;
			return defVal;
		}

		public static double StrToDist(string s, ref bool bErr)
		{
			return Globals.StrToDist(s, 1.0, ref bErr);
		}
		/// <summary>
		/// Returns metres. With no unit the value is divided by k, so k is the factor from metres
		/// to the caller's default unit: k = M2KM makes "12" give 12000. Text is upper-cased, so
		/// null throws. The first match in this order wins, which is why "KM", "MM" and "CM" come
		/// before the bare "M".
		/// </summary>
		public static double StrToDist(string s, double k, ref bool bErr)
		{
			int i;

			k = 1.0 / k;
			s = s.ToUpper();
			if ((i = s.IndexOf(Globals.UNIT_KM)) >= 0)
			{
				k = Globals.KM2M;
			}
			else if ((i = s.IndexOf(Globals.UNIT_NM)) >= 0)
			{
				k = Globals.NM2M;
			}
			else if ((i = s.IndexOf(Globals.UNIT_MI)) >= 0)
			{
				k = Globals.MI2M;
			}
			else if ((i = s.IndexOf(Globals.UNIT_M)) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf(Globals.UNIT_FT)) >= 0)
			{
				k = Globals.FT2M;
			}
			else if ((i = s.IndexOf("KM")) >= 0)
			{
				k = Globals.KM2M;
			}
			else if ((i = s.IndexOf("ML")) >= 0)
			{
				k = Globals.MI2M;
			}
			else if ((i = s.IndexOf("MI")) >= 0)
			{
				k = Globals.MI2M;
			}
			else if ((i = s.IndexOf("NM")) >= 0)
			{
				k = Globals.NM2M;
			}
			else if ((i = s.IndexOf("F")) >= 0)
			{
				k = Globals.FT2M;
			}
			else if ((i = s.IndexOf("PIED")) >= 0)
			{
				k = Globals.FT2M;
			}
			else if ((i = s.IndexOf("IN")) >= 0) //  inch
			{
				k = Globals.INCH2M;
			}
			else if ((i = s.IndexOf("\"")) >= 0) //  inch
			{
				k = Globals.INCH2M;
			}
			else if ((i = s.IndexOf("MM")) >= 0)
			{
				k = Globals.MM2M;
			}
			else if ((i = s.IndexOf("CM")) >= 0)
			{
				k = Globals.CM2M;
			}
			else if ((i = s.IndexOf("M")) >= 0)
			{
				k = 1.0;
			}
			else
			{
				// The number is whatever precedes the unit, so "12.5 km" parses "12.5 " (trailing
				// space allowed) and gives 12500. A unit at index 0 leaves an empty number, which
				// sets bErr.
				i = s.Length; // no unit found, use length of string
			}
			return k * Globals.StrToDoublePos(s, 0, i, ref bErr);
		}
		public static double StrToDistDef(string s, double defVal)
		{
			return StrToDistDef(s, defVal, 1.0);
		}
		/// <summary>
		/// Any parse error in StrToDist replaces the result with defVal. A partial value is never
		/// returned.
		/// </summary>
		public static double StrToDistDef(string s, double defVal, double k)
		{
			var bErr = false;
			var result = Globals.StrToDist(s, k, ref bErr);
			if (bErr) result = defVal;
			return result;
		}

		public static double StrToSpeed(string s, ref bool bErr)
		{
			return Globals.StrToSpeed(s, 1.0, ref bErr);
		}
		/// <summary>
		/// Returns metres per second. Null, empty or blank text gives 0 without setting bErr.
		/// Example: "100 km/h" matches "KM/H" at index 4 and gives 100 × 0.27778 ≈ 27.78.
		/// </summary>
		public static double StrToSpeed(string s, double k, ref bool bErr)
		{
			int i;

			if (string.IsNullOrEmpty(s))
				return 0.0;

			s = s.Trim();
			if (s.Length < 1)
				return 0.0;

			s = s.ToUpper();

			k = 1.0 / k;
			if ((i = s.IndexOf(Globals.UNIT_MS)) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf(Globals.UNIT_KMH)) >= 0)
			{
				k = Globals.KPH2MS;
			}
			else if ((i = s.IndexOf(Globals.UNIT_KTS)) >= 0)
			{
				k = Globals.KTS2MS;
			}
			else if ((i = s.IndexOf(Globals.UNIT_FPM)) >= 0)
			{
				k = Globals.FPM2MS;
			}
			else if ((i = s.IndexOf(Globals.UNIT_MPH)) >= 0)
			{
				k = Globals.MPH2MS;
			}
			else if ((i = s.IndexOf("M/S")) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("MPS")) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("MS")) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("KM/H")) >= 0)
			{
				k = Globals.KPH2MS;
			}
			else if ((i = s.IndexOf("KM/T")) >= 0)
			{
				k = Globals.KPH2MS;
			}
			else if ((i = s.IndexOf("KPH")) >= 0)
			{
				k = Globals.KPH2MS;
			}
			else if ((i = s.IndexOf("KMH")) >= 0)
			{
				k = Globals.KPH2MS;
			}
			else if ((i = s.IndexOf("KTS")) >= 0)
			{
				k = Globals.KTS2MS;
			}
			else if ((i = s.IndexOf("NM/H")) >= 0)
			{
				k = Globals.KTS2MS;
			}
			else if ((i = s.IndexOf("MPH")) >= 0)
			{
				k = Globals.MPH2MS;
			}
			else if ((i = s.IndexOf("ML/H")) >= 0)
			{
				k = Globals.MPH2MS;
			}
			else if ((i = s.IndexOf("FPM")) >= 0)
			{
				k = Globals.FPM2MS;
			}
			else if ((i = s.IndexOf("FT/MIN")) >= 0) // = fpm
			{
				k = Globals.FPM2MS;
			}
			else
			{
				i = s.Length; // no unit found, use length of string
			}

			return k * Globals.StrToDoublePos(s, 0, i, ref bErr);
		}
		public static double StrToSpeedDef(string s, double defVal)
		{
			return StrToSpeedDef(s, defVal, 1.0);
		}
		public static double StrToSpeedDef(string s, double defVal, double k)
		{
			bool bErr = false;
			double result = StrToSpeed(s, k, ref bErr);
			if (bErr) result = defVal;
			return (result);
		}

		public static double StrToLoad(string s, ref bool bErr)
		{
			return Globals.StrToLoad(s, 1.0, ref bErr);
		}
		/// <summary>
		/// Returns kilograms per square metre. With no unit the value is divided by k, as in
		/// StrToDist.
		/// </summary>
		public static double StrToLoad(string s, double k, ref bool bErr)
		{
			int i;

			k = 1.0 / k;
			s = s.ToUpper();
			if ((i = s.IndexOf(Globals.UNIT_KGM2)) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf(Globals.UNIT_LBFT2)) >= 0)
			{
				k = Globals.LBPFT22KGPM2;
			}
			else if ((i = s.IndexOf("KG/M2")) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("LB/FT2")) >= 0)
			{
				k = Globals.LBPFT22KGPM2;
			}
			else
			{
				i = s.Length; // no unit found, use length of string
			}
			return k * Globals.StrToDoublePos(s, 0, i, ref bErr);
		}
		public static double StrToLoadDef(string s, double defVal)
		{
			return StrToLoadDef(s, defVal, 1.0);
		}
		public static double StrToLoadDef(string s, double defVal, double k)
		{
			bool bErr = false;
			double result = StrToLoad(s, k, ref bErr);
			if (bErr) result = defVal;
			return (result);
		}

		public static double StrToPressure(string s, ref bool bErr)
		{
			return Globals.StrToPressure(s, 1.0, ref bErr);
		}
		/// <summary>
		/// Returns pascals. "HPA" is tested before "PA" because "PA" also appears inside "HPA".
		/// Example: "1013 hPa" gives 101300.
		/// </summary>
		public static double StrToPressure(string s, double k, ref bool bErr)
		{
			int i;

			k = 1.0 / k;
			s = s.ToUpper();
			if ((i = s.IndexOf(Globals.UNIT_MBAR)) >= 0)
			{
				k = Globals.MBAR2PA;
			}
			else if ((i = s.IndexOf(Globals.UNIT_HPA)) >= 0)
			{
				k = Globals.HPA2PA;
			}
			else if ((i = s.IndexOf(Globals.UNIT_MMHG)) >= 0)
			{
				k = Globals.MMHG2PA;
			}
			else if ((i = s.IndexOf(Globals.UNIT_INHG)) >= 0)
			{
				k = Globals.INHG2PA;
			}
			else if ((i = s.IndexOf("MBAR")) >= 0)
			{
				k = Globals.MBAR2PA;
			}
			else if ((i = s.IndexOf("HPA")) >= 0)
			{
				k = Globals.HPA2PA;
			}
			else if ((i = s.IndexOf("MMHG")) >= 0)
			{
				k = Globals.MMHG2PA;
			}
			else if ((i = s.IndexOf("INHG")) >= 0)
			{
				k = Globals.INHG2PA;
			}
			else if ((i = s.IndexOf("PA")) >= 0)
			{
				k = 1.0;
			}
			else
			{
				i = s.Length; // no unit found, use length of string
			}
			return k * Globals.StrToDoublePos(s, 0, i, ref bErr);
		}
		public static double StrToPressureDef(string s, double defVal)
		{
			return StrToPressureDef(s, defVal, 1.0);
		}
		public static double StrToPressureDef(string s, double defVal, double k)
		{
			bool bErr = false;
			double result = StrToPressure(s, k, ref bErr);
			if (bErr) result = defVal;
			return (result);
		}

		/// <summary>
		/// Colon form h:m[:s]: "1:30:15" gives 3600 + 1800 + 15 = 5415, and "1:30" returns 5400
		/// because no second colon remains. Otherwise a suffix picks the factor: "90 min" gives
		/// 5400, "2 h" gives 7200, and a bare number counts as seconds. Results are rounded to
		/// whole seconds.
		/// </summary>
		public static int StrToSec(string s, ref bool bErr)
		{
			double k = 1.0;
			s = s.Trim().ToLower();
			int i;
			if ((i = s.IndexOf(':')) >= 0)
			{
				int hh = 3600 * Globals.StrToInt(s.Substring(0, i).Trim(), 0, ref bErr);
				s = s.Substring(i + 1);
				i = s.IndexOf(':');
				if (i < 0) i = s.Length;
				if (i > 0)
				{
					hh += (60 * Globals.StrToInt(s.Substring(0, i).Trim(), 0, ref bErr));
				}

				if (i >= s.Length) return hh;
				s = s.Substring(i + 1);
				return hh + Globals.StrToInt(s.Trim(), 0, ref bErr);
			}
			else if ((i = s.IndexOf('s')) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("sec")) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("min")) >= 0)
			{
				k = 60.0;
			}
			else if ((i = s.IndexOf('h')) >= 0)
			{
				k = 3600.0;
			}
			else
			{
				i = s.Length; // no unit found, use length of string
			}
			return (int)Math.Round(k * Globals.StrToDouble(s.Substring(0, i), 0.0, ref bErr));
		}
		public static int StrToSecDef(string s, int defVal)
		{
			bool bErr = false;
			int result = Globals.StrToSec(s, ref bErr);
			if (bErr) result = defVal;
			return (result);
		}

		public static double StrToCrs(string s, ref bool bErr)
		{
			return Globals.StrToCrs(s, 1.0, ref bErr);
		}
		/// <summary>
		/// Text with a degree sign is read as degrees and converted: "90°" gives π/2. Without one
		/// the number is divided by k, so with the default k the value is taken as radians.
		/// </summary>
		public static double StrToCrs(string s, double k, ref bool bErr)
		{
			int i;

			k = 1.0 / k;
			s.ToUpper();
			if ((i = s.IndexOf('°')) >= 0)
			{
				k = Globals.DEG2RAD;
			}
			else if ((i = s.IndexOf(Globals.UNIT_DEG)) >= 0)
			{
				k = Globals.DEG2RAD;
			}
			else
			{
				i = s.Length; // no unit found, use length of string
			}
			return k * Globals.StrToDoublePos(s, 0, i, ref bErr);
		}

		/// <summary>
		/// A trailing W or S makes the result negative, and the last character is always removed.
		/// The text returned by Tools.ConvertToOpenAirFormatLatLonDegreesMinutesSeconds is split on
		/// colons into degrees, minutes and seconds, summed as seconds and turned into radians:
		/// "47:30:00" gives 47.5°, about 0.829 rad.
		/// </summary>
		public static double CamToLoLa(string s, ref bool bErr)
		{
			int sgn = 1;
			int ic = s.Length;
			if (ic > 0 && "WSws".IndexOf(s[ic - 1]) >= 0)
				sgn = -1;
			s = s.Remove(ic - 1);

			s = Tools.ConvertToOpenAirFormatLatLonDegreesMinutesSeconds(s);

			ic = s.IndexOf(':');
			if (ic < 0)
				ic = s.Length;

			double hh = 3600.0 * Globals.StrToDouble(s.Substring(0, ic), 0.0, ref bErr);
			s = s.Remove(0, ic + 1);
			ic = s.IndexOf(':');
			if (ic < 0)
				ic = s.Length;

			if (ic > 0)
				hh += (60.0 * Globals.StrToDouble(s.Substring(0, ic), 0.0, ref bErr));

			s = s.Remove(0, ic + 1);
			ic = s.IndexOf(':');
			if (ic < 0)
				ic = s.Length;

			if (ic > 0)
				hh += Globals.StrToDouble(s.Substring(0, ic), 0.0, ref bErr);

			return (Globals.DEG2RAD * sgn * hh / 3600.0);
		}

		public static double IgcStrToLon(string s, ref bool bErr)
		{
			return Globals.IgcStrToLon(s, true, ref bErr);
		}
		/// <summary>
		/// Fixed columns: three degree digits, two minute digits, then three thousandths of a
		/// minute, after one skipped separator when isDlm. The sum is in thousandths of a minute
		/// over 60000. Example: "00830.500W" gives 510500/60000 = 8.50833°, negated to about
		/// −0.1485 rad. An out-of-range value sets bErr but is still returned.
		/// </summary>
		public static double IgcStrToLon(string s, bool isDlm, ref bool bErr)
		{
			if (s.StartsWith(NA)) return Globals.NODATA;
			double v = (Globals.StrToIntPos(s, 0, 3, ref bErr) * 60000.0
								   + Globals.StrToIntPos(s, 3, 2, ref bErr) * 1000.0
								   + Globals.StrToIntPos(s, isDlm ? 6 : 5, 3, ref bErr)) / 60000.0;
			if ((s.Length > (isDlm ? 9 : 8)) && (s[isDlm ? 9 : 8] == 'W')) v = -v;
			if ((v > 180) || (v <= -180)) bErr = true;

			return v * DEG2RAD;
		}

		public static double IgcStrToLat(string s, ref bool bErr)
		{
			return Globals.IgcStrToLat(s, true, ref bErr);
		}
		/// <summary>
		/// Same as IgcStrToLon with two degree digits, so the hemisphere letter sits one column
		/// earlier (index 8, or 7 without a separator).
		/// </summary>
		public static double IgcStrToLat(string s, bool isDlm, ref bool bErr)
		{
			if (s.StartsWith(NA)) return Globals.NODATA;
			double v = (Globals.StrToIntPos(s, 0, 2, ref bErr) * 60000.0
					   + Globals.StrToIntPos(s, 2, 2, ref bErr) * 1000.0
					   + Globals.StrToIntPos(s, isDlm ? 5 : 4, 3, ref bErr)) / 60000.0;
			if ((s.Length > (isDlm ? 8 : 7)) && (s[isDlm ? 8 : 7] == 'S'))
				v = -v;
			if ((v > 90) || (v < -90)) bErr = true;

			return v * DEG2RAD;
		}

		/// <summary>
		/// Null sets bErr. Text containing "--°" returns NODATA without setting bErr. A leading E/W
		/// means degree-minute-second text read by StrToDeg with a sign; anything else is read as
		/// decimal degrees. Any error returns NODATA rather than radians. Example: "E8°30'" gives
		/// 8.5°, about 0.1484 rad.
		/// </summary>
		public static double StrToLon(string s, ref bool bErr)
		{
			double result = Globals.NODATA;
			if (s == null)
			{
				bErr = true;
				return result;
			}
			s = s.ToUpper();
			if (s.IndexOf("--°") >= 0)
			{
				return result;
			}

			if (s.Length > 0)
			{
				if ((s[0] == 'E') || (s[0] == 'W'))
				{
					int sign = (s[0] == 'W') ? -1 : 1;
					s = s.Remove(0, 1);
					result = sign * Globals.StrToDeg(s, ref bErr);
				}
				else
				{
					result = Globals.StrToDouble(s, ref bErr);
				}
			}
			if ((result > 180) || (result < -180)) bErr = true;

			if (bErr)
				return Globals.NODATA;

			return result * DEG2RAD;
		}
		public static double StrToLonDef(string s, double defVal)
		{
			bool bErr = false;
			double result = Globals.StrToLon(s, ref bErr);
			if (bErr) result = defVal;
			return result;
		}
		/// <summary>
		/// Same flow as StrToLon with N/S prefixes and a ±90° limit.
		/// </summary>
		public static double StrToLat(string s, ref bool bErr)
		{
			double result = Globals.NODATA;
			if (s == null)
			{
				bErr = true;
				return result;
			}
			s = s.ToUpper();
			if (s.IndexOf("--°") >= 0)
			{
				return result;
			}

			if (s.Length > 0)
			{
				if ((s[0] == 'N') || (s[0] == 'S'))
				{
					int sign = (s[0] == 'S') ? -1 : 1;
					s = s.Remove(0, 1);
					result = sign * Globals.StrToDeg(s, ref bErr);
				}
				else
				{
					result = Globals.StrToDouble(s, ref bErr);
				}
			}
			if ((result > 90) || (result < -90)) bErr = true;

			if (bErr)
				return Globals.NODATA;

			return (result * Globals.DEG2RAD);
		}
		public static double StrToLatDef(string s, double defVal)
		{
			bool bErr = false;
			double result = Globals.StrToLat(s, ref bErr);
			if (bErr) result = defVal;
			return result;
		}

		/// <summary>
		/// Adds the degrees before '°', the minutes before the apostrophe divided by 60, and the
		/// seconds before '"' divided by 3600. Missing parts are skipped. Example: 8°30'15" gives 8
		/// + 0.5 + 0.00417 = 8.50417. It applies no sign.
		/// </summary>
		public static double StrToDeg(string s, ref bool bErr)
		{
			double result;
			int i;

			if ((i = s.IndexOf('°')) >= 0)
			{
				result = Globals.StrToDoublePos(s, 0, i, ref bErr);
				s = s.Substring(i + 1);
			}
			else
			{
				result = 0.0;
			}
			if ((i = s.IndexOf('\'')) >= 0)
			{
				result += Globals.StrToDoublePos(s, 0, i, ref bErr) / 60.0;
				s = s.Substring(i + 1);
			}
			if ((i = s.IndexOf('\"')) >= 0)
			{
				result += Globals.StrToDoublePos(s, 0, i, ref bErr) / 3600.0;
			}
			return result;
		}

		/// <summary>
		/// Returns degrees Celsius. Markers are tested first, then "K", "°C" and "°F": "50°F" gives
		/// (50 − 32)·5/9 = 10. Without a unit the whole text is parsed, with NODATA on failure.
		/// </summary>
		public static double StrToTemp(string s, ref bool bErr)
		{
			double result;
			int i;
			s = s.ToUpper();
			if ((i = s.IndexOf(Globals.UNIT_CEL)) >= 0)
			{
				result = Globals.StrToDoublePos(s, 0, i, ref bErr);
			}
			else
			if ((i = s.IndexOf(Globals.UNIT_FAR)) >= 0)
			{
				result = Globals.FahrenheitToCelsius(Globals.StrToDoublePos(s, 0, i, ref bErr));
			}
			else
			if ((i = s.IndexOf("K")) >= 0)
			{
				result = Globals.KelvinToCelsius(Globals.StrToDoublePos(s, 0, i, ref bErr));
			}
			else
			if ((i = s.IndexOf("°C")) >= 0)
			{
				result = Globals.StrToDoublePos(s, 0, i, ref bErr);
			}
			else
			if ((i = s.IndexOf("°F")) >= 0)
			{
				result = Globals.FahrenheitToCelsius(Globals.StrToDoublePos(s, 0, i, ref bErr));
			}
			else
				result = Globals.StrToDouble(s, ref bErr);

			return result;
		}

		public static double StrToWeight(string s, ref bool bErr)
		{
			return Globals.StrToWeight(s, 1.0, ref bErr);
		}
		/// <summary>
		/// Returns kilograms. "KG" is tested before "LB", and with no unit the value is divided by
		/// k.
		/// </summary>
		public static double StrToWeight(string s, double k, ref bool bErr)
		{
			int i;

			k = 1.0 / k;
			s = s.ToUpper();
			if ((i = s.IndexOf(Globals.UNIT_KG)) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf(Globals.UNIT_LBS)) >= 0)
			{
				k = Globals.LBS2KG;
			}
			else if ((i = s.IndexOf("KG")) >= 0)
			{
				k = 1.0;
			}
			else if ((i = s.IndexOf("LB")) >= 0)
			{
				k = Globals.LBS2KG;
			}
			else
			{
				i = s.Length; // no unit found, use length of string
			}
			return k * Globals.StrToDoublePos(s, 0, i, ref bErr);
		}

		/// <summary>
		/// True when every character of str appears in allowed. An empty str gives true.
		/// </summary>
		[Obsolete("Replaced by IGCValidation.IsStringIgcCompliant")]
		public static bool StrUseOnly(string str, string allowed)
		{
			Char[] charray = str.ToCharArray();

			for (Int32 i = 0; i < charray.Length; i++)
			{
				if (allowed.IndexOf(charray[i]) < 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Longer text first loses its spaces. If still too long, it keeps the first 2/3 of maxLen
		/// and fills the rest from the end. Example: "Hello big world" with maxLen 8 becomes
		/// "Hellobigworld", then "Hello" + "rld" = "Hellorld". Text that already fits is returned
		/// unchanged, spaces included.
		/// </summary>
		public static string StrSmartShort(string Str, int maxLen)
		{
			var ResultStr = Str;
			if (Str.Length > maxLen)
			{
				Str = Str.Replace(" ", "");
				if (Str.Length <= maxLen) return Str;
				int partlen = 2 * maxLen / 3; // about two-third of maxLen
				ResultStr = Str.Substring(0, partlen);
				partlen = maxLen - partlen;
				ResultStr = ResultStr + (Str.Substring((Str.Length + 1) - (partlen + 1), partlen));
			}
			return ResultStr;
		}

		/// <summary>
		/// Levenshtein edit distance turned into a similarity: 1 − distance / longer length.
		/// Example: "kitten" and "sitting" have distance 3, giving 1 − 3/7 ≈ 0.571. Two empty
		/// strings give 0, not 1.
		/// </summary>
		public static double StrMatchLev(string str1, string str2)
		{
			double ret;
			int den, j, i;

			int lenStr1 = str1.Length;
			int lenStr2 = str2.Length;

			if ((lenStr1 == 0) && (lenStr2 == 0))
			{
				return 0;
			}

			int distance;
			int[,] matrix = new int[lenStr1 + 1, lenStr2 + 1];

			if (lenStr1 == 0)
			{
				distance = lenStr2;
			}
			else if (lenStr2 == 0)
			{
				distance = lenStr1;
			}
			else
			{
				i = 0;
				for (; i <= lenStr1; i++)
				{
					matrix[i, 0] = i;
				}

				j = 0;
				for (; j <= lenStr2; j++)
				{
					matrix[0, j] = j;
				}
				i = 1;
				for (; i <= lenStr1; i++)
				{
					char si = str1[i - 1];
					j = 1;
					for (; j <= lenStr2; j++)
					{
						char sj = str2[j - 1];

						int cost;
						if (si == sj)
						{
							cost = 0;
						}
						else
						{
							cost = 1;
						}

						// Each cell is the cheapest of a deletion, an insertion, or a substitution
						// that costs 0 when the characters are equal.
						matrix[i, j] = StrMatchLev_Minimum(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1, matrix[i - 1, j - 1] + cost);
					}
				}

				distance = matrix[lenStr1, lenStr2];
			}

			if (lenStr2 > lenStr1)
				den = lenStr2;
			else
				den = lenStr1;

			ret = 1.0 - (double)distance / (double)den;
			if (ret < 0.0)
				ret = 0.0;

			return ret;
		}

		private static int StrMatchLev_Minimum(int a, int b, int c)
		{
			int mini = a;
			if (b < mini)
				mini = b;

			if (c < mini)
				mini = c;

			return mini;
		}

		/// <summary>
		/// Removes from st1 every character that does not occur in st2. i only advances when a
		/// character is kept, because a removal shifts the next character into position i.
		/// </summary>
		public static void StrMatchSim_Analyse(ref string st1, ref string st2)
		{
			int i = 0;
			while (i < st1.Length)
			{
				if (st2.IndexOf(st1[i]) < 0)
				{
					st1 = st1.Remove(i, 1);
				}
				else
				{
					i = i + 1;
				}
			}
		}

		/// <summary>
		/// Depth-first search for the longest common subsequence length, stored in nMax. Equal
		/// characters are always taken as a match, which does not lose the optimum. The first test
		/// prunes branches that cannot beat nMax even if every remaining character matched.
		/// </summary>
		public static void StrMatchSim_LikeRec(int nElem, int nCurPos, int l, string str1, string str2, ref int nMax)
		{
			if (l + (str1.Length - nElem + 1) < nMax || l + (str2.Length - nCurPos + 1) < nMax)
				return;

			if (nCurPos >= str2.Length || nElem >= str1.Length)
			{
				if (l > nMax)
					nMax = l;
				return;

			}

			if (str1[nElem] == str2[nCurPos])
			{
				StrMatchSim_LikeRec(nElem + 1, nCurPos + 1, l + 1, str1, str2, ref nMax);
				return;
			}

			StrMatchSim_LikeRec(nElem + 1, nCurPos, l, str1, str2, ref nMax);
			StrMatchSim_LikeRec(nElem, nCurPos + 1, l, str1, str2, ref nMax);
		}


		/// <summary>
		/// Both strings are filtered against each other, then the longest common subsequence length
		/// is divided by the longer original length. Example: "abc" and "axc" both filter to "ac",
		/// giving 2/3. Combined length of 50 or more, or an empty input, gives 0, which bounds the
		/// exponential search.
		/// </summary>
		public static double StrMatchSim(string string1, string string2)
		{
			double ret;

			if (string1.Length + string2.Length < 50)
			{
				string s1 = string1;
				string s2 = string2;

				Globals.StrMatchSim_Analyse(ref s1, ref s2);
				Globals.StrMatchSim_Analyse(ref s2, ref s1);

				int longestCommon = 0;
				StrMatchSim_LikeRec(0, 0, 0, s1, s2, ref longestCommon);

				if (string1.Length * string2.Length != 0)
				{
					if (string1.Length > string2.Length)
					{
						ret = (double)longestCommon / (double)string1.Length;
					}
					else
					{
						ret = (double)longestCommon / (double)string2.Length;
					}
				}
				else
				{
					ret = 0;
				}
			}
			else
			{
				ret = 0;
			}
			return ret;
		}

		/// <summary>
		/// Padding with two spaces on each side yields Length + 2 trigrams: "ab" gives "  a", "
		/// ab", "ab ", "b  ".
		/// </summary>
		private static List<string> StrMatchTri_BuildTrigramms(string Value)
		{
			Value = ("  " + Value + "  ");
			List<string> trigramms = new List<string>();

			for (int i = 1; i <= (Value.Length - 2); i++)
			{
				trigramms.Add(Value.Substring((i - 1), 3));
			}
			return trigramms;
		}
		/// <summary>
		/// Counts every equal pair of trigrams and scales by 2/(n1 + n2 + 4), so identical "ab"
		/// strings score 8/8 = 1. A trigram that repeats k times in both strings adds k·k pairs.
		/// </summary>
		public static double StrMatchTri(string string1, string string2)
		{
			if (string1.Length == 0 || string2.Length == 0)
			{
				return 0.0;
			}
			List<string> trigramms1 = StrMatchTri_BuildTrigramms(string1);
			List<string> trigramms2 = StrMatchTri_BuildTrigramms(string2);
			int matches = 0;
			for (int i = 0; i < trigramms1.Count; i++)
			{
				for (int j = 0; j < trigramms2.Count; j++)
				{
					if (trigramms1[i] == trigramms2[j])
					{
						matches++;
					}
				}
			}
			return (2.0 * (double)matches / (double)(string1.Length + string2.Length + 4));
		}

		/// <summary>
		/// German umlauts and ß, uppercase only, are replaced by two-letter forms. Each uppercase
		/// A–Z letter is then mapped through Trans by its offset from 'A', using Replace, which
		/// converts every occurrence at once. Lowercase and other characters are not mapped.
		/// Finally repeated adjacent digits and '0' are dropped; a leading '0' is kept only when
		/// the first mapped character is '0'.
		/// </summary>
		private static String StrMatchSex_SoundEx(string Source)
		{
			string Result;
			char Der, AkZ;
			int i, l;

			string Trans = "01230120022455012623010202";
			string[,] Umlauts = new string[,] { { "Ä", "Ö", "Ü", "ß" }, { "AE", "OE", "UE", "SS" } };


			if (Source.Length > 0)
			{
				for (i = 0; i < 4; i++)
				{
					while (Source.IndexOf(Umlauts[0, i], StringComparison.Ordinal) >= 0)
					{
						l = Source.IndexOf(Umlauts[0, i], StringComparison.Ordinal);
						Source = Source.Substring(0, l) + Umlauts[1, i] + Source.Substring(l + Umlauts[0, i].Length);
					}
				}

				for (i = 0; i <= Source.Length - 1; i++)
				{
					Der = Source[i];
					if (Der >= 'A' && Der <= 'Z')
						Source = Source.Replace(Source[i], Trans[(int)(Der) - 65]);
				}

				AkZ = ' ';
				string Erg;

				if (Source[0] == '0')
				{
					Erg = "0";
				}
				else
				{
					Erg = "";
				}
				for (i = 0; i <= Source.Length - 1; i++)
				{
					Der = Source[i];
					if ((Der != AkZ) && (Der != '0'))
						Erg = Erg + Der;

					AkZ = Der;
				}
				Erg = Erg.Replace(Erg[0], Source[0]);
				Result = Erg;
			}
			else
				Result = "";
			return Result;
		}
		/// <summary>
		/// Levenshtein similarity of the two phonetic codes.
		/// </summary>
		public static double StrMatchSex(string String1, string String2)
		{
			string d;
			string e;

			e = Globals.StrMatchSex_SoundEx(String1);
			d = Globals.StrMatchSex_SoundEx(String2);

			return Globals.StrMatchLev(e, d);

		}

		public static string LonToIgcStr(double lo, bool isDlm, bool sep)
		{
			return LonToIgcStr(lo, isDlm, sep, 'E');
		}
		/// <summary>
		/// Rounds to thousandths of a minute: −0.1485 rad gives 510500, so degrees "008", then
		/// 30500 gives "30.500" (or "30500" without a separator), then 'W'. This is the inverse of
		/// IgcStrToLon. Zero gets ch0, and NODATA gives "---".
		/// </summary>
		public static string LonToIgcStr(double lo, bool isDlm, bool sep, char ch0)
		{
			if (lo == Globals.NODATA) return NA;
			int d = (int)Math.Abs(Math.Round(lo * Globals.RAD2DEG * 60000.0));

			string result = string.Format(NumberFormatInfo.InvariantInfo, "{0:000}", d / 60000);
			d = d % 60000;                                // restliche Minuten
			if (isDlm)
			{
				result += string.Format(NumberFormatInfo.InvariantInfo, "{0:00.000}", d / 1000.0);
			}
			else
			{
				result += string.Format(NumberFormatInfo.InvariantInfo, "{0:00000}", d);
			}
			if (sep)
				result += ",";
			if (lo < 0)
				result += "W";
			else if (lo > 0)
				result += "E";
			else
				result += ch0;
			return result;
		}

		public static string LatToIgcStr(double la, bool isDlm, bool sep)
		{
			return LatToIgcStr(la, isDlm, sep, 'N');
		}

		/// <summary>
		/// Same as LonToIgcStr with two degree digits and S/N letters.
		/// </summary>
		public static string LatToIgcStr(double la, bool isDlm, bool sep, char ch0)
		{
			if (la == Globals.NODATA) return NA;

			int d = (int)Math.Abs(Math.Round(la * Globals.RAD2DEG * 60000.0));
			string result = string.Format(NumberFormatInfo.InvariantInfo, "{0:00}", d / 60000);
			d = d % 60000;                                // restliche Minuten
			if (isDlm)
			{
				result += string.Format(NumberFormatInfo.InvariantInfo, "{0:00.000}", d / 1000.0);
			}
			else
			{
				result += string.Format(NumberFormatInfo.InvariantInfo, "{0:00000}", d);
			}
			if (sep)
				result += ",";
			if (la < 0)
				result += "S";
			else if (la > 0)
				result += "N";
			else
				result += ch0;
			return result;
		}

		/// <summary>
		/// DateTime.MinValue is the "no date" sentinel and prints as dashes.
		/// </summary>
		public static string DateToStr(DateTime dt)
		{
			if (dt == DateTime.MinValue)
				return "--.--.--";
			return dt.ToString("dd.MM.yy", NumberFormatInfo.InvariantInfo);
		}

		public static string TimeToStr(DateTime dt, bool bSec)
		{
			if (dt == DateTime.MinValue)
			{
				if (bSec) return "--:--:--";
				else return "--:--";
			}

			if (bSec) return dt.ToString("HH:mm:ss", NumberFormatInfo.InvariantInfo);
			else return dt.ToString("HH:mm", NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Writes e = −d/h, with one decimal when |e| &lt; 20 and as an integer otherwise. Example:
		/// d = 1000, h = −40 gives "25", and d = 300, h = −20 gives "15.0". h = 0 gives "9999", and
		/// a missing input gives "---".
		/// </summary>
		public static string EToStr(double d, double h)
		{
			if (d.HasValue() && h.HasValue())
			{
				if (h != 0.0)
				{
					double e = -(d / h);
					if (Math.Abs(e) < 20.0)
					{
						return e.ToString("00.0", NumberFormatInfo.InvariantInfo);
					}
					else
					{
						return e.ToString("00", NumberFormatInfo.InvariantInfo);
					}
				}
				else
				{
					return "9999";
				}
			}
			return NA;
		}

		/// <summary>
		/// Any unit other than nm and mi is treated as kilometres.
		/// </summary>
		public static double ConvertFromMetres(double metres, DistanceUnit to)
		{
			switch (to)
			{
				case DistanceUnit.nm: { return metres * Globals.M2NM; }
				case DistanceUnit.mi: { return metres * Globals.M2MI; }
				default: { return metres / Globals.KM2M; }
			}
		}

		public static double CelsiusToFahrenheit(double a)
		{
			return (1.8 * a + 32.0);
		}

		public static double FahrenheitToCelsius(double a)
		{
			return ((5.0 / 9.0) * (a - 32.0));
		}

		public static double KelvinToCelsius(double a)
		{
			return (a - 273.15);
		}

		/// <summary>
		/// Fifth-degree polynomial in altitude, evaluated by Horner's rule. At altitude 0 it
		/// returns QNH_STANDARD in hPa.
		/// </summary>
		public static double AltToPressure(double Alt)
		{

			return (((((3.5828207013E-24 * Alt - 1.6527831842E-19) * Alt + 4.3384884357E-15) * Alt - 1.6079660845E-10) * Alt + 5.8379820909E-06) * Alt - 0.12023277584) * Alt + Globals.QNH_STANDARD;
		}

		/// <summary>
		/// Inverse of AltToPressure, split into two polynomials at a drop of 340 hPa below
		/// standard. The upper piece is expanded in the excess over 340 and starts from 3334.89643.
		/// </summary>
		public static double PressureToAlt(double p)
		{
			p = Globals.QNH_STANDARD - p;
			if (p < 340)
				return ((((((1.253324823787E-13 * p - 1.100818654981E-10) * p + 3.846616336567E-08) * p - 3.753847323651E-06) * p + 0.003759070334127) * p + 8.306067455327) * p);
			else
			{
				p = p - 340.0;
				return ((((((3.118019989747E-12 * p - 4.977725568432E-09) * p + 3.070213134936E-06) * p - 0.000881647593274) * p + 0.1273884542751) * p + 5.156633470069) * p + 3334.89643);
			}
		}

		/// <summary>
		/// Divides by f = (5.2568·a′ − 4.7231)·a′ + 0.9991 with a′ = a/100000. At a = 3000, f ≈
		/// 0.862, so TAS ≈ 1.16·v. A missing input returns v unchanged, and TasToIas multiplies by
		/// the same f.
		/// </summary>
		public static double IasToTas(double v, double a)
		{
			if (!v.HasValue() || !a.HasValue())
				return v;

			a /= 100000.0;
			a = (5.2568 * a - 4.7231) * a + 0.9991;

			return (v / a);
		}
		public static double TasToIas(double v, double a)
		{
			if (!v.HasValue() || !a.HasValue())
				return v;

			a /= 100000.0;
			a = (5.2568 * a - 4.7231) * a + 0.9991;

			return (v * a);
		}
		public static double MagneticToTrue(double v)
		{
			return v;
		}
		public static double TrueToMagnetic(double v)
		{
			return v;
		}

		public static double DegreeToRadian(double Degree)
		{
			return Degree * Math.PI / 180.0d;
		}
		public static double RadianToDegree(double Radian)
		{
			return Radian / Math.PI * 180.0d;
		}

		public static double KphToMps(double Kph)
		{
			return Kph / Globals.MS2KPH;
		}
		public static double MsToPolar(double Ms)
		{
			return Ms * Globals.MS2PLR;
		}

		/// <summary>
		/// Extension checks are case-insensitive through ToLower and test only the file name's
		/// ending.
		/// </summary>
		public static bool IsVmFile(string FileName)
		{
			bool result = false;
			if (FileName.ToLower().EndsWith(".cit")) result = true;
			return result;
		}
		public static bool IsMulFile(string FileName)
		{
			bool result = false;
			if (FileName.ToLower().EndsWith(".mul")) result = true;
			return result;
		}
		public static bool IsContestFile(string FileName)
		{
			bool result = false;
			if (FileName.ToLower().EndsWith(".cuc")) result = true;
			return result;
		}
		public static bool IsAsFile(string FileName)
		{
			bool result = false;
			string rn = FileName.ToLower();
			if (rn.EndsWith(".car") || rn.EndsWith(".ver") || rn.EndsWith(".txt") || rn.EndsWith(".air")
				|| rn.EndsWith(".sua") || rn.EndsWith(".hns") || rn.EndsWith(".cub")) result = true;
			return result;
		}
		public static bool IsMapFile(string FileName)
		{
			bool result = false;
			string rn = FileName.ToLower();
			if (rn.EndsWith(".qmp") || rn.EndsWith(".cmr") || rn.EndsWith(".bmp") || rn.EndsWith(".jpg") || rn.EndsWith(".jpeg") ||
				rn.EndsWith(".mds")) result = true;
			return result;
		}

		/// <summary>
		/// Walks lines from last to first. The first non-empty line starting with G/g returns true,
		/// and one starting with B/b returns false. When the first line starts with "ACAM" in any
		/// case, a line starting "LBIN" also returns true. An empty list gives false.
		/// </summary>
		public static bool IsFlightSigned(List<string> sl)
		{
			if (sl.Count < 1) return false;
			int i;

			bool flarmFormat = sl[0].Substring(0, 4).ToLower().CompareTo("ACAM".ToLower()) == 0;
			for (i = sl.Count - 1; i >= 0; i--)
			{
				if (sl[i].Length > 0)
				{
					if (flarmFormat && (sl[i].Substring(0, 4).ToLower().CompareTo("LBIN".ToLower()) == 0))
					{
						return true;
					}
					if ("Gg".Contains(sl[i][0].ToString())) return true;
					if ("Bb".Contains(sl[i][0].ToString())) return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Merges f1 into f2, keeping the smaller value of each field; f2 is modified and returned.
		/// Position, GA and GSP only come from fixes whose Status lacks FixMode.Bad. Other fields
		/// take f1's value when it is smaller and present, or whenever f2 has none.
		/// </summary>
		public static IFixUtc GetMin(IFixCU f1, IFixCU f2)
		{
			if (!f1.Status.Contains(FixMode.Bad))
			{
				if (f1.Latitude < f2.Latitude) f2.Latitude = f1.Latitude;
				if (f1.Longitude < f2.Longitude) f2.Longitude = f1.Longitude;
				if (((f1.GA < f2.GA) && f1.GA.HasValue()) || !f2.GA.HasValue()) f2.GA = f1.GA;
				if (((f1.GSP < f2.GSP) && f1.GSP.HasValue()) || !f2.GSP.HasValue()) f2.GSP = f1.GSP;
			}
			if (((f1.Altitude < f2.Altitude) && f1.Altitude.HasValue()) || !f2.Altitude.HasValue()) f2.Altitude = f1.Altitude;
			if (((f1.VAR < f2.VAR) && f1.VAR.HasValue()) || !f2.VAR.HasValue()) f2.VAR = f1.VAR;
			if (((f1.FXA < f2.FXA) && f1.FXA.HasValue()) || !f2.FXA.HasValue()) f2.FXA = f1.FXA;
			if (((f1.ENL < f2.ENL) && f1.ENL.HasValue()) || !f2.ENL.HasValue()) f2.ENL = f1.ENL;
			if (((f1.UtcTime < f2.UtcTime) && f1.UtcTime.HasValue()) || !f2.UtcTime.HasValue()) f2.UtcTime = f1.UtcTime;
			if (((f1.SoT < f2.SoT) && f1.SoT.HasValue()) || !f2.SoT.HasValue()) f2.SoT = f1.SoT;
			if (((f1.DoT < f2.DoT) && f1.DoT.HasValue()) || !f2.DoT.HasValue()) f2.DoT = f1.DoT;
			if (((f1.TAS < f2.TAS) && f1.TAS.HasValue()) || !f2.TAS.HasValue()) f2.TAS = f1.TAS;
			if (((f1.GND < f2.GND) && f1.GND.HasValue()) || !f2.GND.HasValue()) f2.GND = f1.GND;
			if (((f1.WX < f2.WX) && f1.WX.HasValue()) || !f2.WX.HasValue()) f2.WX = f1.WX;
			if (((f1.WY < f2.WY) && f1.WY.HasValue()) || !f2.WY.HasValue()) f2.WY = f1.WY;
			if (((f1.NET < f2.NET) && f1.NET.HasValue()) || !f2.NET.HasValue()) f2.NET = f1.NET;

			return f2;
		}
		/// <summary>
		/// Mirror of GetMin that keeps the larger value of each field.
		/// </summary>
		public static IFixUtc GetMax(IFixCU f1, IFixCU f2)
		{
			if (!f1.Status.Contains(FixMode.Bad))
			{
				if (f1.Latitude > f2.Latitude) f2.Latitude = f1.Latitude;
				if (f1.Longitude > f2.Longitude) f2.Longitude = f1.Longitude;
				if (((f1.GA > f2.GA) && f1.GA.HasValue()) || !f2.GA.HasValue()) f2.GA = f1.GA;
				if (((f1.GSP > f2.GSP) && f1.GSP.HasValue()) || !f2.GSP.HasValue()) f2.GSP = f1.GSP;
			}
			if (((f1.Altitude > f2.Altitude) && f1.Altitude.HasValue()) || !f2.Altitude.HasValue()) f2.Altitude = f1.Altitude;
			if (((f1.VAR > f2.VAR) && f1.VAR.HasValue()) || !f2.VAR.HasValue()) f2.VAR = f1.VAR;
			if (((f1.FXA > f2.FXA) && f1.FXA.HasValue()) || !f2.FXA.HasValue()) f2.FXA = f1.FXA;
			if (((f1.ENL > f2.ENL) && f1.ENL.HasValue()) || !f2.ENL.HasValue()) f2.ENL = f1.ENL;
			if (((f1.UtcTime > f2.UtcTime) && f1.UtcTime.HasValue()) || !f2.UtcTime.HasValue()) f2.UtcTime = f1.UtcTime;
			if (((f1.SoT > f2.SoT) && f1.SoT.HasValue()) || !f2.SoT.HasValue()) f2.SoT = f1.SoT;
			if (((f1.DoT > f2.DoT) && f1.DoT.HasValue()) || !f2.DoT.HasValue()) f2.DoT = f1.DoT;
			if (((f1.TAS > f2.TAS) && f1.TAS.HasValue()) || !f2.TAS.HasValue()) f2.TAS = f1.TAS;
			if (((f1.GND > f2.GND) && f1.GND.HasValue()) || !f2.GND.HasValue()) f2.GND = f1.GND;
			if (((f1.WX > f2.WX) && f1.WX.HasValue()) || !f2.WX.HasValue()) f2.WX = f1.WX;
			if (((f1.WY > f2.WY) && f1.WY.HasValue()) || !f2.WY.HasValue()) f2.WY = f1.WY;
			if (((f1.NET > f2.NET) && f1.NET.HasValue()) || !f2.NET.HasValue()) f2.NET = f1.NET;

			return f2;
		}

		/// <summary>
		/// Course normalised into [0, 2π).
		/// </summary>
		public static double ModCrs(double x)
		{
			return Modul(x, 2 * Math.PI);
		}

		/// <summary>
		/// Longitude normalised into [−π, π).
		/// </summary>
		public static double ModLon(double x)
		{
			return Modul(x + Math.PI, 2 * Math.PI) - Math.PI;
		}

		/// <summary>
		/// Shifts the value into [−π/2, 3π/2). It does not fold latitudes that pass a pole.
		/// </summary>
		public static double ModLat(double x)
		{
			return Modul(x + Math.PI / 2, 2 * Math.PI) - Math.PI / 2;
		}

		/// <summary>
		/// Floored modulo whose result takes the sign of y: Modul(−1, 2π) = 2π − 1 ≈ 5.283, where %
		/// would give −1.
		/// </summary>
		public static double Modul(double x, double y)
		{
			return x - y * Math.Floor(x / y);
		}

		/// <summary>
		/// Ramp from 0 to 255: rises over [0, 1/6), holds 255 until 0.5, falls to 0 at 2/3, then
		/// stays 0. Example: 0.1 gives 153. Values above 1 keep only their fraction, exactly 1
		/// gives 0, and negative values clamp to 0.
		/// </summary>
		public static double Cycle(double x)
		{
			if (x > 1.0) x = x - Math.Floor(x);

			if (x < 1.0 / 6)
				x = 1530.0 * x;
			else if (x < 0.5)
				x = 255.0;
			else if (x < 2.0 / 3)
				x = 1020.0 - 1530.0 * x;
			else
				x = 0.0;

			if (x > 255.0) x = 255.0;
			if (x < 0.0) x = 0.0;

			return Math.Round(x);

		}

		/// <summary>
		/// k = −1 gives sunrise and k = 1 sunset, in seconds counted from midnight at the zero
		/// meridian. lat and lon are in radians, east positive. u is the equation of time (minutes
		/// × 60), and p is the solar declination from a Fourier series. su is the cosine of the
		/// hour angle for a 90.8333° zenith. |su| ≥ 1 means no rise or set that day and returns −1.
		/// </summary>
		public static int Sun(double lat, double lon, DateTime Dte, int k)
		{
			double z, d, u;
			int i;
			double a, su, p;

			i = Globals.DayOfTheYear(Dte) + 1;
			z = 2 * Math.PI * (i - 81) / 364.0d;
			u = (9.870 * Math.Sin(2.0 * z) - 7.530 * Math.Cos(z) - 1.50 * Math.Sin(z)) * 60.0d;
			a = i / 365.25 * 2.0 * Math.PI;
			p = .006918 - .399912 * Math.Cos(a) + .070257 * Math.Sin(a) - .006758 * Math.Cos(2.0 * a)
			  + .000907 * Math.Sin(2.0 * a) - .002697 * Math.Cos(3.0 * a) + .00148 * Math.Sin(3.0 * a);
			su = -Math.Tan(p) * Math.Tan(lat) + Math.Cos(Globals.DegreeToRadian(90.833333333)) / (Math.Cos(lat) * Math.Cos(p));
			if (Math.Abs(su) < 1)
			{
				d = 43200.0 * (Math.PI + k * Math.Acos(su) - lon) / Math.PI - u;
				return (int)(Math.Round(d));
			}
			else return -1;
		}

		/// <summary>
		/// The arguments are unboxed as int and cast to UInt16. In the default unchecked context a
		/// negative difference such as −3 is stored as 65533, and casting back to short in
		/// DotProduct or CrossProduct recovers −3, as long as differences stay within short range.
		/// </summary>
		public static Vm2.IsoData NewIsoData(Object x, Object y)
		{
			Vm2.IsoData result = new Vm2.IsoData();
			result.x = (UInt16)(int)x;
			result.y = (UInt16)(int)y;
			return result;
		}

		public static int Sunrise(double lat, double lon, DateTime Dte)
		{
			return Globals.Sun(lat, lon, Dte, -1);
		}
		public static int Sunset(double lat, double lon, DateTime Dte)
		{
			return Globals.Sun(lat, lon, Dte, 1);
		}

		public static FlightType TypeOfFlight(System.IO.Stream stream)
		{

			if (!(stream is FileStream)) return FlightType.Bad;
			string ext = (stream as FileStream).Name.Substring((stream as FileStream).Name.Length - 4);
			switch (ext.ToLower())
			{
				case ".igc":
					return FlightType.IGC;
				case ".trk":
					return FlightType.GarminTrk;
				default:
					return FlightType.Bad;

			}
		}

		/// <summary>
		/// Zero-based: 1 January gives 0, one less than DateTime.DayOfYear.
		/// </summary>
		public static int DayOfTheYear(DateTime DateAndTime)
		{
			var firstOfTheYear = new DateTime(DateAndTime.Year, 1, 1);
			var days = DateAndTime - firstOfTheYear;
			return days.Days;
		}

		/// <summary>
		/// Even-odd ray-crossing test over vertices startIndex..endIndex inclusive. Starting
		/// oldPoint at the last vertex adds the closing edge. Fewer than three vertices gives
		/// false. The x test is half-open, so a vertex lying on the ray is counted once, and the
		/// slope comparison is cross-multiplied to avoid division.
		/// </summary>
		public static bool PointInPolygon(Vm2.IsoData p, Vm2.IsoData[] polygons, int startIndex, int endIndex)
		{
			bool inside = false;
			Vm2.IsoData p1, p2;
			if ((endIndex - startIndex) < 2) return inside;

			Vm2.IsoData oldPoint;
			oldPoint = new Vm2.IsoData();
			oldPoint.x = polygons[endIndex].x;
			oldPoint.y = polygons[endIndex].y;

			for (int i = startIndex; i <= endIndex; i++)
			{
				Vm2.IsoData newPoint;
				newPoint = new Vm2.IsoData();
				newPoint.x = polygons[i].x;
				newPoint.y = polygons[i].y;
				if (newPoint.x > oldPoint.x)
				{
					p1 = oldPoint;
					p2 = newPoint;
				}
				else
				{
					p1 = newPoint;
					p2 = oldPoint;
				}

				if ((newPoint.x < p.x) == (p.x <= oldPoint.x) && /* edge "open" at one end */
					((p.y - p1.y) * (p2.x - p1.x))
				  < ((p2.y - p1.y) * (p.x - p1.x)))
				{
					inside = !inside;
				}
				oldPoint = newPoint;
			}

			return inside;
		}
		/// <summary>
		/// A positive result means C lies beyond B in the direction of AB. LinePointDistance uses
		/// this to decide whether the foot of the perpendicular falls off the segment.
		/// </summary>
		public static int DotProduct(Vm2.IsoData A, Vm2.IsoData B, Vm2.IsoData C)
		{
			Vm2.IsoData AB = NewIsoData((B.x - A.x), (B.y - A.y));     // compute the edge from A to B
			Vm2.IsoData BC = NewIsoData((C.x - B.x), (C.y - B.y));	   // compute the edge from B to C

			return (short)AB.x * (short)BC.x
				  + (short)AB.y * (short)BC.y;	// dot product AB * BC
		}

		/// <summary>
		/// Twice the signed area of triangle ABC. Divided by |AB| it gives the perpendicular
		/// distance of C from line AB.
		/// </summary>
		public static int CrossProduct(Vm2.IsoData A, Vm2.IsoData B, Vm2.IsoData C)
		{
			Vm2.IsoData AB = NewIsoData((B.x - A.x), (B.y - A.y));     // compute the edge from A to B
			Vm2.IsoData AC = NewIsoData((C.x - A.x), (C.y - A.y));     // compute the edge from A to C
			return (short)AB.x * (short)AC.y
				- (short)AB.y * (short)AC.x;		// cross product AB * AC
		}

		public static double Distance(Vm2.IsoData A, Vm2.IsoData B)
		{
			int d1 = A.x - B.x;
			int d2 = A.y - B.y;
			// Squares are computed as long so large coordinate differences do not overflow int.
			return Math.Sqrt(((long)d1 * d1) + ((long)d2 * d2));
		}

		/// <summary>
		/// Distance from C to line AB, or to segment AB when isSegment is set, where an end point
		/// is used if the projection falls outside. Example: A(0,0), B(10,0), C(5,3) gives cross 30
		/// / 10 = 3, and both dot products are negative, so the result is 3. If A equals B, the
		/// distance from A to C is returned.
		/// </summary>
		public static double LinePointDistance(Vm2.IsoData A, Vm2.IsoData B, Vm2.IsoData C, bool isSegment)
		{
			double dist = Distance(A, B);
			if (dist > 0)
			{
				// line separation
				double distance = CrossProduct(A, B, C) / dist;

				if (isSegment)
				{
					// projection falls on segment
					bool cross1 = DotProduct(A, B, C) > 0;
					if (cross1)
						return Distance(B, C);

					bool cross2 = DotProduct(B, A, C) > 0;
					if (cross2)
						return Distance(A, C);
				}
				return Math.Abs(distance);

			}
			return Distance(A, C);
		}

		/// <summary>
		/// Tests only the single segment joining Container[startIndex] and Container[endIndex],
		/// with a strict "less than Threshold".
		/// </summary>
		public static bool PointOnPolyline(Vm2.IsoData point, Vm2.IsoData[] Container, int startIndex, int endIndex, double Threshold)
		{

			// the point lays on the border
			return LinePointDistance(Container[startIndex], Container[endIndex], point, true) < Threshold;
		}

		public static string IncludeTrailingBackslash(string path)
		{
			if (!path.EndsWith("\\"))
			{
				path += "\\";
			}
			return path;
		}
		public static string IncludeTrailingSlash(string path)
		{
			if (!path.EndsWith("/"))
			{
				path += "/";
			}
			return path;
		}
		public static string ExcludeTrailingBackslash(string path)
		{
			if (path.EndsWith("\\"))
			{
				path = path.Substring(0, path.Length - 1);
			}
			return path;
		}

		/// <summary>
		/// Fields are read in exactly this order and width, and that order is the header layout;
		/// reordering them changes which bytes land in which field. The stream is left positioned
		/// just after the header.
		/// </summary>
		public static Vm2.VM2Header ReadVM2Header(Stream stream)
		{

			BinaryReader BFile = new BinaryReader(stream);

			Vm2.VM2Header Hdr = new Vm2.VM2Header();
			Hdr.Ident = BFile.ReadBytes(4);
			Hdr.Title = new string(BFile.ReadChars(128));
			Hdr.HdrItems = BFile.ReadInt32();
			Hdr.MaxPts = BFile.ReadInt32();
			Hdr.MaxSkip = BFile.ReadInt32();
			Hdr.MaxSize = BFile.ReadInt32();
			Hdr.Left = BFile.ReadSingle();
			Hdr.Top = BFile.ReadSingle();
			Hdr.Right = BFile.ReadSingle();
			Hdr.Bottom = BFile.ReadSingle();
			Hdr.SizeOfPoint = BFile.ReadInt32();
			Hdr.SizeOfItem = BFile.ReadInt32();
			Hdr.Iso300 = BFile.ReadInt32();
			Hdr.Iso100 = BFile.ReadInt32();
			Hdr.Iso50 = BFile.ReadInt32();
			Hdr.WrcrData = BFile.ReadInt32();
			Hdr.AltData = BFile.ReadInt32();
			Hdr.LoLaScale = BFile.ReadDouble();
			Hdr.LoWidth = BFile.ReadDouble();
			Hdr.LaHeight = BFile.ReadDouble();
			Hdr.Compress = BFile.ReadByte();
			Hdr.dx = BFile.ReadDouble();
			Hdr.dy = BFile.ReadDouble();
			Hdr.RowSize = BFile.ReadInt32();
			Hdr.AltSize = BFile.ReadInt32();

			return Hdr;

		}

		/// <summary>
		/// Reads one record of SizeOfItem bytes and decodes it with BitConverter. Index fields
		/// below −1 get Int32.MaxValue added, while −1 is left as is. An 88-byte record ends after
		/// SizeAlt and marks the later index fields −1. Otherwise seven more pairs follow (144
		/// bytes), plus two more pairs when SizeOfItem is 160.
		/// </summary>
		public static Vm2.VM2ItemRecord ReadVM2ItemDataRecord(Stream stream, int SizeOfItem)
		{

			byte[] bArray = new byte[SizeOfItem];

			int index = 0;
			Vm2.VM2ItemRecord Item;
			Item = new Vm2.VM2ItemRecord();
			stream.Read(bArray, 0, SizeOfItem);


			Item.RefLo = BitConverter.ToDouble(bArray, index); index += 8;
			Item.RefLa = BitConverter.ToDouble(bArray, index); index += 8;
			Item.IndIso300 = BitConverter.ToInt32(bArray, index); index += 4;
			Item.SizeIso300 = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndIso100 = BitConverter.ToInt32(bArray, index); index += 4;
			Item.SizeIso100 = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndIso50 = BitConverter.ToInt32(bArray, index); index += 4;
			Item.SizeIso50 = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndWater = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndWater < -1) Item.IndWater += Int32.MaxValue;
			Item.SizeWater = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndRoad = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndRoad < -1) Item.IndRoad += Int32.MaxValue;
			Item.SizeRoad = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndRail = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndRail < -1) Item.IndRail += Int32.MaxValue;
			Item.SizeRail = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndTown = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndTown < -1) Item.IndTown += Int32.MaxValue;
			Item.SizeTown = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndNames = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndNames < -1) Item.IndNames += Int32.MaxValue;
			Item.SizeNames = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndAlt = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndAlt < -1) Item.IndAlt += Int32.MaxValue;
			Item.SizeAlt = BitConverter.ToInt32(bArray, index); index += 4;

			if (index == SizeOfItem)
			{
				Item.IndForest = Item.IndFlatland = Item.IndMinorWater = Item.IndMinorRoad
					= Item.IndPower = Item.IndGlacier = Item.IndTrack = -1;
				return Item;
			}


			Item.IndForest = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndForest < -1) Item.IndForest += Int32.MaxValue;
			Item.SizeForest = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndFlatland = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndFlatland < -1) Item.IndFlatland += Int32.MaxValue;
			Item.SizeFlatland = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndMinorWater = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndMinorWater < -1) Item.IndMinorWater += Int32.MaxValue;
			Item.SizeMinorWater = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndMinorRoad = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndMinorRoad < -1) Item.IndMinorRoad += Int32.MaxValue;
			Item.SizeMinorRoad = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndPower = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndPower < -1) Item.IndPower += Int32.MaxValue;
			Item.SizePower = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndGlacier = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndGlacier < -1) Item.IndGlacier += Int32.MaxValue;
			Item.SizeGlacier = BitConverter.ToInt32(bArray, index); index += 4;
			Item.IndTrack = BitConverter.ToInt32(bArray, index); index += 4;
			if (Item.IndTrack < -1) Item.IndTrack += Int32.MaxValue;
			Item.SizeTrack = BitConverter.ToInt32(bArray, index); index += 4;

			// added in VERSION 5 SizeOfItem = 160;
			if (SizeOfItem == 160)
			{
				Item.IndMinorForest = BitConverter.ToInt32(bArray, index); index += 4;
				if (Item.IndMinorForest < -1) Item.IndMinorForest += Int32.MaxValue;
				Item.SizeMinorForest = BitConverter.ToInt32(bArray, index); index += 4;
				Item.IndMinorFlatland = BitConverter.ToInt32(bArray, index); index += 4;
				if (Item.IndMinorFlatland < -1) Item.IndMinorFlatland += Int32.MaxValue;
				Item.SizeMinorFlatland = BitConverter.ToInt32(bArray, index); index += 4;
			}
			return Item;
		}


		public static void DoNothing()
		{
		}


		public static string IncludeLeadingHttpTrailingSlash(string URL)
		{
			if (!URL.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) && !URL.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
			{
				URL = "http://" + URL;
			}
			if (!URL.EndsWith("/"))
			{
				URL += "/";
			}
			return URL;
		}


		public static byte[] acsGray = new byte[]
		{255,247,239,0, 250,242,235,0, 245,237,230,0, 240,232,225,0, 235,227,220,0, 229,222,215,0, 224,217,210,0, 219,212,205,0, 214,207,200,0, 209,202,196,0, 203,197,191,0, 198,192,186,0,
		 193,187,181,0, 188,182,176,0, 183,177,171,0, 177,172,166,0, 172,167,161,0, 167,162,157,0, 162,157,152,0, 157,152,147,0, 151,147,142,0, 146,142,137,0, 141,137,132,0, 136,132,127,0,
		 131,127,122,0, 125,121,118,0, 120,116,113,0, 115,111,108,0, 110,106,103,0, 105,101,98,0, 99,96,93,0, 94,91,88,0, 89,86,83,0, 84,81,79,0, 79,76,74,0, 73,71,69,0, 68,66,64,0, 63,61,59,0,
		 58,56,54,0, 53,51,49,0, 47,46,44,0, 42,41,40,0, 37,36,35,0, 32,31,30,0, 27,26,25,0, 21,21,20,0, 16,16,15,0, 11,11,10,0, 6,6,5,0, 0,0,0,0};


		public static byte[] acsFlatLand = new byte[]
		{110,149,77,0, 134,166,90,0, 158,184,103,0, 182,201,116,0, 206,219,129,0, 230,237,142,0, 255,255,156,0, 231,217,132,0, 207,180,108,0, 183,143,84,0, 159,106,60,0, 162,116,76,0,
		 166,126,92,0, 169,134,108,0, 173,147,125,0, 176,157,141,0, 180,167,158,0, 187,188,191,0, 188,189,192,0, 190,191,194,0, 192,192,195,0, 193,194,197,0, 195,196,198,0, 197,197,200,0, 198,199,201,0, 200,201,203,0,
		 202,202,205,0, 203,204,206,0, 205,206,208,0, 207,207,209,0, 208,209,211,0, 210,211,212,0, 212,212,214,0, 214,214,216,0, 215,216,217,0, 217,217,219,0, 219,219,220,0, 220,221,222,0, 222,222,223,0,
		 224,224,225,0, 225,226,226,0, 227,227,228,0, 229,229,230,0, 230,231,231,0, 232,232,233,0, 234,234,234,0, 235,236,236,0, 237,237,237,0, 239,239,239,0, 241,241,241,0};


		public static byte[] acsMountain = new byte[]
		{91,113,85,0, 100,131,81,0, 110,149,77,0, 134,166,90,0, 158,184,103,0, 182,201,116,0, 206,219,129,0, 230,237,142,0, 255,255,156,0, 243,236,144,0, 231,217,132,0, 219,198,120,0, 207,180,108,0, 195,161,96,0, 183,143,84,0,
		 171,124,72,0, 159,106,60,0, 162,116,76,0, 166,126,92,0, 169,136,108,0, 173,147,125,0, 176,157,141,0, 180,167,158,0, 183,177,174,0, 187,188,191,0, 196,196,198,0, 205,205,205,0, 212,212,212,0, 220,220,220,0,
		 221,221,221,0, 222,222,222,0, 223,223,223,0, 224,224,224,0, 225,225,225,0, 226,226,226,0, 227,227,227,0, 228,228,228,0, 229,229,229,0, 230,230,230,0, 231,231,231,0, 232,232,232,0, 233,233,233,0, 234,234,234,0,
		 235,235,235,0, 236,236,236,0, 237,237,237,0, 238,238,238,0, 239,239,239,0, 240,240,240,0, 241,241,241,0};


		public static byte[] acsPocket = new byte[]
		{110,192,171,0, 128,199,173,0, 146,207,176,0, 164,215,178,0, 182,223,181,0, 200,231,184,0, 218,239,186,0, 236,247,189,0, 255,255,192,0, 250,244,184,0, 245,233,176,0, 240,222,167,0, 235,211,159,0, 230,200,150,0,
		 225,188,142,0, 220,177,133,0, 215,166,125,0, 210,155,116,0, 205,144,108,0, 199,132,99,0, 202,143,113,0, 206,154,128,0, 210,165,143,0, 213,176,158,0, 217,187,172,0, 221,198,187,0, 224,209,202,0, 228,220,217,0,
		 232,232,232,0, 230,230,233,0, 228,228,234,0, 226,226,235,0, 224,224,236,0, 221,221,237,0, 219,219,238,0, 217,217,239,0, 215,215,240,0, 212,212,241,0, 210,210,242,0, 208,208,244,0, 206,206,245,0, 203,203,246,0,
		 201,201,247,0, 199,199,248,0, 197,197,249,0, 194,194,250,0, 192,192,251,0, 190,190,252,0, 188,188,253,0, 185,185,255,0};


		public static byte[] acsHighContrast = new byte[]
		{255,247,239,0, 204,223,192,0, 153,199,144,0, 102,175,96,0, 51,151,48,0, 0,127,0,0, 85,169,0,0, 127,191,0,0, 170,212,0,0, 212,233,0,0, 255,255,0,0, 240,224,0,0, 224,192,0,0, 208,160,0,0,
		192,128,0,0, 176,96,0,0, 160,64,0,0, 144,32,0,0, 128,0,0,0, 137,19,19,0, 147,39,39,0, 157,58,58,0, 167,78,78,0, 176,98,98,0, 186,117,117,0, 196,137,137,0, 206,156,156,0,
		215,176,176,0, 225,196,196,0, 235,215,215,0, 245,235,235,0, 255,255,255,0, 250,252,255,0, 245,248,254,0, 239,245,253,0, 234,241,252,0, 229,238,251,0, 223,234,250,0, 218,231,249,0,
		213,227,248,0, 207,223,247,0, 202,220,247,0, 197,216,246,0, 191,213,245,0, 186,209,244,0, 181,206,243,0, 175,202,242,0, 170,199,241,0, 165,195,240,0, 159,191,239,0};


		public static byte[] acsZebra = new byte[]
		{110,192,171,0, 84,180,143,0, 146,207,176,0, 119,196,140,0, 182,223,181,0, 164,215,136,0, 218,239,186,0, 211,228,143,0, 255,255,192,0, 234,224,136,0, 245,233,176,0, 231,202,114,0, 235,211,159,0, 218,173,99,0,
		 225,188,142,0, 206,145,83,0, 215,166,125,0, 192,118,63,0, 205,144,108,0, 172,98,62,0, 202,141,113,0, 185,102,70,0, 206,153,138,0, 189,114,91,0, 210,165,143,0, 194,132,114,0, 217,182,172,0, 199,154,141,0,
		 223,207,202,0, 198,181,174,0, 232,232,232,0, 191,191,198,0, 228,228,234,0, 196,196,215,0, 231,231,239,0, 196,196,219,0, 224,224,236,0, 186,186,218,0, 219,219,238,0, 173,173,220,0, 215,215,240,0, 164,164,223,0,
		 210,210,242,0, 149,149,230,0, 206,206,245,0, 146,146,237,0, 201,201,247,0, 137,137,241,0, 197,197,249,0, 130,130,244,0};

		public static byte[] acsZebraPda = new byte[]
		{255,255,255,0, 225,247,236,0, 255,255,255,0, 153,225,189,0, 191,238,215,0, 153,225,189,0, 255,255,208,0, 255,255,121,0, 255,255,208,0, 255,255,121,0, 219,172,94,0, 231,201,152,0, 219,172,94,0, 231,201,152,0,
		 219,172,94,0, 194,123,71,0, 213,157,117,0, 194,123,71,0, 213,157,117,0, 194,123,71,0, 213,157,117,0, 225,185,185,0, 213,155,155,0, 225,185,185,0, 213,155,155,0, 225,185,185,0, 213,155,155,0, 234,213,213,0,
		 241,226,226,0, 234,213,213,0, 241,226,226,0, 235,211,211,0, 241,226,226,0, 235,211,211,0, 255,255,255,0, 239,239,239,0, 255,255,255,0, 239,239,239,0, 255,255,255,0, 239,239,239,0, 255,255,255,0, 203,203,250,0,
		 222,222,252,0, 203,203,250,0, 222,222,252,0, 203,203,250,0, 222,222,252,0, 203,203,250,0, 222,222,252,0, 203,203,250,0};
	}
}
