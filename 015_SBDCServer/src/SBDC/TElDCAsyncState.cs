using System;
using System.IO;
using SBUtils;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// The state a distributed (asynchronous) operation travels in between the party that starts
	/// it and the signing server and back: its type ("standard"), subtypes (such as "pkcs1sig"),
	/// the starter's own data (UserData, returned as it was) and the messages.
	/// </summary>
	public class TElDCAsyncState : TSBDisposableBase
	{
		protected string FStateType = "standard";
		protected TElStringList FStateSubtypes = new TElStringList();
		protected byte[] FUserData = SBUtils.__Global.EmptyArray();
		protected TElDCMessageList FMessages = new TElDCMessageList();

		public override void Destroy()
		{
			FMessages.Dispose();
			base.Destroy();
		}

		/// <summary>
		/// Copies type, subtypes and user data, and the messages too when CopyMessages is set.
		/// </summary>
		public void Assign(TElDCAsyncState Source, bool CopyMessages)
		{
			FStateType = Source.FStateType;
			FStateSubtypes.Assign(Source.FStateSubtypes);
			FUserData = SBUtils.__Global.CloneArray(Source.FUserData);
			FMessages.Clear();
			if (CopyMessages)
				for (int i = 0; i < Source.Messages.Count; i++)
					FMessages.Add(Source.Messages.get_Messages(i), true);
		}

		public TElDCAsyncState Clone()
		{
			TElDCAsyncState Result = new TElDCAsyncState();
			Result.Assign(this, true);
			return Result;
		}

		public bool SubtypePresent(string Subtype)
		{
			for (int i = 0; i < FStateSubtypes.Count; i++)
				if (string.Equals(FStateSubtypes.get_Strings(i), Subtype, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		/// <summary>
		/// The first message of the given kind, or null.
		/// </summary>
		public TElDCBaseMessage FindMessageByType(TElDCBaseMessage.MetaClass MessageType)
		{
			for (int i = 0; i < FMessages.Count; i++)
				if (FMessages.get_Messages(i).GetType() == MessageType.ActualType)
					return FMessages.get_Messages(i);
			return null;
		}

		public void SaveToNode(TElDCNode Node)
		{
			Node.Name = "SecureBlackboxAsyncState";
			Node.WriteString("Type", FStateType);
			SBDC.__Global.SaveList(Node, "Subtypes", FStateSubtypes);
			if (FUserData.Length > 0)
				Node.WriteBuffer("UserData", FUserData);
			TElDCNode Msgs = Node.AddNode("Messages");
			for (int i = 0; i < FMessages.Count; i++)
				FMessages.get_Messages(i).SaveToNode(Msgs.get_Nodes(Msgs.AddNode()));
		}

		public void LoadFromNode(TElDCNode Node)
		{
			if (!string.Equals(Node.Name, "SecureBlackboxAsyncState", StringComparison.OrdinalIgnoreCase))
				throw new EElDCProcessingError("Unsupported state type");
			FStateType = Node.ReadString("Type", "", false);
			SBDC.__Global.LoadList(Node, "Subtypes", FStateSubtypes);
			FUserData = Node.ReadBuffer("UserData");
			FMessages.Clear();
			TElDCNode Msgs = Node.FindNode("Messages");
			for (int i = 0; Msgs != null && i < Msgs.NodeCount; i++)
				FMessages.Add(SBDC.__Global.CreateMessageFromNode(Msgs.get_Nodes(i)), false);
		}

		public void SaveToStream(Stream Stream, TElDCEncoding Encoding)
		{
			TElDCNode Node = new TElDCNode();
			try
			{
				SaveToNode(Node);
				Node.SaveToStream(Stream, Encoding);
			}
			finally
			{
				Node.Dispose();
			}
		}

		public void LoadFromStream(Stream Stream, TElDCEncoding Encoding)
		{
			TElDCNode Node = new TElDCNode();
			try
			{
				Node.LoadFromStream(Stream, 0, Encoding);
				LoadFromNode(Node);
			}
			finally
			{
				Node.Dispose();
			}
		}

		public string StateType
		{
			get { return FStateType; }
			set { FStateType = value; }
		}

		public TElStringList StateSubtypes
		{
			get { return FStateSubtypes; }
		}

		public byte[] UserData
		{
			get { return FUserData; }
			set { FUserData = value ?? SBUtils.__Global.EmptyArray(); }
		}

		public TElDCMessageList Messages
		{
			get { return FMessages; }
		}
	}
}
