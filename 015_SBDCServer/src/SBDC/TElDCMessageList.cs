using System.Collections;
using SBUtils;

namespace SBDC
{
	/// <summary>
	/// The messages of a state; the list owns them.
	/// </summary>
	public class TElDCMessageList : TSBDisposableBase
	{
		protected ArrayList FList = new ArrayList();

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		/// <summary>
		/// Adds Msg, or a copy of it when Clone is set (the list then leaves Msg to its owner).
		/// </summary>
		public int Add(TElDCBaseMessage Msg, bool Clone)
		{
			return FList.Add(Clone ? Msg.Clone() : Msg);
		}

		public void Remove(int Index)
		{
			((TElDCBaseMessage)FList[Index]).Dispose();
			FList.RemoveAt(Index);
		}

		public void Clear()
		{
			foreach (TElDCBaseMessage m in FList)
				m.Dispose();
			FList.Clear();
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElDCBaseMessage get_Messages(int Index)
		{
			return (TElDCBaseMessage)FList[Index];
		}

		public int Count
		{
			get { return FList.Count; }
		}
	}
}
