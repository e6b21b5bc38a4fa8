using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace App.Exceptions {
	/// <summary>
	///   RFC 822 date helpers.
	/// </summary>
	internal static class MailboxNameEncoder {
		private static int counter = 0;
		/// <summary>
		/// The weekday and seconds are optional. The zone is a numeric offset such as +0200 or
		/// letters, and letter zones get no adjustment, so they are read as UTC.
		/// </summary>
		private static readonly Regex Rfc822Date = new Regex(@"^\s*(?:[A-Za-z]{3},\s*)?(\d{1,2})\s+([A-Za-z]{3})\s+(\d{2,4})\s+(\d{1,2}):(\d{2})(?::(\d{2}))?\s*([+-]\d{4}|[A-Za-z]+)?");
		private static readonly string[] Months = {"jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec"};

		/// <summary>
		///   Converts an RFC 822 date in any zone to the same format in local time; other text is returned as it is.
		/// </summary>
		public static string ToLocalDate(string date) {
			Match match = Rfc822Date.Match(date == null ? "" : date);
			// An unknown month name gives IndexOf -1 and so month 0, and then the text is returned
			// unchanged.
			int month = (match.Success) ? Array.IndexOf(Months, match.Groups[2].Value.ToLower()) + 1 : 0;
			if (month == 0) return date;
			int year = int.Parse(match.Groups[3].Value);
			// Two-digit years: 00-49 become 20xx and 50-99 become 19xx, so 07 gives 2007 and 99
			// gives 1999.
			if (year < 100) year += (year < 50) ? 2000 : 1900;
			int second = match.Groups[6].Success ? int.Parse(match.Groups[6].Value) : 0;
			DateTime utc = new DateTime(year, month, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[4].Value), int.Parse(match.Groups[5].Value), second, DateTimeKind.Utc);
			string zone = match.Groups[7].Value;
			if (zone.Length == 5 && (zone[0] == '+' || zone[0] == '-')) {
				int minutes = int.Parse(zone.Substring(1, 2)) * 60 + int.Parse(zone.Substring(3, 2));
				// Subtracting the offset gives UTC: 10:00 +0200 becomes 08:00 UTC.
				utc = utc.AddMinutes(zone[0] == '+' ? -minutes : minutes);
			}
			return Format(utc.ToLocalTime());
		}

		public static string Now() {
			return Format(DateTime.Now);
		}

		private static string Format(DateTime local) {
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(local);
			// Hours and minutes are taken as absolute values, so an offset of -05:30 prints as
			// -0530.
			string zone = (offset < TimeSpan.Zero ? "-" : "+") + Math.Abs(offset.Hours).ToString("00") + Math.Abs(offset.Minutes).ToString("00");
			return local.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + zone;
		}

		public static string UniqueName(string prefix) {
			// The counter keeps names made in the same second distinct. Interlocked makes the
			// increment atomic across threads.
			return prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Interlocked.Increment(ref counter);
		}
	}
}
