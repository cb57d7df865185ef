/*
 * Formats and parses HTTP date strings, reads and writes "Name: Value" header lines held in string
 * lists, and splits or joins URL pieces. DateTimeToHTTPTime writes one fixed date layout.
 * HTTPTimeToDateTime tells three layouts apart (asctime, RFC 1123 and RFC 850) by the length and
 * ending of the first space-separated token, then passes any zone suffix to ParseTimeZoneOffset.
 * MergeHeaders writes through SetHeaderByName, so both follow one rule: replace the first line
 * starting with "Name:" or append a new one. Every method is static and no state is kept between
 * calls.
 */
using SBUtils;
using System;
using System.Collections.Generic;
namespace SBHTTPSCommon {
public class TElHTTPUtils {
  /// <summary>
  /// Error code carried by every EElHTTPSError raised for a date string that cannot be parsed,
  /// including offsets rejected by ParseTimeZoneOffset.
  /// </summary>
  private const Int32 InvalidDateTimeErrorCode = 100356;

    /// <summary>
    /// Converts Date / Time to a string according to the HTTP specification.
    /// </summary>
    /// <param name="D">Date / Time to convert. </param>
    /// <returns>String representation of date / time in HTTP format.</returns>
  public static String DateTimeToHTTPTime(System.DateTime D) {
    String result = default(String);
    UInt16 Year = default(UInt16);
    UInt16 Month = default(UInt16);
    UInt16 Day = default(UInt16);
    UInt16 Hour = default(UInt16);
    UInt16 Minute = default(UInt16);
    UInt16 Second = default(UInt16);
    UInt16 WkDay = default(UInt16);
    String SDay = String.Empty;
    String SHour = String.Empty;
    String SMinute = String.Empty;
    String SSecond = String.Empty;
    // The fields are taken from D as they stand, with no zone conversion, so D must already hold
    // GMT for the " GMT" suffix to be correct.
    Year = (UInt16) (D.Year);
    Month = (UInt16) (D.Month);
    Day = (UInt16) (D.Day);
    Hour = (UInt16) (D.Hour);
    Minute = (UInt16) (D.Minute);
    Second = (UInt16) (D.Second);
    // DayOfWeek counts Sunday as 0; mapping it to 7 gives Monday 1 through Sunday 7, so
    // WkDays[WkDay - 1] is indexed 0 for Monday through 6 for Sunday.
    WkDay = (UInt16) (((Byte) D.DayOfWeek));
    if (WkDay == 0)
      WkDay = 7;
    // Day, hour, minute and second are padded to two digits; the year is written unpadded, so a
    // year below 1000 comes out with fewer than four digits.
    SDay = SBStrUtils.__Global.IntToStr(Day);
    if (SDay.Length == 1)
      SDay = "0" + SDay;
    SHour = SBStrUtils.__Global.IntToStr(Hour);
    if (SHour.Length == 1)
      SHour = "0" + SHour;
    SMinute = SBStrUtils.__Global.IntToStr(Minute);
    if (SMinute.Length == 1)
      SMinute = "0" + SMinute;
    SSecond = SBStrUtils.__Global.IntToStr(Second);
    if (SSecond.Length == 1)
      SSecond = "0" + SSecond;
    // Example: Sunday 6 November 1994, 8:49:37 gives WkDay 7 and Month 11, so the text is
    // WkDays[6] + ", 06 " + Months[10] + " 1994 08:49:37 GMT".
    result = SBHTTPSConstants.__Global.WkDays[WkDay - 1] + ", "
      + SDay + " " + SBHTTPSConstants.__Global.Months[Month - 1]
      + " " + SBStrUtils.__Global.IntToStr(Year) + " " + SHour + ":"
      + SMinute + ":" + SSecond + " GMT";
    SDay = String.Empty;
    SHour = String.Empty;
    SMinute = String.Empty;
    SSecond = String.Empty;
    return result;
  }

