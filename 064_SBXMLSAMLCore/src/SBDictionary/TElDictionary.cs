using System;
using System.Collections;
using SBUtils;

namespace SBDictionary
{
	/// <summary>A map from string keys to objects; GetItem of a missing key gives null.</summary>
	public class TElDictionary : TSBDisposableBase
	{
		protected Hashtable FItems = new Hashtable();

		public void SetItem(string Key, object Value)
		{
			FItems[Key] = Value;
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
			if (Key != null)
				FItems.Remove(Key);
		}

		public void Clear()
		{
			FItems.Clear();
		}

		public int Count
		{
			get { return FItems.Count; }
		}
	}
}
