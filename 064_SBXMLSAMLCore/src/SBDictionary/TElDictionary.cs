using System;
using System.Collections.Generic;
using SBUtils;

namespace SBDictionary
{
	/// <summary>
	/// Objects keyed by case-sensitive strings; the keys keep the order they were first set in.
	/// Add and SetItem add a key or replace its object; GetItem of a missing key gives null.
	/// </summary>
	public partial class TElDictionary : TSBDisposableBase
	{
		readonly Dictionary<string, object> FItems = new Dictionary<string, object>(StringComparer.Ordinal);
		readonly List<string> FKeys = new List<string>();

		public TElDictionary() : base()
		{
		}

		public int Count
		{
			get { return FKeys.Count; }
		}

		public void Add(string Key, object Value)
		{
			SetItem(Key, Value);
		}

		public void SetItem(string Key, object Value)
		{
			if (!FItems.ContainsKey(Key))
				FKeys.Add(Key);
			FItems[Key] = Value;
		}

		/// <summary>
		/// The object of Key, or null.
		/// </summary>
		public object GetItem(string Key)
		{
			object Result;
			return Key != null && FItems.TryGetValue(Key, out Result) ? Result : null;
		}

		public bool TryGetValue(string Key, ref object Value)
		{
			object Result;
			if (!FItems.TryGetValue(Key, out Result))
				return false;
			Value = Result;
			return true;
		}

		public bool ContainsKey(string Key)
		{
			return FItems.ContainsKey(Key);
		}

		/// <summary>
		/// Removes Key; false when it wasn't there.
		/// </summary>
		public bool Remove(string Key)
		{
			if (!FItems.Remove(Key))
				return false;
			FKeys.Remove(Key);
			return true;
		}

		public void Clear()
		{
			FItems.Clear();
			FKeys.Clear();
		}

		/// <summary>
		/// The key at Index, in the order added.
		/// </summary>
		public string get_StringKeys(int Index)
		{
			return FKeys[Index];
		}
	}
}
