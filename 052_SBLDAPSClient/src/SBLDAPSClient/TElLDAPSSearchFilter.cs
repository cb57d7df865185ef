using System;
using System.Text;

using SBStrUtils;
using SBUtils;

namespace SBLDAPSClient
{
	/// <summary>
	///   Search filter builder.
	/// </summary>
	public class TElLDAPSSearchFilter : TSBDisposableBase
	{
		private TSBLDAPSLogicalOperator FLastOperator;
		private string FFilter;
		private int FCount;

		private bool GetEmpty()
		{
			return FCount == 0;
		}

		/// <summary>
		///   Creates a new instance of the <b>TElLDAPSSearchFilter</b> class.
		/// </summary>
		public TElLDAPSSearchFilter()
			: base()
		{
			FCount = 0;
		}

		/// <summary>
		/// Creates a new instance of the TElLDAPSSearchFilter class.
		/// </summary>
		/// <param name="LogicalOperator">Logical operator to use when combining resulting filter with another filters.</param>
		/// <param name="Attribute">Specifies the name of the attribute to use when comparing against values in a directory.</param>
		/// <param name="Equality">Specifies the search operation.</param>
		/// <param name="Value">Specifies the value matching the one in a directory.</param>
		public TElLDAPSSearchFilter(TSBLDAPSLogicalOperator LogicalOperator, string Attribute, TSBLDAPSEquality Equality, string Value)
			: base()
		{
			FCount = 0;
			AddCondition(LogicalOperator, Attribute, Equality, Value);
		}

		/// <summary>
		/// Destroys an instance of the TElLDAPSSearchFilter class.
		/// </summary>
		override public void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Resulting search filter string.
		/// </summary>
		public override string ToString()
		{
			string result;
			// With one condition the wrapper "(&" or "(|" is dropped: "(&(cn=x)" becomes "(cn=x)"
			// by skipping the first two characters.
			if (FCount == 0)
				result = "";
			else if (FCount == 1)
			{
				result = (SBStrUtils.__Global.StringSubstring(FFilter, 2,
						SBUtils.__Global.Length(FFilter) - 2)
				);
			}
			else
			{
				// With two or more conditions the operator group opened on the first call is still
				// unclosed, so it is closed here.
				result = FFilter + ")";
			}
			return result;
		}

		/// <summary>
		/// Adds a search condition to the filter being build.
		/// </summary>
		/// <param name="LogicalOperator">Logical operator to use when combining resulting filter with another filters.</param>
		/// <param name="Attribute">Specifies the name of the attribute to use when comparing against values in a directory.</param>
		/// <param name="Equality">Specifies the search operation.</param>
		/// <param name="Value">Specifies the value matching the one in a directory.</param>
		public void AddCondition(TSBLDAPSLogicalOperator LogicalOperator, string Attribute, TSBLDAPSEquality Equality, string Value = "")
		{
			// The first condition opens the group with its operator; that group stays open until
			// ToString closes it.
			if (FCount == 0)
			{
				FFilter = "(" + GetLogOp(LogicalOperator);
				FLastOperator = LogicalOperator;
			}
			// A change of operator nests the current group inside a new one: "(&(a=1)(b=2)" plus
			// an OR becomes "(|(&(a=1)(b=2))", and the next condition joins the outer group.
			// FLastOperator is updated on each change, so later calls compare against the
			// operator of the current outer group.
			if ((FCount > 0) && (FLastOperator != LogicalOperator))
			{
				FFilter = "(" + GetLogOp(LogicalOperator) + FFilter + ")";
				FLastOperator = LogicalOperator;
			}

			// Escaping happens before the value is placed, so a value such as "a*b" is matched
			// literally as "a\2ab" rather than acting as a wildcard.
			Value = EscapeFilterValue(Value);

			switch (Equality)
			{
				case TSBLDAPSEquality.leEqual:
					FFilter = FFilter + "(" + Attribute + "=" + Value + ")";
					break;
				case TSBLDAPSEquality.leNotEqual:
					FFilter = FFilter + "(!(" + Attribute + "=" + Value + "))";
					break;
				case TSBLDAPSEquality.leAny:
					// Presence ignores Value entirely.
					FFilter = FFilter + "(" + Attribute + "=*)";
					break;
				case TSBLDAPSEquality.leContains:
					FFilter = FFilter + "(" + Attribute + "=*" + Value + "*)";
					break;
				case TSBLDAPSEquality.leDoesNotContain:
					FFilter = FFilter + "(!(" + Attribute + "=*" + Value + "*))";
					break;
				case TSBLDAPSEquality.leLessOrEqual:
					FFilter = FFilter + "(" + Attribute + "<=" + Value + ")";
					break;
				case TSBLDAPSEquality.leGreaterOrEqual:
					FFilter = FFilter + "(" + Attribute + ">=" + Value + ")";
					break;
				case TSBLDAPSEquality.leApproximately:
					FFilter = FFilter + "(" + Attribute + "~=" + Value + ")";
					break;
			}
			FCount++;
		}

		/// <summary>
		/// Determines whether the search filter is empty.
		/// </summary>
		public bool IsEmpty { get { return GetEmpty(); } }

		/// <summary>
		/// Null or empty values are returned unchanged; each special character becomes a backslash
		/// and two hex digits.
		/// </summary>
		private static string EscapeFilterValue(string Value)
		{
			if (string.IsNullOrEmpty(Value))
				return Value;
			StringBuilder sb = new StringBuilder(Value.Length);
			foreach (char c in Value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\5c"); break;
					case '*': sb.Append("\\2a"); break;
					case '(': sb.Append("\\28"); break;
					case ')': sb.Append("\\29"); break;
					case '\0': sb.Append("\\00"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		private string GetLogOp(TSBLDAPSLogicalOperator LogicalOperator)
		{
			string result = default(string);

			switch (LogicalOperator)
			{
				case TSBLDAPSLogicalOperator.loAnd:
					result = "&";
					break;
				case TSBLDAPSLogicalOperator.loOr:
					result = "|";
					break;
			}
			return result;
		}
	}
}
