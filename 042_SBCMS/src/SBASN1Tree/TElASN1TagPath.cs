using System;
using System.Collections.Generic;
using SBASN1;

namespace SBASN1Tree
{
	/// <summary>
	/// A path of elements from the root, written as segments "TAG,constrained,first,last" joined
	/// by ':'. TAG is a type name (SEQUENCE, INTEGER, OCTET STRING, UTF8STRING, NULL) or the
	/// identifier octet in decimal; first and last bound the element's index among its siblings.
	/// </summary>
	public class TElASN1TagPath
	{
		protected List<byte> FTagIds = new List<byte>();
		protected List<bool> FConstrained = new List<bool>();
		protected List<int> FFirstIndex = new List<int>();
		protected List<int> FLastIndex = new List<int>();

		public TElASN1TagPath(string Path)
		{
			foreach (string Segment in Path.Split(':'))
			{
				string[] Parts = Segment.Split(',');
				if (Parts.Length != 4)
					throw new EASN1Error("Invalid ASN.1 tag path: " + Path);
				FTagIds.Add(TagIdOfName(Parts[0].Trim()));
				FConstrained.Add(bool.Parse(Parts[1].Trim()));
				FFirstIndex.Add(int.Parse(Parts[2].Trim()));
				FLastIndex.Add(int.Parse(Parts[3].Trim()));
			}
		}

		static byte TagIdOfName(string Name)
		{
			switch (Name.ToUpperInvariant())
			{
				case "SEQUENCE": return SBASN1.__Global.SB_ASN1_SEQUENCE;
				case "INTEGER": return SBASN1.__Global.SB_ASN1_INTEGER;
				case "OCTET STRING": return SBASN1.__Global.SB_ASN1_OCTETSTRING;
				case "UTF8STRING": return SBASN1.__Global.SB_ASN1_UTF8STRING;
				case "NULL": return SBASN1.__Global.SB_ASN1_NULL;
			}
			return byte.Parse(Name);
		}

		public int Count
		{
			get { return FTagIds.Count; }
		}

		/// <summary>
		/// Whether the chain of elements from the root (each with its sibling index) follows this
		/// path.
		/// </summary>
		internal bool Matches(List<TElASN1TagInfo> Chain)
		{
			if (Chain.Count != FTagIds.Count)
				return false;
			for (int i = 0; i < Chain.Count; i++)
			{
				TElASN1TagInfo Info = Chain[i];
				if ((Info.TagID != FTagIds[i]) || (Info.Constrained != FConstrained[i]) || (Info.Index < FFirstIndex[i]) || (Info.Index > FLastIndex[i]))
					return false;
			}
			return true;
		}
	}
}
