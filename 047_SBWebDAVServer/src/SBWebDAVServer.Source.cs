/*
 * Evaluates CardDAV and CalDAV query filters against parsed vCard and iCalendar data, and builds
 * the response for an ACL principal-property-set report. EvaluateSubFilter looks up a named card
 * property and combines text-match and parameter child filters under any-of or all-of logic,
 * passing text tests to EvaluateTextMatch. EvaluateTextMatch compares values through a collation
 * object that it creates from the filter and frees afterwards. EvaluateTimeRange chooses overlap
 * rules by component name and uses ParseDuration and AddDuration to derive ends and alarm trigger
 * times. CheckDateTimeLimits and GetAttendeeCount walk a component tree recursively, and
 * ProcessACLPrincipalPropSetReport gathers distinct principals from the ACL and writes one
 * property response per principal into a 207 multistatus document.
 */
namespace SBWebDAVServer
{
	using System;
	using System.Collections;
	using SBUtils;
	using SBStringList;
	using SBVCard;
	using SBWebDAVCommon;
	using SBXMLCore;
	using SBXMLCharsets;
	
	public partial class TElWebDAVServer
	{
		
		/// <summary>
		/// Returns whether the card satisfies one prop-filter. A missing property yields the
		/// filter's IsNotDefined flag, and a present property with no child filters matches.
		/// Otherwise the children are tested in order. Under any-of, the first passing child
		/// returns true; under all-of, the first failing child returns false. If the loop finishes
		/// without an early return, the result is the seed set below. For example, two any-of text
		/// matches that both fail give false.
		/// </summary>
		protected internal bool EvaluateSubFilter(TElVCard VCard, TElCardDavPropFilter SubFilter)
		{
			// The card is indexed by property name through its TElDirInfo view, and null means the
			// card has no property of that name.
			TElDirInfoPropertiesList PropList = (VCard as TElDirInfo)[SubFilter.Name];
			if (PropList == null)
				return SubFilter.IsNotDefined;
			if (SubFilter.SubFilterCount == 0)
				return true;
			// This is the fall-through result. All-of with no failing child gives true, and any-of
			// with no passing child gives false. A test value that is neither evaluates no
			// children and gives false.
			bool Result = SubFilter.Test == SBWebDAVCommon.TSBWebDAVFilterTest.wdftAllOf;
			// Bound is raised to the count so the do-while runs i from 0 to count-1, and the
			// enclosing if skips the loop entirely when the count is zero. The same loop shape is
			// used throughout this class.
			int Bound = SubFilter.SubFilterCount - 1;
			int i = 0;
			if (i <= Bound)
			{
				Bound++;
				do
				{
					TElWebDAVFilter Filter = SubFilter[i];
					
					if (Filter is TElWebDAVTextMatchFilter)
					{
						TElWebDAVTextMatchFilter TextMatch = (Filter as TElWebDAVTextMatchFilter);
						if (SubFilter.Test == SBWebDAVCommon.TSBWebDAVFilterTest.wdftAnyOf)
						{
							if (EvaluateTextMatch(PropList, TextMatch))
								return true;
						}
						else if (SubFilter.Test == SBWebDAVCommon.TSBWebDAVFilterTest.wdftAllOf)
						{
							if (!EvaluateTextMatch(PropList, TextMatch))
								return false;
						}
					}
					else if (Filter is TElCardDavParamFilter)
					{
						TElCardDavParamFilter ParamFilter = (Filter as TElCardDavParamFilter);
						if (SubFilter.Test == SBWebDAVCommon.TSBWebDAVFilterTest.wdftAnyOf)
						{
							if (EvaluateParamFilter(PropList, ParamFilter))
								return true;
						}
						else if (SubFilter.Test == SBWebDAVCommon.TSBWebDAVFilterTest.wdftAllOf)
						{
							if (!EvaluateParamFilter(PropList, ParamFilter))
								return false;
						}
					}
					else
					{
						// Any child other than a text match or a param filter aborts the whole
						// evaluation with an exception instead of being ignored.
						throw new EElWebDAVError("Filter type is not supported");
					}
					
					i++;
				}
				while (i != Bound);
			}
			return Result;
		}
		
