using System;
using System.Globalization;

namespace SBUtils
{
	/// <summary>
	/// Date and time helpers: the empty date is DateTime.MinValue; ASN.1 times follow X.680
	/// (UTCTime years 50-99 are 19xx), ISO 8601 and RFC 3339 are written in UTC with a "Z".
	/// </summary>
	public static partial class __Global
	{
		public static DateTime EmptyDateTime()
		{
			return DateTime.MinValue;
		}

		public static bool IsEmptyDateTime(DateTime D)
		{
			return D == DateTime.MinValue;
		}

		public static DateTime DateTimeClone(DateTime D)
		{
			return D;
		}

		public static DateTime UTCNow()
		{
			return DateTime.UtcNow;
		}

		public static int DateTimeCompare(DateTime D1, DateTime D2)
		{
			return D1.CompareTo(D2);
		}

		public static bool DateTimeEquals(DateTime D1, DateTime D2)
		{
			return D1 == D2;
		}

		public static bool DateTimeBefore(DateTime D1, DateTime D2)
		{
			return D1 < D2;
		}

		public static bool DateTimeAfter(DateTime D1, DateTime D2)
		{
			return D1 > D2;
		}

		public static DateTime DateTimeAddYears(DateTime D, int Years)
		{
			return D.AddYears(Years);
		}

		public static DateTime DateTimeAddDays(DateTime D, double Days)
		{
			return D.AddDays(Days);
		}

		public static DateTime DateTimeAddHours(DateTime D, double Hours)
		{
			return D.AddHours(Hours);
		}

		public static DateTime DateTimeAddMinutes(DateTime D, double Minutes)
		{
			return D.AddMinutes(Minutes);
		}

		public static DateTime DateTimeAddSeconds(DateTime D, double Seconds)
		{
			return D.AddSeconds(Seconds);
		}

		public static DateTime DateTimeAddMillis(DateTime D, double Milliseconds)
		{
			return D.AddMilliseconds(Milliseconds);
		}

		public static int DateTimeGetHour(DateTime D)
		{
			return D.Hour;
		}

		public static int DateTimeGetMinute(DateTime D)
		{
			return D.Minute;
		}

		public static DateTime SBEncodeDateTime(int Year, int Month, int Day, int Hour, int Minute, int Second, int Millisecond)
		{
			return new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
		}

		public static DateTime LocalTimeToUTCTime(DateTime D)
		{
			return DateTime.SpecifyKind(D, DateTimeKind.Local).ToUniversalTime();
		}

		public static DateTime UTCTimeToLocalTime(DateTime D)
		{
			return DateTime.SpecifyKind(D, DateTimeKind.Utc).ToLocalTime();
		}

		/// <summary>
		/// YYMMDDHHMMSSZ.
		/// </summary>
		public static string DateTimeToUTCTime(DateTime D)
		{
			return D.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
		}

		/// <summary>
		/// As DateTimeToUTCTime; with IsLocal, D is a local time and is turned into UTC first.
		/// </summary>
		public static string DateTimeToUTCTime(DateTime D, bool IsLocal)
		{
			return DateTimeToUTCTime(IsLocal ? LocalTimeToUTCTime(D) : D);
		}

		/// <summary>
		/// YYYYMMDDHHMMSSZ.
		/// </summary>
		public static string DateTimeToGeneralizedTime(DateTime D)
		{
			return D.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
		}

		/// <summary>
		/// Reads YYMMDDHHMM[SS](Z|+hhmm|-hhmm); an offset is turned into UTC.
		/// </summary>
		public static DateTime UTCTimeToDateTime(string S)
		{
			string T = (S ?? "").Trim();
			if (T.Length < 10)
				throw new FormatException("Bad UTCTime");
			int YY = int.Parse(T.Substring(0, 2), CultureInfo.InvariantCulture);
			return ReadASN1Time((YY < 50 ? "20" : "19") + T);
		}

		/// <summary>
		/// As UTCTimeToDateTime; with ToLocal the result is in local time.
		/// </summary>
		public static DateTime UTCTimeToDateTime(string S, bool ToLocal)
		{
			DateTime D = UTCTimeToDateTime(S);
			return ToLocal ? UTCTimeToLocalTime(D) : D;
		}

		/// <summary>
		/// Reads YYYYMMDDHH[MM[SS[.fff]]](Z|+hhmm|-hhmm|local); an offset is turned into UTC.
		/// </summary>
		public static DateTime GeneralizedTimeToDateTime(string S)
		{
			return ReadASN1Time((S ?? "").Trim());
		}

