using System;
using System.Collections;

namespace SBUtils
{
	/// <summary>
	/// A resizable array of bits; new bits are false.
	/// </summary>
	public partial class TElBits : TSBDisposableBase
	{
		readonly BitArray FBits = new BitArray(0);

		public TElBits() : base()
		{
		}

		public int Size
		{
			get { return FBits.Length; }
			set { FBits.Length = value; }
		}

		public bool get_Bits(int Index)
		{
			return FBits[Index];
		}

		public void set_Bits(int Index, bool Value)
		{
			FBits[Index] = Value;
		}
	}
}