		/// <summary>
		/// Returns true when at least one value in the property list matches the text filter under
		/// its collation and match type, and then applies NegateCondition to that combined result.
		/// A negated filter therefore matches only when no value matches. Any exception, including
		/// one from creating the collation, gives false whether or not the filter is negated.
		/// </summary>
		protected internal bool EvaluateTextMatch(TElDirInfoPropertiesList PropList, TElWebDAVTextMatchFilter TextMatch)
		{
			bool Result = false;
			try
			{
				TElWebDAVCollation Coll = TElWebDAVCollation.CreateInstance(TextMatch.Collation);
				try
				{
					int Bound = PropList.SubPropertyCount - 1;
					int i = 0;
					if (i <= Bound)
					{
						Bound++;
						do
						{
							// Result can only flip from false to true here, and an unrecognised
							// match type leaves it unchanged.
							switch (TextMatch.MatchType)
							{
								
								case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmEquals: 
									Result = Result || Coll.Equals(PropList[i].Value, TextMatch.Value);
									break;
								
								case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmContains: 
									Result = Result || Coll.IndexOf(PropList[i].Value, TextMatch.Value) >= 0;
									break;
								
								case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmStartsWith: 
									Result = Result || Coll.StartsWith(PropList[i].Value, TextMatch.Value);
									break;
								
								case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmEndsWith: 
									Result = Result || Coll.EndsWith(PropList[i].Value, TextMatch.Value);
									break;
							}
							// Scanning stops at the first matching value, because later values
							// cannot change a result that is already true.
							if (Result)
								break;
							i++;
						}
						while (i != Bound);
					}
					// Negation applies once to the whole list, not to each value. For example,
					// values "Ann" and "Bob" tested with a negated equals "Ann" give false,
					// because "Ann" matched.
					if (TextMatch.NegateCondition)
						Result = !Result;
				}
				finally
				{
					// The collation is released even when a comparison throws. FreeAndNil takes an
					// object reference, hence the temporary variable.
					object Temp = Coll;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Coll = (TElWebDAVCollation) Temp;
				}
			}
			catch (Exception)
			{
				// A failure in the collation or in a comparison is reported as no match instead of
				// propagating to the caller.
				Result = false;
			}
			return Result;
		}
		
		/// <summary>
		/// Applies the same collation test as EvaluateTextMatch to one property value, with
		/// negation and the exception-gives-false rule handled the same way.
		/// </summary>
		protected internal bool EvaluateTextMatchSingle(TElDirInfoProperty Prop, TElWebDAVTextMatchFilter TextMatch)
		{
			bool Result = false;
			try
			{
				TElWebDAVCollation Coll = TElWebDAVCollation.CreateInstance(TextMatch.Collation);
				try
				{
					switch (TextMatch.MatchType)
					{
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmEquals: 
							Result = Result || Coll.Equals(Prop.Value, TextMatch.Value);
							break;
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmContains: 
							Result = Result || Coll.IndexOf(Prop.Value, TextMatch.Value) >= 0;
							break;
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmStartsWith: 
							Result = Result || Coll.StartsWith(Prop.Value, TextMatch.Value);
							break;
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmEndsWith: 
							Result = Result || Coll.EndsWith(Prop.Value, TextMatch.Value);
							break;
					}
					if (TextMatch.NegateCondition)
						Result = !Result;
				}
				finally
				{
					object Temp = Coll;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Coll = (TElWebDAVCollation) Temp;
				}
			}
			catch (Exception)
			{
				Result = false;
			}
			return Result;
		}
		
		/// <summary>
		/// Attribute counterpart of the single-value text test, comparing the attribute's value
		/// through the filter's collation.
		/// </summary>
		protected internal bool EvaluateTextMatchSingle(TElDirInfoAttribute Attr, TElWebDAVTextMatchFilter TextMatch)
		{
			bool Result = false;
			try
			{
				TElWebDAVCollation Coll = TElWebDAVCollation.CreateInstance(TextMatch.Collation);
				try
				{
					switch (TextMatch.MatchType)
					{
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmEquals: 
							Result = Result || Coll.Equals(Attr.Value, TextMatch.Value);
							break;
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmContains: 
							Result = Result || Coll.IndexOf(Attr.Value, TextMatch.Value) >= 0;
							break;
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmStartsWith: 
							Result = Result || Coll.StartsWith(Attr.Value, TextMatch.Value);
							break;
						
						case SBWebDAVCommon.TSBWebDAVFilterTextMatchType.wdfmEndsWith: 
							Result = Result || Coll.EndsWith(Attr.Value, TextMatch.Value);
							break;
					}
					if (TextMatch.NegateCondition)
						Result = !Result;
				}
				finally
				{
					object Temp = Coll;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Coll = (TElWebDAVCollation) Temp;
				}
			}
			catch (Exception)
			{
				Result = false;
			}
			return Result;
		}
		
		/// <summary>
		/// Reports whether any value in the list falls in the half-open range from Start,
		/// inclusive, to End_, exclusive. Each value is converted with CalDAVTimeToDateTime, and
		/// the loop stops at the first value inside the range. An empty list gives false.
		/// </summary>
		protected internal bool EvaluateTimeRange(TElDirInfoPropertiesList PropList, TElWebDAVTimeRangeBase TimeRange)
		{
			string Value;
			DateTime PropDT;
			bool Result = false;
			int Bound = PropList.SubPropertyCount - 1;
			int i = 0;
			if (i <= Bound)
			{
				Bound++;
				do
				{
					Value = PropList[i].Value;
					PropDT = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(Value);
					
					// Worked example: with Start 10:00 and End_ 11:00, a value of 10:00 matches
					// and 11:00 does not.
					Result = (SBUtils.__Global.DateTimeCompare(TimeRange.Start, PropDT) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, PropDT) > 0);
					if (Result)
						break;
					i++;
				}
				while (i != Bound);
			}
			return Result;
		}
		
