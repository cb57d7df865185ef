using System;
using System.Collections;
using SBOCSPClient;

namespace SBOCSPStorage
{
	/// <summary>
	/// A list of OCSP responses (the revocation data a signed message or a signature carries),
	/// each held as its own copy.
	/// </summary>
	public class TElOCSPResponseStorage : SBUtils.TSBDisposableBase
	{
		protected ArrayList FList = new ArrayList();

		/// <summary>
		/// Adds a copy of Response (re-read from its encoding); returns its index.
		/// </summary>
		public int Add(TElOCSPResponse Response)
		{
			byte[] Buf = null;
			int Size = 0;
			Response.Save(ref Buf, 0, ref Size);
			Buf = new byte[Size];
			Response.Save(ref Buf, 0, ref Size);
			TElOCSPResponse Copy = new TElOCSPResponse();
			Copy.Load(Buf, 0, Size);
			return FList.Add(Copy);
		}

		public void Remove(int Index)
		{
			FList.RemoveAt(Index);
		}

		public void Clear()
		{
			FList.Clear();
		}

		public TElOCSPResponse get_Responses(int Index)
		{
			return (TElOCSPResponse)FList[Index];
		}

		public int Count
		{
			get { return FList.Count; }
		}
	}
}
