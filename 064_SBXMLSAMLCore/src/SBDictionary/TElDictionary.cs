using System;
using System.Collections;
using SBUtils;

namespace SBDictionary
{
	/// <summary>
	/// A map from string keys to objects that keeps the order keys were first set in;
	/// GetItem of a missing key gives null.
	/// </summary>
	public class TElDictionary : TSBDisposableBase
	{
		protected Hashtable FItems = new Hashtable();
		protected ArrayList FKeys = new ArrayList();

		public void SetItem(string Key, object Value)
		{
			if (!FItems.ContainsKey(Key))
				FKeys.Add(Key);
			FItems[Key] = Value;
		}

		public void Add(string Key, object Value)
		{
			SetItem(Key, Value);
		}

		public string get_StringKeys(int Index)
		{
			return (string)FKeys[Index];
		}

		public object GetItem(string Key)
		{
			return Key == null ? null : FItems[Key];
		}

		public bool ContainsKey(string Key)
		{
			return Key != null && FItems.ContainsKey(Key);
		}

		public void Remove(string Key)
		{
			if (Key != null && FItems.ContainsKey(Key))
			{
				FItems.Remove(Key);
				FKeys.Remove(Key);
			}
		}

		public void Clear()
		{
			FItems.Clear();
			FKeys.Clear();
		}

		public int Count
		{
			get { return FItems.Count; }
		}
	}
}
