/*
 * Static helpers with no shared state apart from the public countries array. They format radian
 * latitudes and longitudes as text, rewrite OpenAir-style coordinates as colon-separated degrees,
 * minutes and seconds, strip characters from text, and quote or unquote strings by doubling the
 * quote character. They also split comma lists without breaking quoted commas, read enum
 * Description attributes, and look countries up by code or name. The coordinate rewrite is a
 * chain: the format is detected, the separators are swapped for °, ' and a leading letter, the
 * string goes through LatLonFormatToDegreesMinutesSeconds, and the marks are turned back into
 * colons.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace SeeYouStructure
{
	public class Tools
	{
		/// <summary>
		/// Row of the countries table. GetCountryFullName matches on Code and GetCountryAbbrev on
		/// FullName, both ignoring case, and the two-argument constructor leaves Continent null.
		/// </summary>
		public class Country
		{
			#region Members
			public string Code { get; set; }
			public string FullName { get; set; }
			public string Continent { get; set; }
			#endregion

			#region Constructor
			public Country(string code, string fullName)
			{
				Code = code;
				FullName = fullName;
			}

			public Country(string code, string fullName, string continent)
			{
				Code = code;
				FullName = fullName;
				Continent = continent;
			}
			#endregion
		}

		// doubles are equal if they are within 11 decimals.
		public static bool IsEqualDouble(double a, double b)
		{
			// The tolerance of 1e-11 is absolute, not relative, so values of large magnitude are
			// compared almost exactly. Any NaN argument gives false.
			return (Math.Abs(a - b) < 0.00000000001);
		}

		/// <summary>
		/// The value is rounded to a whole integer and made positive before any layout is cut from
		/// it, so the sign survives only as the letter and zero prints as N. Math.Round here rounds
		/// midpoints to even, and degrees print with two digits.
		/// </summary>
		public static string LatitudeToString(double latitude, LatLonFormat format)
		{
			String NS;
			if (latitude < 0)  // N/S
				NS = "S";
			else
				NS = "N";

			// latitude is in rad, convert to 1/1000 minutes (from 0 - 90 degrees)
			int deg_min = (int)(Math.Abs(Math.Round(latitude * Globals.RAD2DEG * (60.0 * 1000.0))));

			// Worked example for 50.5 degrees: deg_min is 3,030,000, printed as N50.5000° in
			// decimal degrees, N50°30.000' in degrees and decimal minutes, and N50°30'00" in
			// degrees, minutes and seconds.
			switch (format)
			{
				case LatLonFormat.DecimalDegrees:
					return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:00.0000}°", NS, (double)deg_min / (60 * 1000));
				case LatLonFormat.DegreesDecimalMinutes:
						int deg = deg_min / (60 * 1000);
						// The remainder after whole degrees is counted in thousandths of a minute,
						// so dividing by 1000.0 gives minutes with three decimals.
						return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:00}°{2:00.000}'", NS, deg, (double)(deg_min - deg * (60 * 1000)) / 1000.0);
				case LatLonFormat.DegreesMinutesSeconds:
						 deg = deg_min / (60 * 1000);
						int minutes = (deg_min - (deg * 60 * 1000)) / 1000;
						// One thousandth of a minute is 0.06 s, so the remainder times 6/100 gives
						// seconds. Integer division truncates: a remainder of 517 gives 3102/100 =
						// 31.
						int seconds = (deg_min - (deg * 60 * 1000) - (minutes * 1000)) * 6 / 100;
						return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:00}°{2:00}'{3:00}\"", NS, deg, minutes, seconds);
				// Any other format value falls back to the degrees and decimal minutes layout.
				default:
					deg = deg_min / (60 * 1000);
					return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:00}°{2:00.000}'", NS, deg, (double)(deg_min - deg * (60 * 1000)) / 1000.0);

			}
		}

		/// <summary>
		/// Uses the same scheme as LatitudeToString but with E or W and three-digit degrees, so
		/// 8.25 degrees east gives 495,000 and prints as E008°15.000' in the default layout. Up to
		/// 180 degrees the integer stays at or below 10.8 million, well inside int.
		/// </summary>
		public static string LongitudeToString(double longitude, LatLonFormat format)
		{
			String EW;
			if (longitude < 0)  // E/W
				EW = "W";
			else
				EW = "E";

			// longitude is in rad, convert to 1/1000 minutes (from 0 - 180 degrees)
			int deg_min = (int)(Math.Abs(Math.Round(longitude * Globals.RAD2DEG * (60.0 * 1000))));

			switch (format)
			{
				case LatLonFormat.DecimalDegrees:
					return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:000.0000}°", EW, (double)deg_min / (60 * 1000));
				case LatLonFormat.DegreesDecimalMinutes:
					int deg = deg_min / (60 * 1000);
					return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:000}°{2:00.000}'", EW, deg, (double)(deg_min - deg * (60 * 1000)) / 1000.0);
				case LatLonFormat.DegreesMinutesSeconds:
					deg = deg_min / (60 * 1000);
					int minutes = (deg_min - (deg * 60 * 1000)) / 1000;
					int seconds = (deg_min - (deg * 60 * 1000) - (minutes * 1000)) * 6 / 100;
					return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:000}°{2:00}'{3:00}\"", EW, deg, minutes, seconds);
				default:
					deg = deg_min / (60 * 1000);
					return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}{1:000}°{2:00.000}'", EW, deg, (double)(deg_min - deg * (60 * 1000)) / 1000.0);
			}
		}

		/// <summary>
		/// Classifies coordinate text by its separators. A colon and a dot together mean degrees
		/// and decimal minutes (50:10.350), and a dot alone means decimal degrees (50.1710264).
		/// Anything else, including text with no separator, is treated as degrees, minutes and
		/// seconds (50:10:21). A null str throws.
		/// </summary>
		private static LatLonFormat DetectOpenAirLatLonFormat(string str)
		{
			if ((str.Contains(':')) && (str.Contains('.'))) return LatLonFormat.DegreesDecimalMinutes;
			if (str.Contains('.')) return LatLonFormat.DecimalDegrees;
			return LatLonFormat.DegreesMinutesSeconds;
		}

		/// <summary>
		/// The converter it calls treats the first character as the hemisphere letter and drops it
		/// from the degrees. So this method prefixes 'N', swaps the colons for the ° and ' marks
		/// that method splits on, and afterwards removes the letter again and turns the marks back
		/// into colons.
		/// </summary>
		public static string ConvertToOpenAirFormatLatLonDegreesMinutesSeconds(string str)
		{
			var detectedLatLonFormat = Tools.DetectOpenAirLatLonFormat(str);
			switch (detectedLatLonFormat)
			{
				case LatLonFormat.DegreesDecimalMinutes:
					// Only the degree mark is needed here: 50:10.350 becomes 50°10.350, which the
					// converter splits on ° and the dot.
					str = str.Replace(':', '°');
					break;
				case LatLonFormat.DegreesMinutesSeconds:
					// The first colon becomes ° and the second ', so 50:10:21 becomes 50°10'21.
					// With fewer than two colons, IndexOf returns -1 and Remove throws
					// ArgumentOutOfRangeException.
					int i = str.IndexOf(':');
					str = str.Remove(i, 1);
					str = str.Insert(i, "°");
					i = str.IndexOf(':');
					str = str.Remove(i, 1);
					str = str.Insert(i, "'");
					break;
				// Decimal degrees pass through unchanged; the converter splits them on the dot.
				case LatLonFormat.DecimalDegrees:
					break;
			}
			// Worked example: 50:10.350 comes back from the converter as N50°10'21" and leaves as
			// 50:10:21. A degrees, minutes and seconds input of 50:10:21 comes back as N50°10'21
			// and also leaves as 50:10:21. If the converter returns null, the chained Remove
			// throws NullReferenceException.
			return LatLonFormatToDegreesMinutesSeconds(detectedLatLonFormat, 'N' + str).Remove(0, 1).Replace('°', ':').Replace('\'', ':').Replace("\"", String.Empty);
		}
		/// <summary>
		/// DegreesDecimalMinutes e.g. N5010.350
		/// DegreesMinutesSeconds e.g. N5010350
		/// Float e.g. N50.1710264
		/// </summary>
		public static string LatLonFormatToDegreesMinutesSeconds(LatLonFormat latLonFormat, string str)
		{
			// A decimal comma is turned into a dot before any splitting. In both converting
			// branches the first character is taken as the hemisphere letter: it is cut from the
			// degrees and copied to the front of the result.
			str = str.Replace(',', '.');
			switch (latLonFormat)
			{
				// N5010350
				case LatLonFormat.DegreesMinutesSeconds:
					return str;
				// N5010.350
				case LatLonFormat.DegreesDecimalMinutes:
					{
						// For N50°10.350 the split gives the pieces N50, 10 and 350. A string
						// without both ° and a dot leaves fewer than three pieces, and the
						// indexing below throws IndexOutOfRangeException.
						string[] dm = str.Split(new char[] { '°', '.' });
						string degrees = dm[0].Remove(0, 1);
						string minutes = dm[1];
						// The last character of the third piece is dropped before it is read as a
						// fraction of a minute, so 350 is read as 0.35. Times 60 that is 21
						// seconds after rounding, and a piece that does not parse makes the method
						// return null.
						string seconds = "0." + dm[2].Remove(dm[2].Length - 1);
						double iseconds;
						if (Double.TryParse(seconds, NumberStyles.Any, CultureInfo.InvariantCulture, out iseconds))
						{
							iseconds = iseconds * 60;
							seconds = Math.Round(iseconds).ToString(CultureInfo.InvariantCulture);
						}
						else
							return null;

						// Minutes are copied as text, not reformatted, giving for example
						// N50°10'21".
						return str.Substring(0, 1) + degrees + "°" + minutes + "'" + seconds + "\"";
					}
				// N50.1710264
				case LatLonFormat.DecimalDegrees:
					{
						// For N50.1710264 the part before the first dot gives degrees 50. The part
						// after it becomes the fraction 0.1710264, with its last character dropped
						// when it contains a ° mark, and text with no dot throws at the [1] index.
						string degrees = (str.Split(new char[] { '.' })[0]).Remove(0, 1);

						string fraction;
						if (((str.Split(new char[] { '.' })[1]).Contains<char>('°')))
							fraction = "0." + (str.Split(new char[] { '.' })[1]).Remove((str.Split(new char[] { '.' })[1]).Length - 1);
						else
							fraction = "0." + (str.Split(new char[] { '.' })[1]);

						string minutes = null;
						// Keeps only digits and dots, discarding any other marks left in the
						// fraction before parsing.
						fraction = Regex.Replace(fraction, @"[^\d.]", string.Empty);
						double ifraction;
						if (Double.TryParse(fraction, NumberStyles.Any, CultureInfo.InvariantCulture, out ifraction))
						{
							ifraction = ifraction * 60;
							// 0.1710264 × 60 = 10.261584 minutes. It is rounded to two decimals
							// (10.26), and the integer part 10 becomes the minutes. Rounding
							// happens before the split, so 10.996 becomes 11.00 and carries into
							// the minutes.
							minutes = String.Format(CultureInfo.InvariantCulture, "{0:0.00}", ifraction).Split(new char[] { '.' })[0];
						}
						else
							return null;

						// The two rounded decimals (26) are read as 0.26 of a minute, so seconds
						// move only in 0.6-second steps. 0.26 × 60 = 15.6 rounds to 16, giving
						// N50°10'16". The largest value, 0.99, gives 59.4, which rounds to 59.
						string seconds = "0." + String.Format(CultureInfo.InvariantCulture, "{0:0.00}", ifraction).Split(new char[] { '.' })[1];
						if (Double.TryParse(seconds, NumberStyles.Any, CultureInfo.InvariantCulture, out ifraction))
						{
							ifraction = ifraction * 60;
							seconds = Math.Round(ifraction).ToString(CultureInfo.InvariantCulture);
						}
						else
							return null;

						return str.Substring(0, 1) + degrees + "°" + minutes + "'" + seconds + "\"";
					}
				// Format values without a branch yield null.
				default:
					return null;
			}
		}

		/// <summary>
		/// Keeps the remaining characters in order. For example, "A!B:C" gives ABC when stripColon
		/// is true and AB:C when it is false.
		/// </summary>
		public static string MakeIgcCompliant(string s, bool stripColon)
		{
			for (int i = 0; i < s.Length; i++)
			{
				// Each removal decrements i so the character that slides into position i is
				// checked on the next pass. c keeps the checked character, and the three tests
				// cover disjoint sets of characters, so it is removed at most once.
				char c = s[i];
				if (c < 32 || c > 125) // illegal char, also exclamation dollar asterisk comma backslash ^ and optionally colon
					s = s.Remove(i--, 1);

				switch (c)
				{
					case '!':
					case '$':
					case '*':
					case ',':
					case '\\':
					case '^':
						s = s.Remove(i--, 1);
						break;
				}
				if (stripColon && c == ':')
					s = s.Remove(i--, 1);
			}
			return s;
		}

		// literal "" or string without quotes
		public static string AnsiExtractQuotedStr(string csIn, char chQuote)
		{
			// Undoes AnsiQuotedStr: every doubled chQuote collapses to one, then the first and
			// last characters are cut off whatever they are. With chQuote set to a double quote,
			// "a""b" becomes a"b. The early return compares against two double-quote characters
			// whatever chQuote is. A one-character input makes the second Remove throw
			// ArgumentOutOfRangeException.
			if (csIn == "" || csIn == "\"\"")
				return "";
			// cs is chQuote as a one-character string, and escape_sequence is that character
			// twice.
			var sb = new StringBuilder();

			sb.Append(chQuote);

			var cs = sb.ToString();

			string escape_sequence = cs + chQuote.ToString();

			csIn = csIn.Replace(escape_sequence, cs);

			csIn = csIn.Remove(0, 1);

			csIn = csIn.Remove(csIn.Length - 1, 1);

			return csIn;
		}

		/// <summary>
		/// Doubles every chQuote already in csIn and then wraps it in chQuote, so a"b becomes
		/// "a""b" and AnsiExtractQuotedStr turns it back into a"b. The doubling must come before
		/// the wrap, or the outer quotes would be doubled too.
		/// </summary>
		public static string AnsiQuotedStr(string csIn, char chQuote)
		{
			var sb = new StringBuilder();
			sb.Append(chQuote);
			var cs = sb.ToString();

			string escape_sequence = cs + chQuote.ToString();

			csIn = csIn.Replace(cs, escape_sequence);

			csIn = cs + csIn + cs;

			return csIn;
		}

		// prevents splitting text with comma, e.g. "text with, comma"
		public static string[] SplitEnvelopedString(string s)
		{
			// A comma splits only when an even number of double quotes has been seen since the
			// current field began. Quotes stay in the returned fields and empty fields become
			// empty strings. A trailing comma yields a final empty field, and an empty input
			// yields one empty field.
			List<string> Result = new List<string>();
			int begin, pos, size;
			begin = 0;
			pos = -1;
			size = 0;
			for (int i = 0; i < s.Length; i++)
			{
				// size first counts quote characters; at a splitting comma it is reused as the
				// field length and then reset to zero.
				if (s[i] == '"')
					size++;
				else
					if (s[i] == ',')
					{
						if (size % 2 == 0)
						{
							if (pos != -1)
							{
								size = pos - begin;
							}
							else
							{
								size = i - begin;
							}
							// Worked example with a,"b,c",d: the comma at index 1 cuts a. The
							// comma at index 4 follows one quote and is skipped. The comma at
							// index 7 follows two quotes and cuts Substring(2, 5), which is "b,c",
							// and d is added after the loop.
							if (size > 0)
							{
								Result.Add(s.Substring(begin, size));
							}
							else
							{
								Result.Add("");
							}
							begin = i + 1;
							pos = -1;
							size = 0;
						}
					}
			}

			// The text after the last splitting comma is always added as the final field.
			size = s.Length - begin;
			if (size > 0)
			{
				Result.Add(s.Substring(begin, size));
			}
			else
			{
				Result.Add("");
			}

			return Result.ToArray();
		}

		/// <summary>
		/// The lookup goes through the value's type and its ToString name. A value that is not a
		/// single named member, such as an undefined number or a combination of flags, yields a
		/// name GetField cannot find, and the call on fi then throws NullReferenceException.
		/// </summary>
		public static string GetEnumDescription(Enum value)
		{
			return GetEnumDescription(value.GetType(), value.ToString());
		}

		/// <summary>
		/// Only attributes declared directly on the field are searched, with inherit false. The
		/// name itself is returned when there is none, and a name with no matching public field
		/// leaves fi null and throws.
		/// </summary>
		public static string GetEnumDescription(Type value, string name)
		{
			// Get the memberInfo for given name
			FieldInfo fi = value.GetField(name);
			// Look for the DescriptionAttribute
			DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
			// If we don't have a description, just return the field name
			if (attributes.Length == 0) return name;
			return attributes[0].Description;
		}

		/// <summary>
		/// Lookup table for the two country methods below: two-letter codes, then US state codes,
		/// then an Others entry and one with a null FullName. The order matters for
		/// GetCountryAbbrev, which takes the first match. Georgia appears both as GE and as US-GA
		/// and resolves to GE. The array and its elements are publicly writable.
		/// </summary>
		public static Country[] countries = {
			new Country("AD", "Andorra", "Europe"),
			new Country("AE", "United Arab Emirates", "Asia"),
			new Country("AF", "Afghanistan", "Asia"),
			new Country("AG", "Antigua and Barbuda", "South America"),
			new Country("AI", "Anguilla", "South America"),
			new Country("AL", "Albania", "Europe"),
			new Country("AM", "Armenia", "Asia"),
			new Country("AN", "Netherlands Antilles", "North America"),
			new Country("AO", "Angola", "Africa"),
			new Country("AQ", "Antarctica"),
			new Country("AR", "Argentina", "South America"),
			new Country("AS", "American Samoa"),
			new Country("AT", "Austria", "Europe"),
			new Country("AU", "Australia", "Australia"),
			new Country("AW", "Aruba"),
			new Country("AX", "Aland Islands"),
			new Country("AZ", "Azerbaijan", "Asia"),
			new Country("BA", "Bosnia and Herzegovina", "Europe"),
			new Country("BB", "Barbados"),
			new Country("BD", "Bangladesh", "Asia"),
			new Country("BE", "Belgium", "Europe"),
			new Country("BF", "Burkina Faso", "Africa"),
			new Country("BG", "Bulgaria", "Europe"),
			new Country("BH", "Bahrain", "Asia"),
			new Country("BI", "Burundi", "Africa"),
			new Country("BJ", "Benin"),
			new Country("BL", "Saint Barthélemy"),
			new Country("BM", "Bermuda"),
			new Country("BN", "Brunei Darussalam", "Asia"),
			new Country("BO", "Bolivia", "South America"),
			new Country("BR", "Brazil", "South America"),
			new Country("BS", "Bahamas"),
			new Country("BT", "Bhutan", "Asia"),
			new Country("BV", "Bouvet Island"),
			new Country("BW", "Botswana", "Africa"),
			new Country("BY", "Belarus", "Europe"),
			new Country("BZ", "Belize"),
			new Country("CA", "Canada", "North America"),
			new Country("CC", "Cocos (Keeling) Islands"),
			new Country("CD", "Congo, the Democratic Republic of the"),
			new Country("CF", "Central African Republic", "Africa"),
			new Country("CG", "Congo"),
			new Country("CH", "Switzerland", "Europe"),
			new Country("CI", "Côte d'Ivoire", "Africa"),
			new Country("CK", "Cook Islands"),
			new Country("CL", "Chile", "South America"),
			new Country("CM", "Cameroon", "Africa"),
			new Country("CN", "China", "Asia"),
			new Country("CO", "Colombia", "South America"),
			new Country("CR", "Costa Rica"),
			new Country("CU", "Cuba"),
			new Country("CV", "Cape Verde", "Africa"),
			new Country("CX", "Christmas Island"),
			new Country("CY", "Cyprus", "Europe"),
			new Country("CZ", "Czech Republic", "Europe"),
			new Country("DE", "Germany", "Europe"),
			new Country("DJ", "Djibouti", "Africa"),
			new Country("DK", "Denmark", "Europe"),
			new Country("DM", "Dominica"),
			new Country("DO", "Dominican Republic"),
			new Country("DZ", "Algeria", "Africa"),
			new Country("EC", "Ecuador", "South America"),
			new Country("EE", "Estonia", "Europe"),
			new Country("EG", "Egypt", "Africa"),
			new Country("EH", "Western Sahara", "Africa"),
			new Country("ER", "Eritrea", "Africa"),
			new Country("ES", "Spain", "Europe"),
			new Country("ET", "Ethiopia", "Africa"),
			new Country("FI", "Finland", "Europe"),
			new Country("FJ", "Fiji"),
			new Country("FK", "Falkland Islands (Malvinas)"),
			new Country("FM", "Micronesia, Federated States of"),
			new Country("FO", "Faroe Islands", "Europe"),
			new Country("FR", "France", "Europe"),
			new Country("GA", "Gabon", "Africa"),
			new Country("GD", "Grenada"),
			new Country("GE", "Georgia", "Asia"),
			new Country("GF", "French Guiana", "South America"),
			new Country("GG", "Guernsey"),
			new Country("GH", "Ghana", "Africa"),
			new Country("GI", "Gibraltar", "Europe"),
			new Country("GL", "Greenland", "Europe"),
			new Country("GM", "Gambia", "Africa"),
			new Country("GN", "Guinea", "Africa"),
			new Country("GP", "Guadeloupe"),
			new Country("GQ", "Equatorial Guinea", "Africa"),
			new Country("GR", "Greece", "Europe"),
			new Country("GS", "South Georgia and the South Sandwich Islands"),
			new Country("GT", "Guatemala"),
			new Country("GU", "Guam"),
			new Country("GW", "Guinea-Bissau", "Africa"),
			new Country("GY", "Guyana", "South America"),
			new Country("HK", "Hong Kong", "Asia"),
			new Country("HM", "Heard Island and McDonald Islands"),
			new Country("HN", "Honduras"),
			new Country("HR", "Croatia", "Europe"),
			new Country("HT", "Haiti"),
			new Country("HU", "Hungary", "Europe"),
			new Country("ID", "Indonesia", "Asia"),
			new Country("IE", "Ireland", "Europe"),
			new Country("IL", "Israel", "Asia"),
			new Country("IM", "Isle of Man"),
			new Country("IN", "India", "Asia"),
			new Country("IO", "British Indian Ocean Territory"),
			new Country("IQ", "Iraq", "Asia"),
			new Country("IR", "Iran, Islamic Republic of", "Asia"),
			new Country("IS", "Iceland", "Europe"),
			new Country("IT", "Italy", "Europe"),
			new Country("JE", "Jersey"),
			new Country("JM", "Jamaica"),
			new Country("JO", "Jordan", "Asia"),
			new Country("JP", "Japan", "Japan"),
			new Country("KE", "Kenya", "Africa"),
			new Country("KG", "Kyrgyzstan", "Asia"),
			new Country("KH", "Cambodia", "Asia"),
			new Country("KI", "Kiribati"),
			new Country("KM", "Comoros", "Africa"),
			new Country("KN", "Saint Kitts and Nevis"),
			new Country("KP", "Korea, Democratic People's Republic of", "Asia"),
			new Country("KR", "Korea, Republic of", "Asia"),
			new Country("KW", "Kuwait", "Asia"),
			new Country("KY", "Cayman Islands"),
			new Country("KZ", "Kazakhstan", "Asia"),
			new Country("LA", "Lao People's Democratic Republic"),
			new Country("LB", "Lebanon", "Asia"),
			new Country("LC", "Saint Lucia"),
			new Country("LI", "Liechtenstein", "Europe"),
			new Country("LK", "Sri Lanka", "Asia"),
			new Country("LR", "Liberia", "Africa"),
			new Country("LS", "Lesotho", "Africa"),
			new Country("LT", "Lithuania", "Europe"),
			new Country("LU", "Luxembourg", "Europe"),
			new Country("LV", "Latvia", "Europe"),
			new Country("LY", "Libyan Arab Jamahiriya"),
			new Country("MA", "Morocco", "Africa"),
			new Country("MC", "Monaco", "Europe"),
			new Country("MD", "Moldova, Republic of", "Europe"),
			new Country("ME", "Montenegro", "Europe"),
			new Country("MF", "Saint Martin (French part)"),
			new Country("MG", "Madagascar", "Africa"),
			new Country("MH", "Marshall Islands"),
			new Country("MK", "Macedonia, the former Yugoslav Republic of", "Europe"),
			new Country("ML", "Mali", "Africa"),
			new Country("MM", "Myanmar", "Asia"),
			new Country("MN", "Mongolia", "Asia"),
			new Country("MO", "Macao"),
			new Country("MP", "Northern Mariana Islands"),
			new Country("MQ", "Martinique"),
			new Country("MR", "Mauritania", "Africa"),
			new Country("MS", "Montserrat"),
			new Country("MT", "Malta", "Europe"),
			new Country("MU", "Mauritius", "Africa"),
			new Country("MV", "Maldives", "Asia"),
			new Country("MW", "Malawi", "Africa"),
			new Country("MX", "Mexico", "North America"),
			new Country("MY", "Malaysia", "Asia"),
			new Country("MZ", "Mozambique", "Africa"),
			new Country("NA", "Namibia", "Africa"),
			new Country("NC", "New Caledonia"),
			new Country("NE", "Niger", "Africa"),
			new Country("NF", "Norfolk Island"),
			new Country("NG", "Nigeria", "Africa"),
			new Country("NI", "Nicaragua"),
			new Country("NL", "Netherlands", "Europe"),
			new Country("NO", "Norway", "Europe"),
			new Country("NP", "Nepal", "Asia"),
			new Country("NR", "Nauru"),
			new Country("NU", "Niue"),
			new Country("NZ", "New Zealand", "New Zealand"),
			new Country("OM", "Oman", "Asia"),
			new Country("PA", "Panama"),
			new Country("PE", "Peru", "South America"),
			new Country("PF", "French Polynesia"),
			new Country("PG", "Papua New Guinea"),
			new Country("PH", "Philippines", "Asia"),
			new Country("PK", "Pakistan", "Asia"),
			new Country("PL", "Poland", "Europe"),
			new Country("PM", "Saint Pierre and Miquelon"),
			new Country("PN", "Pitcairn"),
			new Country("PR", "Puerto Rico"),
			new Country("PS", "Palestinian Territory, Occupied", "Asia"),
			new Country("PT", "Portugal", "Europe"),
			new Country("PW", "Palau"),
			new Country("PY", "Paraguay", "South America"),
			new Country("QA", "Qatar", "Asia"),
			new Country("RE", "Réunion"),
			new Country("RO", "Romania", "Europe"),
			new Country("RS", "Serbia", "Europe"),
			new Country("RU", "Russian Federation", "Europe"),
			new Country("RW", "Rwanda", "Africa"),
			new Country("SA", "Saudi Arabia", "Asia"),
			new Country("SB", "Solomon Islands"),
			new Country("SC", "Seychelles", "Africa"),
			new Country("SD", "Sudan", "Africa"),
			new Country("SE", "Sweden", "Europe"),
			new Country("SG", "Singapore", "Asia"),
			new Country("SH", "Saint Helena"),
			new Country("SI", "Slovenia", "Europe"),
			new Country("SJ", "Svalbard and Jan Mayen"),
			new Country("SK", "Slovakia", "Europe"),
			new Country("SL", "Sierra Leone", "Africa"),
			new Country("SM", "San Marino", "Europe"),
			new Country("SN", "Senegal", "Africa"),
			new Country("SO", "Somalia", "Africa"),
			new Country("SR", "Suriname", "South America"),
			new Country("ST", "Sao Tome and Principe", "Africa"),
			new Country("SV", "El Salvador"),
			new Country("SY", "Syrian Arab Republic", "Asia"),
			new Country("SZ", "Swaziland", "Africa"),
			new Country("TC", "Turks and Caicos Islands"),
			new Country("TD", "Chad", "Africa"),
			new Country("TF", "French Southern Territories"),
			new Country("TG", "Togo", "Africa"),
			new Country("TH", "Thailand", "Asia"),
			new Country("TJ", "Tajikistan", "Asia"),
			new Country("TK", "Tokelau"),
			new Country("TL", "Timor-Leste", "Asia"),
			new Country("TM", "Turkmenistan", "Asia"),
			new Country("TN", "Tunisia", "Africa"),
			new Country("TO", "Tonga"),
			new Country("TR", "Turkey", "Asia"),
			new Country("TT", "Trinidad and Tobago"),
			new Country("TV", "Tuvalu"),
			new Country("TW", "Taiwan, Province of China", "Asia"),
			new Country("TZ", "Tanzania, United Republic of", "Africa"),
			new Country("UA", "Ukraine", "Europe"),
			new Country("UG", "Uganda", "Africa"),
			new Country("UK", "United Kingdom", "Europe"),
			new Country("UM", "United States Minor Outlying Islands"),
			new Country("US", "United States", "North America"),
			new Country("UY", "Uruguay", "South America"),
			new Country("UZ", "Uzbekistan", "Asia"),
			new Country("VA", "Vatican City State", "Europe"),
			new Country("VC", "Saint Vincent and the Grenadines"),
			new Country("VE", "Venezuela", "South America"),
			new Country("VG", "Virgin Islands,British"),
			new Country("VN", "Vietnam", "Asia"),
			new Country("VU", "Vanuatu"),
			new Country("WF", "Wallis and Futuna"),
			new Country("WS", "Samoa"),
			new Country("YE", "Yemen", "Asia"),
			new Country("YT", "Mayotte"),
			new Country("YU", "Yugoslavia", "Europe"),
			new Country("ZA", "South Africa", "Africa"),
			new Country("ZM", "Zambia", "Africa"),
			new Country("ZW", "Zimbabwe", "Africa"),
			new Country("US-AL", "Alabama", "North America"),
			new Country("US-AK", "Alaska", "North America"),
			new Country("US-AZ", "Arizona", "North America"),
			new Country("US-AR", "Arkansas", "North America"),
			new Country("US-CA", "California", "North America"),
			new Country("US-CO", "Colorado", "North America"),
			new Country("US-CT", "Connecticut", "North America"),
			new Country("US-DE", "Delaware", "North America"),
			new Country("US-FL", "Florida", "North America"),
			new Country("US-GA", "Georgia", "North America"),
			new Country("US-HI", "Hawaii", "North America"),
			new Country("US-ID", "Idaho", "North America"),
			new Country("US-IL", "Illinois", "North America"),
			new Country("US-IN", "Indiana", "North America"),
			new Country("US-IA", "Iowa", "North America"),
			new Country("US-KS", "Kansas", "North America"),
			new Country("US-KY", "Kentucky", "North America"),
			new Country("US-LA", "Louisiana", "North America"),
			new Country("US-ME", "Maine", "North America"),
			new Country("US-MD", "Maryland", "North America"),
			new Country("US-MA", "Massachusetts", "North America"),
			new Country("US-MI", "Michigan", "North America"),
			new Country("US-MN", "Minnesota", "North America"),
			new Country("US-MS", "Mississippi", "North America"),
			new Country("US-MO", "Missouri", "North America"),
			new Country("US-MT", "Montana", "North America"),
			new Country("US-NE", "Nebraska", "North America"),
			new Country("US-NV", "Nevada", "North America"),
			new Country("US-NH", "New Hampshire", "North America"),
			new Country("US-NJ", "New Jersey", "North America"),
			new Country("US-NM", "New Mexico", "North America"),
			new Country("US-NY", "New York", "North America"),
			new Country("US-NC", "North Carolina", "North America"),
			new Country("US-ND", "North Dakota", "North America"),
			new Country("US-OH", "Ohio", "North America"),
			new Country("US-OK", "Oklahoma", "North America"),
			new Country("US-OR", "Oregon", "North America"),
			new Country("US-PA", "Pennsylvania", "North America"),
			new Country("US-RI", "Rhode Island", "North America"),
			new Country("US-SC", "South Carolina", "North America"),
			new Country("US-SD", "South Dakota", "North America"),
			new Country("US-TN", "Tennessee", "North America"),
			new Country("US-TX", "Texas", "North America"),
			new Country("US-UT", "Utah", "North America"),
			new Country("US-VI", "Virgin Islands, U.S.", "North America"),
			new Country("US-VT", "Vermont", "North America"),
			new Country("US-VA", "Virginia", "North America"),
			new Country("US-WA", "Washington", "North America"),
			new Country("US-WV", "West Virginia", "North America"),
			new Country("US-WI", "Wisconsin", "North America"),
			new Country("US-WY", "Wyoming", "North America"),
			new Country("__", "Others"),
			new Country("", null) };

		/// <summary>
		/// Matches Code exactly, ignoring case. A null abbrev and a code missing from the table
		/// both return an empty string, so callers cannot tell them apart.
		/// </summary>
		public static string GetCountryFullName(string abbrev)
		{
			if (abbrev == null)
				return "";

			// SingleOrDefault throws InvalidOperationException if more than one entry matches, so
			// codes must stay unique ignoring case. ToUpper uses the current culture.
			Country country = countries.SingleOrDefault(c => c.Code.ToUpper().Equals(abbrev.ToUpper()));
			if (country != null)
				return country.FullName;
			return "";
		}

		/// <summary>
		/// Matches FullName exactly, ignoring case and skipping entries whose FullName is null; the
		/// first match wins, and no match gives an empty string. There is no null check, so a null
		/// fullName throws NullReferenceException at the first comparison.
		/// </summary>
		public static string GetCountryAbbrev(string fullName)
		{
			Country country = countries.FirstOrDefault(c => c.FullName != null && c.FullName.ToUpper().Equals(fullName.ToUpper()));
			if (country != null)
				return country.Code;
			return "";
		}
	}
}
