using System.Collections;
using SBUtils;
using SBOCSPClient;

namespace SBOCSPStorage
{
	/// <summary>
	/// OCSP responses kept in memory, as a signed message carries them among its revocation data.
	/// Add stores a copy.
	/// </summary>
	public class TElOCSPResponseStorage : TSBDisposableBase
	{
		private ArrayList FList = new ArrayList();

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public int Add(TElOCSPResponse Response)
		{
			TElOCSPResponse Copy = new TElOCSPResponse();
			Copy.Assign(Response);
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

		public TElOCSPResponse this[int Index]
		{
			get { return get_Responses(Index); }
		}

		public int Count
		{
			get { return FList.Count; }
		}
	}
}
