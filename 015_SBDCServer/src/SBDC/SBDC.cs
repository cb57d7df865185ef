using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	public class __Global
	{
		static readonly TElDCBaseMessage.MetaClass[] MessageClasses =
		{
			TElDCBaseMessage.MetaClass.Instance, TElDCOperationRequestMessage.MetaClass.Instance,
			TElDCOperationResponseMessage.MetaClass.Instance, TElDCErrorMessage.MetaClass.Instance,
			TElDCSignatureMessage.MetaClass.Instance, TElDCParametersMessage.MetaClass.Instance,
			TElDCDataMessage.MetaClass.Instance, TElDCMessageMDCMessage.MetaClass.Instance
		};

		/// <summary>
		/// Makes the message a node describes, after the node's "Type".
		/// </summary>
		public static TElDCBaseMessage CreateMessageFromNode(TElDCNode Node)
		{
			string Type = Node.ReadString("Type", "", true);
			foreach (TElDCBaseMessage.MetaClass mc in MessageClasses)
			{
				TElDCBaseMessage Msg = (TElDCBaseMessage)mc.@new();
				if (string.Equals(Msg.GetTypeName(), Type, StringComparison.OrdinalIgnoreCase))
				{
					Msg.LoadFromNode(Node);
					return Msg;
				}
				Msg.Dispose();
			}
			throw new EElDCProcessingError("Unknown DC message type: " + Type);
		}

		/// <summary>
		/// A boolean parameter: its first byte tells true (non-zero) or false; an empty value
		/// gives Default.
		/// </summary>
		public static bool DCByteArrayToBool(byte[] Value, bool Default)
		{
			return Value == null || Value.Length == 0 ? Default : Value[0] != 0;
		}

		public static byte[] DCBoolToByteArray(bool Value)
		{
			return new byte[] { (byte)(Value ? 1 : 0) };
		}

		/// <summary>
		/// An RDN is kept as its DER encoding, in hexadecimal, in the parameter Name.
		/// </summary>
		public static void SaveRDN(TElDCNode Node, string Name, TElRelativeDistinguishedName RDN)
		{
			if (RDN.Count == 0)
				return;
			byte[] Buf = null;
			int Size = 0;
			RDN.SaveToBuffer(ref Buf, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			RDN.SaveToBuffer(ref Buf, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			Node.WriteBuffer(Name, Buf);
		}

		public static void LoadRDN(TElDCNode Node, string Name, TElRelativeDistinguishedName RDN)
		{
			RDN.Clear();
			byte[] Buf = Node.ReadBuffer(Name);
			if (Buf.Length > 0 && !RDN.LoadFromBuffer(Buf, 0, Buf.Length))
				throw new EElDCProcessingError("Invalid DC parameters: " + Name);
		}

		/// <summary>
		/// A string list is a child node Name with one "Item" child per line.
		/// </summary>
		public static void SaveList(TElDCNode Node, string Name, TElStringList List)
		{
			TElDCNode L = Node.AddNode(Name);
			for (int i = 0; i < List.Count; i++)
				L.AddNode("Item").Value = List.get_Strings(i);
		}

		public static void LoadList(TElDCNode Node, string Name, TElStringList List)
		{
			List.Clear();
			TElDCNode L = Node.FindNode(Name);
			for (int i = 0; L != null && i < L.NodeCount; i++)
				List.Add(L.get_Nodes(i).Value);
		}
	}
}