		static DateTime ReadASN1Time(string T)
		{
			int P = 0;
			Func<int, int> Num = N =>
			{
				int V = int.Parse(T.Substring(P, N), CultureInfo.InvariantCulture);
				P += N;
				return V;
			};
			int Year = Num(4), Month = Num(2), Day = Num(2), Hour = Num(2), Minute = 0, Second = 0;
			double Fraction = 0;
			if (P + 2 <= T.Length && char.IsDigit(T[P]))
				Minute = Num(2);
			if (P + 2 <= T.Length && char.IsDigit(T[P]))
				Second = Num(2);
			if (P < T.Length && (T[P] == '.' || T[P] == ','))
			{
				int Start = ++P;
				while (P < T.Length && char.IsDigit(T[P]))
					P++;
				Fraction = double.Parse("0." + T.Substring(Start, P - Start), CultureInfo.InvariantCulture);
			}
			DateTime Result = new DateTime(Year, Month, Day, Hour, Minute, Second).AddSeconds(Fraction);
			if (P < T.Length && (T[P] == '+' || T[P] == '-'))
			{
				int Sign = T[P] == '+' ? 1 : -1;
				P++;
				int OH = Num(2);
				int OM = P + 2 <= T.Length ? Num(2) : 0;
				Result = Result.AddMinutes(-Sign * (OH * 60 + OM));
			}
			return Result;
		}

		/// <summary>
		/// yyyy-MM-ddTHH:mm:ss[.fff]Z.
		/// </summary>
		public static string DateTimeToISO8601Time(DateTime D, bool EncodeMilliseconds)
		{
			return D.ToString(EncodeMilliseconds ? "yyyy-MM-dd'T'HH:mm:ss.fff" : "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "Z";
		}

		public static string DateTimeToRFC3339(DateTime D, bool EncodeMilliseconds)
		{
			return DateTimeToISO8601Time(D, EncodeMilliseconds);
		}

		/// <summary>
		/// Reads an ISO 8601 date-time; an offset (or Z) gives UTC, a time without one is taken
		/// as it stands. Raises FormatException on bad input.
		/// </summary>
		public static DateTime ISO8601TimeToDateTime(string S)
		{
			DateTimeOffset O;
			string T = (S ?? "").Trim();
			if (DateTimeOffset.TryParse(T, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out O))
				return O.UtcDateTime;
			return DateTime.Parse(T, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
		}

		/// <summary>
		/// The date in the invariant culture's general form.
		/// </summary>
		public static string DateTimeToString(DateTime D)
		{
			return D.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// RFC 822 / 1123 date of a UTC time: "ddd, dd MMM yyyy HH:mm:ss GMT".
		/// </summary>
		public static string UniversalDateTimeToRFC822DateTimeString(DateTime D)
		{
			return D.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " GMT";
		}

		public static string LocalDateTimeToRFC822DateTimeString(DateTime D)
		{
			return UniversalDateTimeToRFC822DateTimeString(LocalTimeToUTCTime(D));
		}

		/// <summary>
		/// Reads an RFC 822 date ("[ddd, ]dd MMM yyyy HH:mm[:ss] zone") into UTC; false when S
		/// isn't one.
		/// </summary>
		public static bool ParseRFC822TimeString(string S, ref DateTime Result)
		{
			string T = (S ?? "").Trim();
			int Comma = T.IndexOf(',');
			if (Comma >= 0)
				T = T.Substring(Comma + 1).Trim();
			string[] P = T.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (P.Length < 4)
				return false;
			DateTime D;
			if (!DateTime.TryParseExact(P[0] + " " + P[1] + " " + P[2] + " " + P[3], new string[] { "d MMM yyyy HH:mm:ss", "d MMM yyyy HH:mm", "d MMM yy HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out D))
				return false;
			int Offset = 0;
			if (P.Length > 4)
			{
				string Z = P[4];
				if ((Z[0] == '+' || Z[0] == '-') && Z.Length == 5)
					Offset = (Z[0] == '+' ? 1 : -1) * (int.Parse(Z.Substring(1, 2), CultureInfo.InvariantCulture) * 60 + int.Parse(Z.Substring(3, 2), CultureInfo.InvariantCulture));
				else if (Z != "GMT" && Z != "UT" && Z != "UTC" && Z != "Z")
					return false;
			}
			Result = D.AddMinutes(-Offset);
			return true;
		}
	}
}
