using System;
using System.Collections.Generic;
using SBUtils;

namespace SBASN1Tree
{
	/// <summary>
	/// Walks the elements of ASN.1 data in order and calls, for each, the handler of the known
	/// path it stands on.
	/// </summary>
	public class TElASN1SmartStreamProcessor : TSBDisposableBase
	{
		protected List<TElASN1TagPath> FPaths = new List<TElASN1TagPath>();
		protected List<TSBASN1TagPathHandler> FHandlers = new List<TSBASN1TagPathHandler>();
		protected object FUserData;
		protected bool FTolerateUnknownPaths;

		/// <summary>
		/// Called for an element on no known path, when TolerateUnknownPaths is set.
		/// </summary>
		public event TSBASN1TagPathHandler OnUnknownPath;

		public object UserData
		{
			get { return FUserData; }
			set { FUserData = value; }
		}

		/// <summary>
		/// When false, an element on no known path stops the processing as an error.
		/// </summary>
		public bool TolerateUnknownPaths
		{
			get { return FTolerateUnknownPaths; }
			set { FTolerateUnknownPaths = value; }
		}

		public void AddKnownPath(string Path, TSBASN1TagPathHandler Handler)
		{
			FPaths.Add(new TElASN1TagPath(Path));
			FHandlers.Add(Handler);
		}

		bool Process(byte[] Buffer, TElASN1CustomTag Tag, int Index, List<TElASN1TagInfo> Chain)
		{
			TElASN1TagInfo Info = new TElASN1TagInfo(Buffer, Tag, Index);
			Chain.Add(Info);
			TSBASN1TagPathAction Action = TSBASN1TagPathAction.tpaContinue;
			int Known = FPaths.FindIndex(P => P.Matches(Chain));
			if (Known >= 0)
				FHandlers[Known](this, FPaths[Known], Info, ref Action);
			else if (!FTolerateUnknownPaths)
				return false;
			else if (OnUnknownPath != null)
				OnUnknownPath(this, null, Info, ref Action);
			TElASN1ConstrainedTag Constrained = Tag as TElASN1ConstrainedTag;
			if (Constrained != null)
				for (int i = 0; i < Constrained.Count; i++)
					if (!Process(Buffer, Constrained.GetField(i), i, Chain))
						return false;
			Chain.RemoveAt(Chain.Count - 1);
			return true;
		}

		/// <summary>
		/// Processes the elements of Buffer[StartIndex..] (only the first one when Single is set)
		/// and returns the bytes they take, or -1 for malformed data or, unless tolerated, an
		/// element on no known path.
		/// </summary>
		public int ProcessBuffer(byte[] Buffer, int StartIndex, int Size, bool Single)
		{
			TElASN1ConstrainedTag Root = new TElASN1ConstrainedTag();
			try
			{
				int Result = Size;
				if (Single)
				{
					Result = Root.LoadFromBufferSingle(Buffer, StartIndex, Size);
					if (Result < 0)
						return -1;
				}
				else if (!Root.LoadFromBuffer(Buffer, StartIndex, Size))
					return -1;
				List<TElASN1TagInfo> Chain = new List<TElASN1TagInfo>();
				for (int i = 0; i < Root.Count; i++)
					if (!Process(Buffer, Root.GetField(i), i, Chain))
						return -1;
				return Result;
			}
			finally
			{
				Root.Dispose();
			}
		}
	}
}
