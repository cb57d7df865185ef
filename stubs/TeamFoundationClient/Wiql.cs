// Stand-in for the work-item tracking client library: the work-item query language, as far as the callers use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
	/// <summary>
	/// SELECT columns FROM WorkItems [WHERE condition] [ORDER BY field [ASC|DESC]]. A condition is comparisons
	/// joined by AND and OR (AND first); a comparison is a field ([Name], Name or reference name), an operator
	/// (=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, CONTAINS, UNDER) and a value ('text', a number or @name).
	/// </summary>
	internal static class Wiql
	{
		private static readonly Regex Token = new Regex(@"\s*(\[[^\]]+\]|'(?:[^']|'')*'|@\w+|<>|<=|>=|[=<>,]|[\w.]+)");

		public static IEnumerable<WorkItem> Run(string wiql, IDictionary context, IEnumerable<WorkItem> items)
		{
			var matches = Token.Matches(wiql).Cast<Match>().ToList();
			var tokens = matches.Select(m => m.Groups[1].Value).ToList();
			if (string.Concat(matches.Select(m => m.Value)) != wiql.TrimEnd())
				throw new ArgumentException("TF51005: The query references a character it can't read: " + wiql);

			var from = tokens.FindIndex(t => t.Equals("FROM", StringComparison.OrdinalIgnoreCase));
			if (from < 2 || !tokens[0].Equals("SELECT", StringComparison.OrdinalIgnoreCase) || from + 1 >= tokens.Count || !tokens[from + 1].Equals("WorkItems", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("TF51006: The query must read SELECT fields FROM WorkItems: " + wiql);

			var position = from + 2;
			var where = new List<List<Func<WorkItem, bool>>> { new List<Func<WorkItem, bool>>() };
			if (Is(tokens, position, "WHERE"))
			{
				position++;
				while (true)
				{
					where.Last().Add(Comparison(tokens, ref position, context));
					if (Is(tokens, position, "AND"))
						position++;
					else if (Is(tokens, position, "OR"))
					{
						position++;
						where.Add(new List<Func<WorkItem, bool>>());
					}
					else
						break;
				}
			}

			var result = items.Where(item => where.Any(all => all.All(test => test(item))));
			if (Is(tokens, position, "ORDER") && Is(tokens, position + 1, "BY") && position + 2 < tokens.Count)
			{
				var field = Name(tokens[position + 2]);
				position += 3;
				var descending = Is(tokens, position, "DESC");
				if (descending || Is(tokens, position, "ASC"))
					position++;
				result = descending ? result.OrderByDescending(i => Value(i, field), Ordering) : result.OrderBy(i => Value(i, field), Ordering);
			}
			if (position != tokens.Count)
				throw new ArgumentException("TF51005: The query has unexpected text after " + string.Join(" ", tokens.Take(position)) + ": " + wiql);
			return result.ToList();
		}

		private static Func<WorkItem, bool> Comparison(List<string> tokens, ref int position, IDictionary context)
		{
			if (position + 2 >= tokens.Count)
				throw new ArgumentException("TF51005: The query ends inside a comparison.");
			var field = Name(tokens[position]);
			var op = tokens[position + 1].ToUpperInvariant();
			var literal = tokens[position + 2];
			position += 3;

			object value;
			if (literal.StartsWith("@"))
			{
				if (context == null || !context.Contains(literal.Substring(1)))
					throw new ArgumentException("TF51011: The query uses the macro " + literal + ", which has no value.");
				value = context[literal.Substring(1)];
			}
			else if (literal.StartsWith("'"))
				value = literal.Substring(1, literal.Length - 2).Replace("''", "'");
			else
				value = double.Parse(literal, CultureInfo.InvariantCulture);

			return item =>
			{
				var actual = Value(item, field);
				var text = Convert.ToString(actual, CultureInfo.InvariantCulture) ?? "";
				var wanted = Convert.ToString(value, CultureInfo.InvariantCulture);
				switch (op)
				{
					case "CONTAINS":
						return text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
					case "UNDER":
						return text.Equals(wanted, StringComparison.OrdinalIgnoreCase) || text.StartsWith(wanted + "\\", StringComparison.OrdinalIgnoreCase);
				}
				int order;
				if (actual is IConvertible && !(actual is string) && !(actual is DateTime) && double.TryParse(wanted, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
					order = Convert.ToDouble(actual, CultureInfo.InvariantCulture).CompareTo(number);
				else if (actual is DateTime && DateTime.TryParse(wanted, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
					order = ((DateTime)actual).CompareTo(date);
				else
					order = string.Compare(text, wanted, StringComparison.OrdinalIgnoreCase);
				switch (op)
				{
					case "=": return order == 0;
					case "<>": return order != 0;
					case "<": return order < 0;
					case ">": return order > 0;
					case "<=": return order <= 0;
					case ">=": return order >= 0;
					default: throw new ArgumentException("TF51005: Unknown operator " + op + " in the query.");
				}
			};
		}

		private static readonly IComparer<object> Ordering = Comparer<object>.Create((a, b) => Comparer.Default.Compare(a, b));

		private static bool Is(List<string> tokens, int position, string word) => position < tokens.Count && tokens[position].Equals(word, StringComparison.OrdinalIgnoreCase);

		private static string Name(string token) => token.StartsWith("[") ? token.Substring(1, token.Length - 2) : token;

		private static object Value(WorkItem item, string field) => item.Fields[field].Value;
	}
}