    /// <summary>
    /// Converts the HTTP-formatted time to Date / Time.
    /// </summary>
    /// <param name="S">String containing HTTP-formatted time.</param>
    /// <returns>Date / Time object.</returns>
  public static System.DateTime HTTPTimeToDateTime(String S) {
    System.DateTime result = default(System.DateTime);
    Int32 SpacePos = 0;
    String SCopy = String.Empty;
    String Tmp = String.Empty;
    String SDay = String.Empty;
    String SMon = String.Empty;
    String SHour = String.Empty;
    Int32 Day = 0;
    Int32 Mon = 0;
    Int32 Year = 0;
    Int32 Wd = 0;
    System.TimeSpan TS = default(System.TimeSpan);
    // Blanks at both ends are removed first so that the first space ends the first token, whose
    // length picks the layout: 3 characters for asctime, 4 for RFC 1123 such as "Sun,", anything
    // else for RFC 850.
    SCopy = SBStrUtils.__Global.StringTrim(S);
    SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
    SDay = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
    Tmp = SDay;
    if (Tmp != null && Tmp.Length == 3) {  /* asctime format */
      // When GetWkDay gives 0 the first token stays in place and is then read as the month name; a
      // non-zero result drops the weekday and keeps it in Wd for the check at the end.
      Wd = __Global.GetWkDay(SDay);
      if (Wd != 0)
        SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      SMon = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Mon = __Global.GetMon(SMon);
      if (Mon == 0)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      // Trimming here absorbs the extra blank asctime puts before a one-digit day, as in "Nov  6".
      SCopy = SBStrUtils.__Global.StringTrim(SCopy);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      SDay = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      // StrToIntDef yields -1 for text that is not a number, and -Day == 1 is the same test as Day
      // == -1, so a literal "-1" is rejected as well.
      Day = SBStrUtils.__Global.StrToIntDef(SDay, -1);
      if (-Day == 1)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      SHour = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      TS = __Global.StrToTimeEx(SHour);
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      // The year is the last field in asctime; if more text follows, only the part before the next
      // space is used.
      if (SpacePos >= 0)
        SCopy = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Year = SBStrUtils.__Global.StrToIntDef(SCopy, -1);
      if (-Year == 1)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
    }
    else if (Tmp != null && Tmp.Length == 4) {  /* RFC 1123-2822 format*/
      // The 4-character token must end in a comma; its first three letters are looked up as the
      // weekday.
      if (SDay[3] != ',')
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      Wd = __Global.GetWkDay(SBStrUtils.__Global.StringSubstring(SDay, 0, 3));
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      SDay = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Day = SBStrUtils.__Global.StrToIntDef(SDay, -1);
      if (-Day == 1)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      SMon = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Mon = __Global.GetMon(SMon);
      // A month that is not a name may be a number, so "06" is accepted as June; 0 from both
      // lookups means the month is invalid.
      if (Mon == 0)
        Mon = SBStrUtils.__Global.StrToIntDef(SMon, 0);
      if (Mon == 0)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      // StrToInt throws on bad text instead of returning a default; DefaultExceptionHandler
      // decides whether the original exception is rethrown or replaced with the date error.
      try {
        Year = SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0));
      }
      catch (Exception E) {
        if (SBUtils.__Global.DefaultExceptionHandler(E))
          throw;
        else
          throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      }
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      TS = __Global.StrToTimeEx(SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0));
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      // Anything after the time that CompareStr does not find equal to "GMT" must be a numeric
      // offset; subtracting it turns local time into GMT, so "10:00:00 +0130" becomes 08:30:00. TS
      // may then drop below zero or pass 24 hours, and adding it to the date at the end moves the
      // day to match.
      if (SBUtils.__Global.CompareStr(SCopy, "GMT") != 0) {
        System.TimeSpan Offset = ParseTimeZoneOffset(SCopy);
        TS = TS.Subtract(Offset);
      }
    }
    else {  /* RFC-850 (obsolete format) */
      // RFC 850 dates start with a full weekday name and a comma, such as "Sunday,"; the comma is
      // cut off before GetWeekDay looks the name up.
      if (SDay.Length == 0 || SDay[SDay.Length - 1] != ',')
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      Wd = __Global.GetWeekDay(SBStrUtils.__Global.StringSubstring(SDay, 0, SDay.Length - 1));
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      // Day, month and year are joined by '-' in this layout, as in "06-Nov-94", so the search
      // switches from spaces to hyphens.
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, '-');
      SDay = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Day = SBStrUtils.__Global.StrToIntDef(SDay, -1);
      if (-Day == 1)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, '-');
      SMon = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Mon = __Global.GetMon(SMon);
      if (Mon == 0)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      Tmp = SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0);
      Year = SBStrUtils.__Global.StrToIntDef(Tmp, -1);
      if (-Year == 1)
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      // Only a two-digit year is widened: above 50 goes to the 1900s, 50 and below to the 2000s,
      // so "94" becomes 1994 and "05" becomes 2005; a four-digit year is used as written.
      if (Tmp != null && Tmp.Length == 2) {
        if (Year > 50)
          Year += 1900;
        else
          Year += 2000;
      }
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      SpacePos = SBStrUtils.__Global.StringIndexOf(SCopy, ' ');
      TS = __Global.StrToTimeEx(SBStrUtils.__Global.StringSubstring(SCopy, 0, SpacePos - 0));
      SCopy = SBStrUtils.__Global.StringSubstring(SCopy, SpacePos + 1, SCopy.Length);
      if (SBUtils.__Global.CompareStr(SCopy, "GMT") != 0) {
        System.TimeSpan Offset = ParseTimeZoneOffset(SCopy);
        TS = TS.Subtract(Offset);
      }
    }
    // The DateTime constructor throws ArgumentOutOfRangeException for an impossible date such as
    // 31 February, and that exception is not turned into the date error.
    result = new System.DateTime(Year,Mon,Day);
    result = result.Add(TS);
    // SpacePos is reused to hold the computed weekday, mapped Sunday 0 to 7 as in
    // DateTimeToHTTPTime. A stated weekday that disagrees raises the date error, while Wd 0 skips
    // the check.
    SpacePos = (Int32) result.DayOfWeek;
    if (SpacePos == 0)
      SpacePos = 7;
    if (SpacePos != Wd && Wd != 0)
      throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
    SCopy = "";
    Tmp = "";
    SDay = "";
    SMon = "";
    SHour = "";
    return result;
  }

  /// <summary>
    /// Sets the header value in the set of headers.
    /// </summary>
    /// <param name="Headers">List of HTTP message headers.</param>
    /// <param name="Name">Value name.</param>
    /// <param name="Value">Value to set.</param>
  public static void SetHeaderByName(SBStringList.TElStringList Headers,
    String Name, String Value) {
    Int32 i = 0;
    String s = String.Empty;
    String h = String.Empty;
    // Matching is by the prefix "Name:" with no space before the colon, so a line such as "Name :
    // x" is not found.
    h = Name + ":";
    for (i = 0; i <= (Headers.Count - 1); i++) {
      s = (string)Headers[i];
      // Only the first matching line is replaced; later lines with the same name stay as they are.
      if (SBStrUtils.__Global.StringStartsWith(s, h, true)) {
        Headers[i] = Name + ": " + Value;
        return;
      }
    }

    // With no match the header goes to the end of the list, always written as "Name: Value" with
    // one space.
    Headers.Add(Name + ": " + Value);
  }
  
  /// <summary>
    /// Retrieves the header value from the set of headers.
    /// </summary>
    /// <param name="Headers">List of HTTP message headers.</param>
    /// <param name="Name">Value name.</param>
    /// <returns>Returns header value.</returns>
  public static String GetHeaderByName(SBStringList.TElStringList Headers,
    String Name) {
    String result = String.Empty;
    Int32 i = 0;
    String h = String.Empty;
    String s = String.Empty;
    result = SBStrUtils.__Global.EmptyString;
    h = Name + ":";
    for (i = 0; i <= (Headers.Count - 1); i++) {
      s = (string)Headers[i];
      if (SBStrUtils.__Global.StringStartsWith(s, h, true)) {
        // The value is everything after the colon, trimmed; for "Host:  example " it is "example".
        // An absent header gives EmptyString, the same result as a header that is present with an
        // empty value.
        result = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(s, h.Length + 0));
        return result;
      }
    }

    return result;
  }
  
  /// <summary>
    /// Returns a set of header values from the set of headers.
    /// </summary>
    /// <param name="Headers">List of HTTP message headers.</param>
    /// <param name="Name">Value name.</param>
    /// <param name="Res">Set of header values.</param>
  public static void GetHeadersByName(SBStringList.TElStringList Headers,
    String Name, SBStringList.TElStringList Res) {
    Int32 i = 0;
    String h = String.Empty;
    String s = String.Empty;
    h = Name + ":";
    // Each matching line adds one entry, in list order; Res is appended to and not cleared, so
    // anything already in it stays.
    for (i = 0; i <= (Headers.Count - 1); i++) {
      s = (string)Headers[i];
      if (SBStrUtils.__Global.StringStartsWith(s, h, true))
        Res.Add(SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(s, h.Length + 0)));
    }
  }
  
  /// <summary>
    /// Copies all HTTP message headers from one set to another.
    /// </summary>
    /// <param name="Source">Source list.</param>
    /// <param name="Target">Target list.</param>
  public static void MergeHeaders(SBStringList.TElStringList Source,
    SBStringList.TElStringList Target) {
    Int32 i = 0;
    Int32 j = 0;
    String Name = String.Empty;
    String Value = String.Empty;
    for (i = 0; i <= (Source.Count - 1); i++) {
      // Only the first colon splits the line, so a value with colons such as "Date: 08:49:37"
      // stays whole; lines with no colon are skipped.
      j = SBStrUtils.__Global.StringIndexOf((string)Source[i], ':');
      if (j >= 0) {
        Name = SBStrUtils.__Global.StringTrimEnd(SBStrUtils.__Global.StringSubstring((string)Source[i], 0, j - 0));
        Value = SBStrUtils.__Global.StringTrimStart(SBStrUtils.__Global.StringSubstring((string)Source[i], j + 1));
        // Going through SetHeaderByName means a name already in Target is overwritten instead of
        // duplicated, and repeated names in Source end up as one line with the last value: with no
        // A in Target, ["A: 1", "A: 2"] leaves Target with "A: 2".
        SetHeaderByName(Target, Name, Value);
        Name = "";
        Value = "";
      }
    }
  }

  /// <summary>
    /// Parses the string of HTTP parameters to the list of values.
    /// </summary>
    /// <param name="S">HTTP parameters.</param>
    /// <param name="Output">The list of parsed values.</param>
  public static void ParseHTTPParameters(String S,
    SBStringList.TElStringList Output) {
    // A leading '?' from a query string is dropped so that the first parameter name does not start
    // with it.
    if (S != null && S.Length > 0 && S[0] == '?')
    {
      S = SBStrUtils.__Global.StringRemove(S, 0, 1);
    }

    SBStringList.TElStringTokenizer Tkz = new SBStringList.TElStringTokenizer();
    try {
      // The text is split on '&' alone, so each piece holds a whole name=value pair as it appears
      // in S.
      Tkz.Delimiters = "&";
      Tkz.SourceString = S;
      Tkz.GetAll(Output);
    }
    finally {
      // The tokenizer is freed through a temporary object reference because FreeAndNil takes an
      // object by ref; the finally block runs even when GetAll throws.
      object TempObj = Tkz;
      SBUtils.__Global.FreeAndNil(ref TempObj);
      Tkz = (SBStringList.TElStringTokenizer) TempObj;
    }
  }
    /// <summary>
    /// Removes parameter values from URL.
    /// </summary>
    /// <param name="URL">Original URL.</param>
    /// <returns>URL without parameter values.</returns>
  public static String RemoveURLParams(String URL) {
    String result = String.Empty;
    String Scheme = String.Empty;
    String Host = String.Empty;
    String Path = String.Empty;
    String Port = String.Empty;
    String Name = String.Empty;
    String Pass = String.Empty;
    String Params = String.Empty;
    UInt16 Tmp1 = 0;
    SBStrUtils.__Global.ParseURL(URL, false, ref Scheme, ref Host, ref Path, ref Port, ref Tmp1, ref Name, ref Pass, ref Params);
    // With no parameters the input is returned as given, so its exact text is kept and not rebuilt
    // by ComposeURL.
    if (SBStrUtils.__Global.StringIsEmpty(Params))
      result = URL;
    else {
      // Otherwise the URL is rebuilt from the parsed parts, with the last two arguments left
      // empty.
      result = SBStrUtils.__Global.ComposeURL(Scheme, Host, Path, Port, Tmp1, Name, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString);
    }

    return result;
  }

    /// <summary>
    /// Extracts parameter values from URL.
    /// </summary>
    /// <param name="URL">URL to extract the value from.</param>
    /// <returns>Parameter values.</returns>
  public static String ExtractURLParams(String URL) {
    String Scheme = String.Empty;
    String Host = String.Empty;
    String Path = String.Empty;
    String Port = String.Empty;
    String Name = String.Empty;
    String Pass = String.Empty;
    UInt16 Tmp1 = 0;
    String Params = String.Empty;
    Tmp1 = 0;
    SBStrUtils.__Global.ParseURL(URL, false, ref Scheme, ref Host, ref Path, ref Port, ref Tmp1, ref Name, ref Pass, ref Params);
    // If Params begins with '?' that character is removed, so the result can go straight into
    // ParseHTTPParameters.
    if (SBStrUtils.__Global.StringStartsWith(Params, "?"))
    {
      Params = SBStrUtils.__Global.StringRemove(Params, 0, 1);
    }

    return Params;
  }

    /// <summary>
    /// Appends path components to URL.
    /// </summary>
    /// <param name="URL">Original URL.</param>
    /// <param name="Path">Path to append.</param>
    /// <returns>Concatenated URL and path.</returns>
  public static String URLConcat(String URL, String Path) {
    String result = String.Empty;
    if (!SBStrUtils.__Global.StringEndsWith(URL, "/"))
      URL = URL + "/";

    if (SBStrUtils.__Global.StringStartsWith(Path, "/"))
    {
      Path = SBStrUtils.__Global.StringRemove(Path, 0, 1);
    }

    result = URL + Path;
    return result;
  }

    private static System.TimeSpan ParseTimeZoneOffset(String TZ) {
      System.TimeSpan result = default(System.TimeSpan);
      String tmp = String.Empty;
      Boolean plus = false;
      Int32 MOD = 0;

      tmp = TZ;
      // Only a sign followed by four characters is accepted, read as HHMM; named zones such as
      // "EST" or "UTC" raise the date error.
      if (tmp != null && tmp.Length == 5 &&
          (tmp[0] == '+' || tmp[0] == '-'))  /* offset */
      {
        try {
          plus = tmp[0] == '+';
          // Example: "+0130" gives MOD 130, so 1 hour 30 minutes; "-0500" gives MOD 500 and the
          // negated span of 5 hours. Minute values above 59 are not rejected and simply lengthen
          // the span.
          MOD = SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(tmp, 1));
          if (plus)
              result = new System.TimeSpan((MOD / 100), (MOD % 100), 0);
          else
              result = new System.TimeSpan(MOD / 100, MOD % 100, 0).Negate();
        }
        catch (Exception E) {
          if (SBUtils.__Global.DefaultExceptionHandler(E))
            throw;
          else
            throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
        }
      }
      else
        throw new EElHTTPSError(InvalidDateTimeErrorCode, "Invalid date/time parameter");
      return result;
    }

}

}
