// Stand-in for the host's plug-in API (RentaRel.CustomActionApi.Interop): properties, options, lists and file sets.
using System;

namespace RentaRel.CustomActionApi.Interop
{
	/// <summary>
	/// A named property read or written as one type: <c>store.PropertyAsBoolean["Name"]</c>. The host's API has
	/// these as indexed properties, whose accessors may also be called as <c>get_PropertyAsBoolean("Name")</c>.
	/// </summary>
	public sealed class PropertyIndexer<T>
	{
		private readonly Func<string, T> _get;
		private readonly Action<string, T> _set;

		public PropertyIndexer(Func<string, T> get, Action<string, T> set)
		{
			_get = get;
			_set = set;
		}

		public T this[string name]
		{
			get { return _get(name); }
			set { _set(name, value); }
		}
	}

	/// <summary>An action's or an options page's properties. A property that is not set reads as empty, false or 0.</summary>
	public interface IPropertyStore
	{
		/// <summary>The stored value as it is, or null when the property is not set.</summary>
		PropertyIndexer<object> PropertyAsObject { get; }

		PropertyIndexer<string> PropertyAsString { get; }

		PropertyIndexer<bool> PropertyAsBoolean { get; }

		PropertyIndexer<int> PropertyAsInteger { get; }

		PropertyIndexer<double> PropertyAsDouble { get; }

		/// <summary>A multi-line property, one string a line.</summary>
		PropertyIndexer<IStringsObject> PropertyAsStrings { get; }

		string get_PropertyAsString(string name);

		bool get_PropertyAsBoolean(string name);

		int get_PropertyAsInteger(string name);

		double get_PropertyAsDouble(string name);

		/// <summary>The position of the property, or -1 when it is not set.</summary>
		int IndexOf(string name);
	}

	public interface IStringsObject
	{
		int Count { get; }

		System.Collections.Generic.IList<string> Strings { get; }

		/// <summary>Of a "name=value" line, the value.</summary>
		System.Collections.Generic.IList<string> ValuesFromIndex { get; }

		string this[int index] { get; }
	}

	public interface IOptionsObject
	{
		IPropertyStore Properties { get; }
	}

	/// <summary>Files the project chose under a base directory.</summary>
	public interface IFileSet
	{
		int Count { get; }

		string ExpandedBaseDirectory { get; }

		string get_FileName(int index);
	}
}
