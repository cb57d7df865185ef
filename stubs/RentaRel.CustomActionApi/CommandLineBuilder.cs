// Stand-in for the host's plug-in API (RentaRel.CustomActionApi): builds a program's command line.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RentaRel.CustomActionApi
{
	/// <summary>How a value is quoted: only when it needs it (has spaces or quotes, or is empty), or always.</summary>
	public enum Quoting
	{
		Auto = 0,
		Legacy = 0,
		QuoteIfContainsSpaces = 0,
		quoteIfNecessary = 0,

		Double = 1,
		DoubleQuote = 1,
		quoteAlways = 1,
	}

	/// <summary>Arguments joined by spaces; a named argument is written as name, separator, value.</summary>
	public class CommandLineBuilder
	{
		private readonly List<string> _arguments = new List<string>();

		/// <summary>What stands between a name and its value: a space (two arguments) unless set, e.g. ":".</summary>
		public string NameValueSeparator { get; set; } = " ";

		/// <summary>Adds the text as it is.</summary>
		public void AddArgument(string argument) => _arguments.Add(argument);

		public void AddArgument(string argument, Quoting quoting) => _arguments.Add(Quote(argument, quoting));

		public void AddArgument(string name, string value) => _arguments.Add(name + NameValueSeparator + value);

		public void AddArgument(string name, string value, Quoting quoting) => _arguments.Add(name + NameValueSeparator + Quote(value, quoting));

		public override string ToString() => string.Join(" ", _arguments);

		/// <summary>
		/// Double quotes, with inner quotes escaped and the backslashes before them doubled, so that both the
		/// Windows rules and the shell-like ones a Unix runtime uses read the value back as it was.
		/// </summary>
		private static string Quote(string value, Quoting quoting)
		{
			value = value ?? string.Empty;
			if (quoting != Quoting.Double && value.Length > 0 && !value.Any(c => char.IsWhiteSpace(c) || c == '"'))
				return value;

			var quoted = new StringBuilder("\"");
			var backslashes = 0;
			foreach (var c in value)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				quoted.Append('\\', c == '"' ? 2 * backslashes + 1 : backslashes);
				quoted.Append(c);
				backslashes = 0;
			}
			return quoted.Append('\\', 2 * backslashes).Append('"').ToString();
		}
	}
}
