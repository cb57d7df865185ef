// Stand-in host for the plug-in API: a property store backed by a dictionary.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.CustomActionApi.Host
{
	/// <summary>Properties kept as typed values and converted on read; a missing one reads as empty, false or 0.</summary>
	public class PropertyStore : IPropertyStore, IOptionsObject
	{
		private readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();

		public PropertyStore()
		{
			PropertyAsObject = new PropertyIndexer<object>(Get, Set);
			PropertyAsString = new PropertyIndexer<string>(n => Convert.ToString(Get(n) ?? "", CultureInfo.InvariantCulture), (n, v) => Set(n, v));
			PropertyAsBoolean = new PropertyIndexer<bool>(n => Convert.ToBoolean(Get(n) ?? false, CultureInfo.InvariantCulture), (n, v) => Set(n, v));
			PropertyAsInteger = new PropertyIndexer<int>(n => Convert.ToInt32(Get(n) ?? 0, CultureInfo.InvariantCulture), (n, v) => Set(n, v));
			PropertyAsDouble = new PropertyIndexer<double>(n => Convert.ToDouble(Get(n) ?? 0.0, CultureInfo.InvariantCulture), (n, v) => Set(n, v));
			PropertyAsStrings = new PropertyIndexer<IStringsObject>(n => new StringsObject(PropertyAsString[n]), (n, v) => Set(n, string.Join("\n", v.Strings)));
		}

		public PropertyIndexer<object> PropertyAsObject { get; }
		public PropertyIndexer<string> PropertyAsString { get; }
		public PropertyIndexer<bool> PropertyAsBoolean { get; }
		public PropertyIndexer<int> PropertyAsInteger { get; }
		public PropertyIndexer<double> PropertyAsDouble { get; }
		public PropertyIndexer<IStringsObject> PropertyAsStrings { get; }

		public string get_PropertyAsString(string name) => PropertyAsString[name];
		public bool get_PropertyAsBoolean(string name) => PropertyAsBoolean[name];
		public int get_PropertyAsInteger(string name) => PropertyAsInteger[name];
		public double get_PropertyAsDouble(string name) => PropertyAsDouble[name];

		IPropertyStore IOptionsObject.Properties => this;

		public int IndexOf(string name) => _values.FindIndex(p => p.Key == name);

		private object Get(string name)
		{
			var i = IndexOf(name);
			return i < 0 ? null : _values[i].Value;
		}

		private void Set(string name, object value)
		{
			var i = IndexOf(name);
			if (i < 0) _values.Add(new KeyValuePair<string, object>(name, value));
			else _values[i] = new KeyValuePair<string, object>(name, value);
		}

		/// <summary>Sets a property from text as a user types it: true/false become booleans, whole numbers integers.</summary>
		public void SetText(string name, string text)
		{
			bool b;
			int n;
			if (bool.TryParse(text, out b)) Set(name, b);
			else if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n) && n.ToString(CultureInfo.InvariantCulture) == text) Set(name, n);
			else Set(name, text);
		}

		private class StringsObject : IStringsObject
		{
			public StringsObject(string text)
			{
				Strings = text.Length == 0 ? new string[0] : text.Replace("\r\n", "\n").Split('\n');
			}

			public int Count => Strings.Count;

			public IList<string> Strings { get; }

			public IList<string> ValuesFromIndex => Strings.Select(s => s.IndexOf('=') < 0 ? "" : s.Substring(s.IndexOf('=') + 1)).ToList();

			public string this[int index] => Strings[index];
		}
	}
}
