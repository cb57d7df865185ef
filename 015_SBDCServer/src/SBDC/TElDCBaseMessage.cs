using System;
using System.IO;
using SBUtils;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// A message of a DC state. Every message has an ID; a reply made for a message keeps that ID
	/// and a copy of the message it answers (OriginalMessage). A message is saved as a node named
	/// "Message" whose "Type" parameter tells its kind.
	/// </summary>
	public class TElDCBaseMessage : TSBDisposableBase
	{
		protected string FID;
		protected TElDCBaseMessage FOriginalMessage;

		public TElDCBaseMessage() : base()
		{
			byte[] Id = new byte[16];
			SBRandom.__Global.SBRndGenerate(Id, 0, Id.Length);
			FID = SBUtils.__Global.BinaryToString(Id);
		}

		/// <summary>
		/// A reply to Original: same ID, and Original kept as OriginalMessage.
		/// </summary>
		public TElDCBaseMessage(TElDCBaseMessage Original) : this()
		{
			if (Original != null)
			{
				FID = Original.ID;
				FOriginalMessage = Original.Clone();
			}
		}

		public override void Destroy()
		{
			if (FOriginalMessage != null)
				FOriginalMessage.Dispose();
			FOriginalMessage = null;
			base.Destroy();
		}

		/// <summary>
		/// The value of the node's "Type" parameter for this kind of message.
		/// </summary>
		public virtual string GetTypeName()
		{
			return "base";
		}

		public virtual TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCBaseMessage.MetaClass.Instance;
		}

		/// <summary>
		/// Each kind saves and loads its own fields here.
		/// </summary>
		protected internal virtual void SaveContents(TElDCNode Node)
		{
		}

		protected internal virtual void LoadContents(TElDCNode Node)
		{
		}

		public virtual void Assign(TElDCBaseMessage Source)
		{
			FID = Source.FID;
			if (FOriginalMessage != null)
				FOriginalMessage.Dispose();
			FOriginalMessage = Source.FOriginalMessage != null ? Source.FOriginalMessage.Clone() : null;
			// the kind's own fields go through their node form
			if (Source.GetType() == GetType())
			{
				TElDCNode Node = new TElDCNode();
				try
				{
					Source.SaveContents(Node);
					LoadContents(Node);
				}
				finally
				{
					Node.Dispose();
				}
			}
		}

		public TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = (TElDCBaseMessage)GetMetaClass().@new();
			Result.Assign(this);
			return Result;
		}

		public void SaveToNode(TElDCNode Node)
		{
			Node.Name = "Message";
			Node.WriteString("Type", GetTypeName());
			Node.WriteString("ID", FID);
			if (FOriginalMessage != null)
			{
				TElDCNode Orig = Node.AddNode("OriginalMessage");
				FOriginalMessage.SaveToNode(Orig.get_Nodes(Orig.AddNode()));
			}
			SaveContents(Node);
		}

		public void LoadFromNode(TElDCNode Node)
		{
			FID = Node.ReadString("ID", "", true);
			TElDCNode Orig = Node.FindNode("OriginalMessage");
			if (Orig != null && Orig.NodeCount > 0)
				FOriginalMessage = SBDC.__Global.CreateMessageFromNode(Orig.get_Nodes(0));
			LoadContents(Node);
		}

		/// <summary>
		/// Writes the message alone with Encoding; Name, when not empty, replaces the node name.
		/// </summary>
		public void SaveToStream(Stream Stream, TElDCEncoding Encoding, string Name)
		{
			TElDCNode Node = new TElDCNode();
			try
			{
				SaveToNode(Node);
				if (!string.IsNullOrEmpty(Name))
					Node.Name = Name;
				Node.SaveToStream(Stream, Encoding);
			}
			finally
			{
				Node.Dispose();
			}
		}

		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}

		public TElDCBaseMessage OriginalMessage
		{
			get { return FOriginalMessage; }
		}

		public class MetaClass
		{
			internal static readonly TElDCBaseMessage.MetaClass fInstance = new TElDCBaseMessage.MetaClass();

			public static TElDCBaseMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElDCBaseMessage); }
			}

			public virtual object @new()
			{
				return new TElDCBaseMessage();
			}
		}
	}
}
