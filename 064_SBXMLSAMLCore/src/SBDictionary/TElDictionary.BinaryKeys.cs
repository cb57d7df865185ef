using System;

namespace SBDictionary
{
	public partial class TElDictionary
	{
		/// <summary>
		/// A binary key is kept as the string of its bytes.
		/// </summary>
		static string KeyOf(byte[] Key)
		{
			return Key == null ? null : SBUtils.__Global.StringOfBytes(Key);
		}

		/// <summary>
		/// Adds the pair unless the key is there already; false then, and the old value stays.
		/// </summary>
		public bool Add(byte[] Key, object Value)
		{
			string K = KeyOf(Key);
			if (ContainsKey(K))
				return false;
			SetItem(K, Value);
			return true;
		}

		public object GetItem(byte[] Key)
		{
			return GetItem(KeyOf(Key));
		}
	}
}
