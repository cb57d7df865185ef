using System;
using System.Collections;
using System.IO;
using SBUtils;
using SBStringList;

namespace SBDCEnc
{
	/// <summary>
	/// One node of a DC tree: a name, an optional text value, "name=value" parameters and child
	/// nodes. States and messages are saved as such trees, and an encoding turns a tree into bytes.
	/// </summary>
	public class TElDCNode : TSBDisposableBase
	{
		protected string FName = "";
		protected string FValue = "";
		protected TElStringList FParams = new TElStringList();
		protected ArrayList FNodes = new ArrayList();

		public override void Destroy()
		{
			Clear();
			object obj = FParams;
			SBUtils.__Global.FreeAndNil(ref obj);
			FParams = null;
			base.Destroy();
		}

		/// <summary>
		/// Drops the value, the parameters and the children.
		/// </summary>
		public void Clear()
		{
			foreach (TElDCNode n in FNodes)
				n.Dispose();
			FNodes.Clear();
			FParams.Clear();
			FValue = "";
		}

		/// <summary>
		/// Adds an empty child and returns its index.
		/// </summary>
		public int AddNode()
		{
			return FNodes.Add(new TElDCNode());
		}

		/// <summary>
		/// Adds an empty child of the given name and returns it.
		/// </summary>
		public TElDCNode AddNode(string Name)
		{
			TElDCNode Result = get_Nodes(AddNode());
			Result.Name = Name;
			return Result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElDCNode get_Nodes(int Index)
		{
			return (TElDCNode)FNodes[Index];
		}

		/// <summary>
		/// The first child of this name (compared without case), or null.
		/// </summary>
		public TElDCNode FindNode(string Name)
		{
			foreach (TElDCNode n in FNodes)
				if (string.Equals(n.Name, Name, StringComparison.OrdinalIgnoreCase))
					return n;
			return null;
		}

		/// <summary>
		/// The parameter Name, else the value of the child Name; Default when neither exists, or
		/// an error when Required is set.
		/// </summary>
		public string ReadString(string Name, string Default, bool Required)
		{
			int i = FParams.IndexOfName(Name);
			if (i >= 0)
				return FParams.Value(i);
			TElDCNode n = FindNode(Name);
			if (n != null)
				return n.Value;
			if (Required)
				throw new SBDC.EElDCProcessingError("Missing DC element: " + Name);
			return Default;
		}

		/// <summary>
		/// Sets the parameter Name to Value.
		/// </summary>
		public void WriteString(string Name, string Value)
		{
			int i = FParams.IndexOfName(Name);
			if (i >= 0)
				FParams[i] = Name + "=" + Value;
			else
				FParams.Add(Name + "=" + Value);
		}

		/// <summary>
		/// Binary parameters are kept as hexadecimal text.
		/// </summary>
		public byte[] ReadBuffer(string Name)
		{
			string s = ReadString(Name, "", false);
			return s.Length == 0 ? SBUtils.__Global.EmptyArray() : SBEncoding.__Global.Base16DecodeString(s);
		}

		public void WriteBuffer(string Name, byte[] Value)
		{
			WriteString(Name, SBUtils.__Global.BinaryToString(Value));
		}

		public int ReadInteger(string Name, int Default)
		{
			return SBStrUtils.__Global.StrToIntDef(ReadString(Name, "", false), Default);
		}

		public void WriteInteger(string Name, int Value)
		{
			WriteString(Name, Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads a tree from Stream with Encoding (the canonical encoding when null) into this node.
		/// </summary>
		public void LoadFromStream(Stream Stream, int Count, TElDCEncoding Encoding)
		{
			Clear();
			(Encoding ?? SBDCCanonEnc.__Global.DCCanonEncoding()).Decode(this, Stream, Count);
		}

		public void SaveToStream(Stream Stream, TElDCEncoding Encoding)
		{
			(Encoding ?? SBDCCanonEnc.__Global.DCCanonEncoding()).Encode(this, Stream);
		}

		public string Name
		{
			get { return FName; }
			set { FName = value ?? ""; }
		}

		public string Value
		{
			get { return FValue; }
			set { FValue = value ?? ""; }
		}

		public TElStringList Params
		{
			get { return FParams; }
		}

		public int NodeCount
		{
			get { return FNodes.Count; }
		}
	}
}
