using System;
using System.Collections.Generic;

namespace SBUtils
{
	/// <summary>
	/// A list of byte arrays; IndexOf compares contents.
	/// </summary>
	public partial class TElByteArrayList : TSBDisposableBase
	{
		readonly List<byte[]> FItems = new List<byte[]>();

		public TElByteArrayList() : base()
		{
		}

		public int Count
		{
			get { return FItems.Count; }
		}

		public byte[] this[int Index]
		{
			get { return FItems[Index]; }
			set { FItems[Index] = value; }
		}

		public int Add(byte[] Value)
		{
			FItems.Add(Value);
			return FItems.Count - 1;
		}

		public int IndexOf(byte[] Value)
		{
			for (int i = 0; i < FItems.Count; i++)
				if (__Global.CompareContent(FItems[i], Value))
					return i;
			return -1;
		}

		public void Clear()
		{
			FItems.Clear();
		}

		public void Delete(int Index)
		{
			FItems.RemoveAt(Index);
		}

		public void Insert(int Index, byte[] Value)
		{
			FItems.Insert(Index, Value);
		}
	}
}