		/// <summary>
		/// Decides whether a calendar component overlaps the time range, using rules chosen by the
		/// component name. Any other name gives false. Every early return happens while Valid is
		/// still false, so a parse failure or a missing required property means no match.
		/// </summary>
		protected internal bool EvaluateTimeRange(TElDirInfo Section, TElWebDAVTimeRangeBase TimeRange)
		{
			TElDirInfoPropertiesList PropList;
			TElDirInfoProperty Prop;
			TElDirInfo Parent;
			TElDirInfoAttribute RelatedAttribute;
			string Related;
			DateTime Trigger;
			DateTime ComponentStart = default(DateTime);
			DateTime ComponentEnd = default(DateTime);
			DateTime Due = default(DateTime);
			DateTime Completed = default(DateTime);
			DateTime Created = default(DateTime);
			DateTime ProcessedStart = default(DateTime);
			DateTime ProcessedEnd = default(DateTime);
			bool Valid;
			bool IsDateTime = false;
			bool DTStartPresent;
			bool DTEndPresent;
			bool DurationPresent;
			bool DurationNonZero = false;
			bool DuePresent;
			bool CompletedPresent;
			bool CreatedPresent;
			bool FBPresent;
			bool AlarmDurationPresent;
			bool RelatedPresent;
			bool DurationNegative = false;
			bool AlarmDurationNegative = false;
			bool TriggerNegative = false;
			int DurationWeeks = 0;
			int DurationDays = 0;
			int DurationHours = 0;
			int DurationMinutes = 0;
			int DurationSeconds = 0;
			int AlarmDurationWeeks = 0;
			int AlarmDurationDays = 0;
			int AlarmDurationHours = 0;
			int AlarmDurationMinutes = 0;
			int AlarmDurationSeconds = 0;
			int TriggerWeeks = 0;
			int TriggerDays = 0;
			int TriggerHours = 0;
			int TriggerMinutes = 0;
			int TriggerSeconds = 0;
			int RepeatCount;
			
			Valid = false;
			
			if ((SBStrUtils.__Global.StringEquals(Section.Name, "VEVENT")))
			{
				PropList = Section["DTEND"];
				DTEndPresent = ((PropList != null) && PropList.IsSingle);
				if (DTEndPresent)
				{
					ComponentEnd = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(PropList.SingleProperty.Value);
				}
				PropList = Section["DURATION"];
				DurationPresent = ((PropList != null) && PropList.IsSingle);
				if (DurationPresent)
				{
					try
					{
						if (!ParseDuration(PropList.SingleProperty.Value, ref DurationNegative, ref DurationWeeks, ref DurationDays, ref DurationHours, ref DurationMinutes, ref DurationSeconds))
							return Valid;
						// A duration counts as non-zero only when some unit is positive, so PT0S
						// leaves DurationNonZero false. A parse exception is also treated as a
						// zero duration.
						DurationNonZero = (((DurationWeeks > 0) || (DurationDays > 0) || (DurationHours > 0) || (DurationMinutes > 0) || (DurationSeconds > 0)));
					}
					catch (Exception)
					{
						DurationNonZero = false;
					}
				}
				IsDateTime = false;
				try
				{
					PropList = Section["DTSTART"];
					DTStartPresent = ((PropList != null) && PropList.IsSingle);
					if (DTStartPresent)
					{
						// GetDirInfoDateTime also reports through IsDateTime whether DTSTART
						// carries a time part, and that flag selects between the last two branches
						// below.
						ComponentStart = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
				}
				catch (Exception E1)
				{
					// When the default handler asks for it, the exception is rethrown; otherwise
					// the event is treated as not matching.
					if (SBUtils.__Global.DefaultExceptionHandler(E1))
						throw;
					return Valid;
				}
				
				// An event without a single DTSTART never matches.
				if (!DTStartPresent)
					return Valid;
				
				// With an explicit end, overlap means Start is before DTEND and End_ is after
				// DTSTART, both compared strictly.
				if ((DTEndPresent && !DurationPresent) && !DurationNonZero)
				{
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentEnd) < 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if ((!DTEndPresent && DurationPresent) && DurationNonZero)
				{
					// The end is derived from DTSTART plus the duration. For example, DTSTART
					// 09:00 with PT1H gives an end of 10:00, which is then compared like a DTEND.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, AddDuration(ComponentStart, DurationNegative, DurationWeeks, DurationDays, DurationHours, DurationMinutes, DurationSeconds)) < 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if ((!DTEndPresent && DurationPresent) && !DurationNonZero)
				{
					// A zero duration makes the event an instant, which matches when DTSTART lies
					// in the range from Start to End_, with End_ excluded.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentStart) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if (((!DTEndPresent && !DurationPresent && !DurationNonZero) && IsDateTime))
				{
					// With no end, no duration and a date-time start, the event is treated as an
					// instant at DTSTART.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentStart) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if (((!DTEndPresent && !DurationPresent && !DurationNonZero) && !IsDateTime))
				{
					// A date-only start with no end or duration spans one day. For example, a
					// start on the 5th covers the range up to the start of the 6th.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, SBUtils.__Global.DateTimeAddDays(ComponentStart, 1)) < 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
			}
			else if ((SBStrUtils.__Global.StringEquals(Section.Name, "VTODO")))
			{
				// For a task, DTSTART and DUE are read here, and a DURATION that fails to parse
				// ends the test with no match.
				PropList = Section["DTSTART"];
				DTStartPresent = ((PropList != null) && PropList.IsSingle);
				if (DTStartPresent)
				{
					ComponentStart = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(PropList.SingleProperty.Value);
				}
				PropList = Section["DURATION"];
				DurationPresent = ((PropList != null) && PropList.IsSingle);
				if (DurationPresent && !ParseDuration(PropList.SingleProperty.Value, ref DurationNegative, ref DurationWeeks, ref DurationDays, ref DurationHours, ref DurationMinutes, ref DurationSeconds))
					return Valid;
				PropList = Section["DUE"];
				DuePresent = ((PropList != null) && PropList.IsSingle);
				if (DuePresent)
				{
					try
					{
						// Only the DUE read is guarded. Its exception follows the same rule:
						// rethrow if the handler asks for it, otherwise no match.
						Due = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
					catch (Exception E2)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E2))
							throw;
						return Valid;
					}
				}
				PropList = Section["COMPLETED"];
				CompletedPresent = ((PropList != null) && PropList.IsSingle);
				if (CompletedPresent)
				{
					Completed = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(PropList.SingleProperty.Value);
				}
				PropList = Section["CREATED"];
				CreatedPresent = ((PropList != null) && PropList.IsSingle);
				if (CreatedPresent)
				{
					Created = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(PropList.SingleProperty.Value);
				}
				
				if ((DTStartPresent && DurationPresent) && !DuePresent)
				{
					// The task ends at DTSTART plus DURATION, and that end must not be before
					// Start. If End_ is at or before DTSTART, End_ must still reach that computed
					// end.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, AddDuration(ComponentStart, DurationNegative, DurationWeeks, DurationDays, DurationHours, DurationMinutes, DurationSeconds)) <= 0) && ((SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) <= 0) ? (SBUtils.__Global.DateTimeCompare(TimeRange.End_, AddDuration(ComponentStart, DurationNegative, DurationWeeks, DurationDays, DurationHours, DurationMinutes, DurationSeconds)) >= 0) : true));
				}
				else if ((DTStartPresent && !DurationPresent) && DuePresent)
				{
					// If Start is at or after DUE, the range must also start at or before DTSTART.
					// If End_ is at or before DTSTART, the range must also end at or after DUE.
					Valid = (((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Due) >= 0) ? (SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentStart) <= 0) : true) && ((SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) <= 0) ? (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Due) >= 0) : true));
				}
				else if ((DTStartPresent && !DurationPresent) && !DuePresent)
				{
					// With a start only, the task is an instant at DTSTART, tested against the
					// half-open range.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentStart) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if ((!DTStartPresent && !DurationPresent) && DuePresent)
				{
					// With DUE only, DUE must lie after Start and at or before End_. This excludes
					// the start and includes the end, the reverse of the half-open rule used
					// elsewhere.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Due) < 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Due) >= 0));
				}
				else if ((!DTStartPresent && !DurationPresent) && !DuePresent)
				{
					// With no start, duration or due, the test falls back to COMPLETED and
					// CREATED. If neither is present, the task matches any range.
					if ((CompletedPresent && CreatedPresent))
					{
						// If Start is after CREATED, it must not be after COMPLETED. If End_ is
						// before CREATED, it must reach COMPLETED.
						Valid = (((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Created) > 0) ? (SBUtils.__Global.DateTimeCompare(TimeRange.Start, Completed) <= 0) : true) && ((SBUtils.__Global.DateTimeCompare(TimeRange.End_, Created) < 0) ? (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Completed) >= 0) : true));
					}
					else if ((CompletedPresent && !CreatedPresent))
					{
						// With COMPLETED only, COMPLETED must lie between Start and End_,
						// inclusive at both ends.
						Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Completed) <= 0) && (!(SBUtils.__Global.DateTimeCompare(TimeRange.End_, Completed) < 0)));
					}
					else if (((!CompletedPresent && CreatedPresent)))
					{
						// With CREATED only, the task matches whenever the range ends after
						// CREATED.
						Valid = (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Created) > 0);
					}
					else if (((!CompletedPresent && !CreatedPresent)))
					{
						Valid = true;
					}
				}
			}
			else if ((SBStrUtils.__Global.StringEquals(Section.Name, "VJOURNAL")))
			{
				// A journal matches only when it has a DTSTART. A date-time start is an instant,
				// and a date-only start covers that one day.
				IsDateTime = false;
				try
				{
					PropList = Section["DTSTART"];
					DTStartPresent = ((PropList != null) && PropList.IsSingle);
					if (DTStartPresent)
					{
						ComponentStart = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
				}
				catch (Exception E3)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E3))
						throw;
					return Valid;
				}
				
				if ((DTStartPresent && IsDateTime))
				{
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentStart) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if ((DTStartPresent && !IsDateTime))
				{
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, SBUtils.__Global.DateTimeAddDays(ComponentStart, 1)) < 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if (!DTStartPresent)
				{
					Valid = false;
				}
			}
			else if ((SBStrUtils.__Global.StringEquals(Section.Name, "VFREEBUSY")))
			{
				// The component's own span is tested when it has both DTSTART and DTEND; otherwise
				// its FREEBUSY periods are tested.
				IsDateTime = false;
				try
				{
					PropList = Section["DTSTART"];
					DTStartPresent = ((PropList != null) && PropList.IsSingle);
					if (DTStartPresent)
					{
						ComponentStart = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
					PropList = Section["DTEND"];
					DTEndPresent = ((PropList != null) && PropList.IsSingle);
					if (DTEndPresent)
					{
						ComponentEnd = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
				}
				catch (Exception E4)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E4))
						throw;
					return Valid;
				}
				
				PropList = Section["FREEBUSY"];
				FBPresent = (PropList != null);
				
				if ((DTStartPresent && DTEndPresent))
				{
					// Here Start may equal DTEND, because this comparison is inclusive, unlike the
					// strict comparison used for events.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ComponentEnd) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ComponentStart) > 0));
				}
				else if (FBPresent)
				{
					int Bound = PropList.SubPropertyCount - 1;
					int i = 0;
					if (i <= Bound)
					{
						Bound++;
						do
						{
							Prop = PropList[i];
							// Every FREEBUSY period must parse. The first period that fails to
							// parse makes the whole component fail, and the first period that
							// overlaps the range makes it match.
							if (!ParseFreeBusyPeriod(Prop.Value, ref ProcessedStart, ref ProcessedEnd))
								return Valid;
							// Worked example: a period from 09:00 to 10:00 does not match a range
							// starting at 10:00, because Start must be strictly before the
							// period's end.
							Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, ProcessedEnd) < 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, ProcessedStart) > 0));
							if (Valid)
								return Valid;
							i++;
						}
						while (i != Bound);
					}
				}
				else
				{
					// Without both bounds and without FREEBUSY lines, the component does not
					// match.
					Valid = false;
				}
			}
			else if ((SBStrUtils.__Global.StringEquals(Section.Name, "VALARM")))
			{
				// An alarm is evaluated only inside a VEVENT or VTODO, because its trigger may be
				// relative to the parent's start, end or due time.
				Parent = Section.Parent;
				if (((Parent == null) ? true : (!SBStrUtils.__Global.StringEquals(Parent.Name, "VEVENT") && !SBStrUtils.__Global.StringEquals(Parent.Name, "VTODO"))))
					return Valid;
				PropList = Section["TRIGGER"];
				// A missing TRIGGER, or more than one, means no match.
				if (((PropList == null) ? true : !PropList.IsSingle))
					return Valid;
				try
				{
					Trigger = GetDirInfoDateTime(PropList, ref IsDateTime);
					// When the trigger does not yield a date-time, its value is parsed as a
					// duration offset instead, and an unparsable offset ends with no match.
					if (SBUtils.__Global.DateTimeEquals(Trigger, SBUtils.__Global.EmptyDateTime()))
					{
						if (!ParseDuration(PropList.SingleProperty.Value, ref TriggerNegative, ref TriggerWeeks, ref TriggerDays, ref TriggerHours, ref TriggerMinutes, ref TriggerSeconds))
							return Valid;
					}
					RelatedAttribute = PropList.SingleProperty.AttributeByName("RELATED");
					RelatedPresent = (RelatedAttribute != null);
					if (RelatedPresent)
					{
						Related = RelatedAttribute.Value;
					}
					else
					{
						// Without a RELATED attribute, the trigger offset is measured from the
						// start.
						Related = "START";
					}
					PropList = Section["REPEAT"];
					if (((PropList != null) && PropList.IsSingle))
					{
						// RepeatCount is left at -1 when REPEAT is absent, and that value disables
						// the repeat loop below. A conversion exception falls into the shared
						// handler.
						RepeatCount = SBStrUtils.__Global.StrToInt(PropList.SingleProperty.Value);
					}
					else
					{
						RepeatCount = -1;
					}
					PropList = Section["DURATION"];
					AlarmDurationPresent = ((PropList != null) && PropList.IsSingle);
					if (AlarmDurationPresent && !ParseDuration(PropList.SingleProperty.Value, ref AlarmDurationNegative, ref AlarmDurationWeeks, ref AlarmDurationDays, ref AlarmDurationHours, ref AlarmDurationMinutes, ref AlarmDurationSeconds))
						return Valid;
					IsDateTime = false;
					// The parent's DTSTART, DTEND, DURATION and DUE are read so a relative trigger
					// can be anchored. All of these reads share the surrounding exception handler.
					PropList = Parent["DTSTART"];
					DTStartPresent = ((PropList != null) && PropList.IsSingle);
					if (DTStartPresent)
					{
						ComponentStart = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
					PropList = Parent["DTEND"];
					DTEndPresent = ((PropList != null) && PropList.IsSingle);
					if (DTEndPresent)
					{
						ComponentEnd = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
					PropList = Parent["DURATION"];
					DurationPresent = ((PropList != null) && PropList.IsSingle);
					if (DurationPresent && !ParseDuration(PropList.SingleProperty.Value, ref DurationNegative, ref DurationWeeks, ref DurationDays, ref DurationHours, ref DurationMinutes, ref DurationSeconds))
						return Valid;
					PropList = Parent["DUE"];
					DuePresent = ((PropList != null) && PropList.IsSingle);
					if (DuePresent)
					{
						Due = GetDirInfoDateTime(PropList, ref IsDateTime);
					}
				}
				catch (Exception E5)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E5))
						throw;
					return Valid;
				}
				
				if (!SBUtils.__Global.DateTimeEquals(Trigger, SBUtils.__Global.EmptyDateTime()))
				{
					// An absolute trigger is tested directly as an instant in the half-open range.
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Trigger) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Trigger) > 0));
				}
				else
				{
					// A start-relative trigger is resolved from the parent's DTSTART.
					if ((SBStrUtils.__Global.StringEquals(Related, "START") && DTStartPresent))
					{
						Trigger = AddDuration(ComponentStart, TriggerNegative, TriggerWeeks, TriggerDays, TriggerHours, TriggerMinutes, TriggerSeconds);
					}
					else if ((SBStrUtils.__Global.StringEquals(Parent.Name, "VEVENT") && SBStrUtils.__Global.StringEquals(Related, "END")))
					{
						// For an event, an end-relative trigger is measured from DTEND, or from
						// DTSTART plus DURATION when DTEND is absent. With neither, the alarm
						// cannot be placed and does not match.
						if (DTEndPresent)
						{
							Trigger = AddDuration(ComponentEnd, TriggerNegative, TriggerWeeks, TriggerDays, TriggerHours, TriggerMinutes, TriggerSeconds);
						}
						else if ((DTStartPresent && DurationPresent))
						{
							ComponentEnd = AddDuration(ComponentStart, DurationNegative, DurationWeeks, DurationDays, DurationHours, DurationMinutes, DurationSeconds);
							Trigger = AddDuration(ComponentEnd, TriggerNegative, TriggerWeeks, TriggerDays, TriggerHours, TriggerMinutes, TriggerSeconds);
						}
						else
						{
							return Valid;
						}
					}
					else if ((SBStrUtils.__Global.StringEquals(Parent.Name, "VTODO") && SBStrUtils.__Global.StringEquals(Related, "END")))
					{
						if (DuePresent)
						{
							// For a task, an end-relative trigger is measured from DUE. The trigger
							// offset is added to it.
							Trigger = AddDuration(Due, TriggerNegative, TriggerWeeks, TriggerDays, TriggerHours, TriggerMinutes, TriggerSeconds);
						}
						else if ((DTStartPresent && DurationPresent))
						{
							// Without DUE, the task's end is derived from DTSTART plus DURATION
							// before the trigger offset is added.
							ComponentEnd = AddDuration(ComponentStart, DurationNegative, DurationWeeks, DurationDays, DurationHours, DurationMinutes, DurationSeconds);
							Trigger = AddDuration(ComponentEnd, TriggerNegative, TriggerWeeks, TriggerDays, TriggerHours, TriggerMinutes, TriggerSeconds);
						}
						else
						{
							return Valid;
						}
					}
					else
					{
						// Any other RELATED value, or START without a parent DTSTART, leaves the
						// trigger unresolved, so the alarm does not match.
						return Valid;
					}
					Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Trigger) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Trigger) > 0));
					// Repeats are tried only when the first firing missed, the alarm has a
					// DURATION and REPEAT was given.
					if ((!Valid && AlarmDurationPresent) && (RepeatCount != -1))
					{
						int Bound = RepeatCount - 1;
						int i = 0;
						if (i <= Bound)
						{
							Bound++;
							do
							{
								// Each repetition adds the alarm DURATION to the previous firing.
								// For example, a trigger at 09:00 with PT5M and REPEAT 2 tests
								// 09:05 and then 09:10.
								Trigger = AddDuration(Trigger, AlarmDurationNegative, AlarmDurationWeeks, AlarmDurationDays, AlarmDurationHours, AlarmDurationMinutes, AlarmDurationSeconds);
								Valid = ((SBUtils.__Global.DateTimeCompare(TimeRange.Start, Trigger) <= 0) && (SBUtils.__Global.DateTimeCompare(TimeRange.End_, Trigger) > 0));
								if (Valid)
									return Valid;
								i++;
							}
							while (i != Bound);
						}
					}
				}
			}
			else
			{
				Valid = false;
			}
			
			return Valid;
		}
		
		/// <summary>
		/// Returns -1 when some property value, in this component or a nested one, converts to a
		/// date-time before CalDAVOptions.MinDateTime, 1 when one is after MaxDateTime, and 0
		/// otherwise. The search stops at the first out-of-range value, checking this component's
		/// properties before its subsections, so the sign comes from whichever value is met first.
		/// </summary>
		protected internal int CheckDateTimeLimits(TElDirInfo Di)
		{
			TElDirInfoPropertiesList Pl;
			TElDirInfoProperty Prop;
			string[] ARR;
			int Index;
			int ArrLength;
			DateTime Dt;
			int Result = 0;
			ARR = Di.GetPropertyNames();
			if (ARR != null)
			{
				for (Index = 0; Index < ARR.Length; Index++)
				{
					// Every value of every property is tried as a date-time. Values that give
					// EmptyDateTime are skipped, so non-date properties never affect the result.
					Pl = Di[ARR[Index]];
					int Bound = Pl.SubPropertyCount - 1;
					// ArrLength serves here as the index of the value within this property's list.
					ArrLength = 0;
					if (ArrLength <= Bound)
					{
						Bound++;
						do
						{
							Prop = Pl[ArrLength];
							Dt = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(Prop.Value);
							if (!SBUtils.__Global.DateTimeEquals(Dt, SBUtils.__Global.EmptyDateTime()))
							{
								if (SBUtils.__Global.DateTimeBefore(Dt, CalDAVOptions.MinDateTime))
								{
									Result = -1;
								}
								else if (SBUtils.__Global.DateTimeAfter(Dt, CalDAVOptions.MaxDateTime))
								{
									Result = 1;
								}
								else
								{
									Result = 0;
								}
								if (Result != 0)
									return Result;
							}
							ArrLength++;
						}
						while (ArrLength != Bound);
					}
				}
			}
			int SectionBound = Di.SectionCount - 1;
			Index = 0;
			if (Index <= SectionBound)
			{
				SectionBound++;
				do
				{
					// A non-zero result from any nested section ends the walk immediately.
					Result = CheckDateTimeLimits(Di.get_Sections(Index));
					if (Result != 0)
						return Result;
					Index++;
				}
				while (Index != SectionBound);
			}
			return Result;
		}
		
		/// <summary>
		/// Adds the number of ATTENDEE values in this component and in all nested sections to
		/// Count. The caller must initialise Count, since it is only incremented. For example, a
		/// VEVENT with 2 attendees that holds a VALARM with 1 attendee adds 3.
		/// </summary>
		protected internal void GetAttendeeCount(TElDirInfo Di, ref int Count)
		{
			TElDirInfoPropertiesList Pl;
			int Idx;
			
			Pl = Di["ATTENDEE"];
			if (Pl != null)
			{
				Count = Count + Pl.SubPropertyCount;
			}
			int Bound = Di.SectionCount - 1;
			Idx = 0;
			if (Idx <= Bound)
			{
				Bound++;
				do
				{
					GetAttendeeCount(Di.get_Sections(Idx), ref Count);
					Idx++;
				}
				while (Idx != Bound);
			}
		}
		
		/// <summary>
		/// Collects the distinct principals named in the current resource's ACL. For each
		/// principal, it writes a response listing the properties requested in the body's prop
		/// element: properties found by GetProperty, and the others as not-found entries. The
		/// multistatus document goes to FResponse with status 207. A missing prop element gives
		/// 400, and a failed owner or group read gives 500.
		/// </summary>
		protected internal void ProcessACLPrincipalPropSetReport(SBWebDAVCommon.TSBWebDAVDepth Depth, TElXMLDOMElement Base)
		{
			ArrayList ACL;
			TElStringList Principals = new TElStringList();
			bool Handled = false;
			TElXMLDOMDocument Doc;
			TElXMLUTF8Codec Codec;
			TElXMLDOMNode MultiStatus;
			TElXMLDOMNode P;
			TElXMLDOMNode MSR;
			ArrayList PrList;
			TSBDisposableObjectList NFList;
			TElWebDAVProperty Prop;
			TElWebDAVPropertyInfo PropInfo;
			int idx;
			string Value = null;
			bool Readed = false;
			
			try
			{
				ACL = new ArrayList();
				try
				{
					Handled = false;
					// The ACL list is filled by the FOnGetACL callback. The Handled flag it sets
					// decides below whether the ACE objects are freed along with the list.
					ACLOptions.FOnGetACL(this, FCurrentRequest.URL, FPrincipal, ACL, ref Handled);
					
					int Bound = ACL.Count - 1;
					idx = 0;
					if (idx <= Bound)
					{
						Bound++;
						do
						{
							TElWebDAVACE ACE = (ACL[idx] as TElWebDAVACE);
							
							if (ACE.PrincipalType == SBWebDAVCommon.TSBPrincipalType.wptHref)
							{
								// Principals are de-duplicated by exact string, so an href named
								// by several ACEs gets only one response.
								if (Principals.IndexOf(ACE.Value) < 0)
								{
									Principals.Add(ACE.Value);
								}
							}
							else if (ACE.PrincipalType == SBWebDAVCommon.TSBPrincipalType.wptPropertyOwner)
							{
								// Property-owner and property-group entries resolve to the
								// resource's owner or group value through the read handlers. If
								// that value can't be read, the request ends with 500.
								DoOwnerReadValue(this, FCurrentRequest.URL, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, ref Value, null, ref Readed);
								if (!Readed)
								{
									DoStatusCode(500);
									return ;
								}
								if (Principals.IndexOf(Value) < 0)
								{
									Principals.Add(Value);
								}
							}
							else if (ACE.PrincipalType == SBWebDAVCommon.TSBPrincipalType.wptPropertyGroup)
							{
								DoGroupReadValue(this, FCurrentRequest.URL, SBStrUtils.__Global.EmptyString, SBStrUtils.__Global.EmptyString, ref Value, null, ref Readed);
								if (!Readed)
								{
									DoStatusCode(500);
									return ;
								}
								if (Principals.IndexOf(Value) < 0)
								{
									Principals.Add(Value);
								}
							}
							
							idx++;
						}
						while (idx != Bound);
					}
				}
				finally
				{
					// ACE objects are freed only when the callback reported Handled, while the
					// list itself is always released.
					if (Handled)
					{
						int Bound = ACL.Count - 1;
						idx = 0;
						if (idx <= Bound)
						{
							Bound++;
							do
							{
								(ACL[idx] as TElWebDAVACE).Free();
								idx++;
							}
							while (idx != Bound);
						}
					}
					object Temp = ACL;
					SBUtils.__Global.FreeAndNil(ref Temp);
					ACL = (ArrayList) Temp;
				}
				// The prop check comes after the ACL has been gathered, so the callback and the
				// owner and group reads still run for a request that then fails with 400.
				if (SBXMLUtils.__Global.FindChildElementByLocalName(Base, "prop") == null)
				{
					DoStatusCode(400);
					return ;
				}
				Doc = new TElXMLDOMDocument();
				try
				{
					Codec = new TElXMLUTF8Codec();
					try
					{
						// The output is encoded as UTF-8 without a byte-order mark.
						Codec.WriteBOM = false;
						MultiStatus = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "multistatus"));
						Doc.AppendChild(MultiStatus);
						
						int Bound = Principals.Count - 1;
						idx = 0;
						if (idx <= Bound)
						{
							Bound++;
							do
							{
								PrList = new ArrayList();
								NFList = new TSBDisposableObjectList();
								try
								{
									// The prop element is looked up again for each principal, so
									// every response lists the same requested properties in
									// document order.
									P = SBXMLUtils.__Global.FindChildElementByLocalName(Base, "prop");
									P = (P.FirstChild);
									while (P != null)
									{
										// element nodes only
										if (P.NodeType == 1)
										{
											// A property the server knows goes into the found
											// list. An unknown one is recorded in NFList by
											// namespace and local name so that BuildPropResponse
											// can include it.
											Prop = GetProperty(P.NamespaceURI, P.LocalName);
											if (Prop != null)
											{
												PrList.Add(Prop);
											}
											else
											{
												PropInfo = new TElWebDAVPropertyInfo(P.NamespaceURI, P.LocalName, "");
												NFList.Add(PropInfo);
											}
										}
										P = P.NextSibling;
									}
									MSR = BuildPropResponse(Doc, Principals.get_Strings(idx), PrList, NFList);
									MultiStatus.AppendChild(MSR);
								}
								finally
								{
									// Both per-principal lists are freed after each response,
									// whether or not building it succeeded.
									object Temp = PrList;
									SBUtils.__Global.FreeAndNil(ref Temp);
									PrList = (ArrayList) Temp;
									Temp = NFList;
									SBUtils.__Global.FreeAndNil(ref Temp);
									NFList = (TSBDisposableObjectList) Temp;
								}
								idx++;
							}
							while (idx != Bound);
						}
						// The status code is set only after the whole body has been written to
						// FResponse.
						Doc.SaveToStream(FResponse, 0, Codec);
						DoStatusCode(207);
					}
					finally
					{
						object Temp = Codec;
						SBUtils.__Global.FreeAndNil(ref Temp);
						Codec = (TElXMLUTF8Codec) Temp;
					}
				}
				finally
				{
					object Temp = Doc;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Doc = (TElXMLDOMDocument) Temp;
				}
			}
			finally
			{
				object Temp = Principals;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Principals = (TElStringList) Temp;
			}
		}
	}
}
