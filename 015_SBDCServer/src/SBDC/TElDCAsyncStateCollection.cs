using System;
using System.Collections;
using SBUtils;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// Several states sent in one request; with OwnsStates the collection frees them.
	/// </summary>
	public class TElDCAsyncStateCollection : TSBDisposableBase
	{
		protected ArrayList FStates = new ArrayList();
		protected bool FOwnsStates;

		public TElDCAsyncStateCollection(bool OwnsStates) : base()
		{
			FOwnsStates = OwnsStates;
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public void Clear()
		{
			if (FOwnsStates)
				foreach (TElDCAsyncState s in FStates)
					s.Dispose();
			FStates.Clear();
		}

		/// <summary>
		/// Adds State, or a copy of it when Clone is set.
		/// </summary>
		public int Add(TElDCAsyncState State, bool Clone)
		{
			return FStates.Add(Clone ? State.Clone() : State);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElDCAsyncState get_States(int Index)
		{
			return (TElDCAsyncState)FStates[Index];
		}

		public void SaveToNode(TElDCNode Node)
		{
			Node.Name = "SecureBlackboxAsyncStateCollection";
			for (int i = 0; i < FStates.Count; i++)
				get_States(i).SaveToNode(Node.get_Nodes(Node.AddNode()));
		}

		public void LoadFromNode(TElDCNode Node)
		{
			Clear();
			for (int i = 0; i < Node.NodeCount; i++)
			{
				TElDCAsyncState s = new TElDCAsyncState();
				try
				{
					s.LoadFromNode(Node.get_Nodes(i));
				}
				catch (Exception)
				{
					s.Dispose();
					throw;
				}
				FStates.Add(s);
			}
		}

		public int Count
		{
			get { return FStates.Count; }
		}
	}
}
