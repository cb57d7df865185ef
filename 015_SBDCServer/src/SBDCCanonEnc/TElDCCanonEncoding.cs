using System;
using System.IO;
using System.Text;
using SBDCEnc;

namespace SBDCCanonEnc
{
	/// <summary>
	/// The canonical DC encoding: a node is its name, its value, the count and text of its
	/// parameters and the count and encodings of its children, each string as a 4-byte big-endian
	/// length and UTF-8 bytes. It is deterministic, so request signatures are computed over it.
	/// </summary>
	public class TElDCCanonEncoding : TElDCEncoding
	{
		static void WriteInt(Stream S, int V)
		{
			S.WriteByte((byte)(V >> 24)); S.WriteByte((byte)(V >> 16)); S.WriteByte((byte)(V >> 8)); S.WriteByte((byte)V);
		}

		static void WriteStr(Stream S, string V)
		{
			byte[] b = Encoding.UTF8.GetBytes(V ?? "");
			WriteInt(S, b.Length);
			S.Write(b, 0, b.Length);
		}

		static byte[] ReadBytes(Stream S, int Count)
		{
			byte[] b = new byte[Count];
			int Done = 0, n;
			while (Done < Count && (n = S.Read(b, Done, Count - Done)) > 0)
				Done += n;
			if (Done != Count)
				throw new SBDC.EElDCProcessingError("Unexpected end of DC data");
			return b;
		}

		static int ReadInt(Stream S)
		{
			byte[] b = ReadBytes(S, 4);
			int V = (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
			if (V < 0 || (S.CanSeek && V > S.Length - S.Position))
				throw new SBDC.EElDCProcessingError("Invalid DC data");
			return V;
		}

		static string ReadStr(Stream S)
		{
			return Encoding.UTF8.GetString(ReadBytes(S, ReadInt(S)));
		}

		void EncodeNode(TElDCNode Node, Stream S)
		{
			WriteStr(S, Node.Name);
			WriteStr(S, Node.Value);
			WriteInt(S, Node.Params.Count);
			for (int i = 0; i < Node.Params.Count; i++)
				WriteStr(S, Node.Params.get_Strings(i));
			WriteInt(S, Node.NodeCount);
			for (int i = 0; i < Node.NodeCount; i++)
				EncodeNode(Node.get_Nodes(i), S);
		}

		void DecodeNode(TElDCNode Node, Stream S)
		{
			Node.Name = ReadStr(S);
			Node.Value = ReadStr(S);
			for (int i = ReadInt(S); i > 0; i--)
				Node.Params.Add(ReadStr(S));
			for (int i = ReadInt(S); i > 0; i--)
				DecodeNode(Node.get_Nodes(Node.AddNode()), S);
		}

		public override void Encode(TElDCNode Root, Stream Stream)
		{
			EncodeNode(Root, Stream);
		}

		public override void Decode(TElDCNode Root, Stream Stream, int Count)
		{
			if (Count > 0)
				Stream = new MemoryStream(ReadBytes(Stream, Count));
			DecodeNode(Root, Stream);
		}

		public override String GetName()
		{
			return "Canonical";
		}

		public override String GetDescription()
		{
			return "Canonical binary DC encoding";
		}
	}
}
