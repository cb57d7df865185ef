using System;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBRDN
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// When set, names are compared by their values alone, whatever string type each holds.
		/// </summary>
		public static bool IgnoreTagsWhenComparingRDNs = false;

		/// <summary>
		/// Two names are equal when they hold the same number of pairs and every pair of the first
		/// is in the second.
		/// </summary>
		public static bool CompareRDN(TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
		{
			if ((Name1 == null) || (Name2 == null))
				return Name1 == Name2;
			return (Name1.Count == Name2.Count) && Name2.Contains(Name1, IgnoreTagsWhenComparingRDNs);
		}

		/// <summary>
		/// The value at Index as text, decoded by its string type: BMPString as UTF-16, 
		/// UniversalString as UTF-32 (both big-endian), the one-byte types as Latin-1, the rest
		/// as UTF-8.
		/// </summary>
		public static string GetRDNStringValue(TElRelativeDistinguishedName RDN, int Index)
		{
			byte[] Value = RDN.get_Values(Index);
			if (Value == null)
				return "";
			switch (RDN.get_Tags(Index))
			{
				case 0x1E:
					return Encoding.BigEndianUnicode.GetString(Value);
				case 0x1C:
					return new UTF32Encoding(true, false).GetString(Value);
				case 0x13:
				case 0x14:
				case 0x16:
				case 0x1A:
					return Encoding.GetEncoding(28591).GetString(Value);
				default:
					return Encoding.UTF8.GetString(Value);
			}
		}

		/// <summary>
		/// Compares names as text: same number of pairs, and each pair of the first has one of the
		/// same type in the second whose text differs only in case and surrounding spaces.
		/// </summary>
		public static bool NonstrictCompareRDNAsStrings(TElRelativeDistinguishedName Name1, TElRelativeDistinguishedName Name2)
		{
			if ((Name1 == null) || (Name2 == null) || (Name1.Count != Name2.Count))
				return false;
			for (int i = 0; i < Name1.Count; i++)
			{
				string V1 = GetRDNStringValue(Name1, i).Trim();
				bool Found = false;
				for (int j = 0; (j < Name2.Count) && !Found; j++)
					Found = SBUtils.__Global.CompareContent(Name1.get_OIDs(i), Name2.get_OIDs(j)) &&
						string.Equals(V1, GetRDNStringValue(Name2, j).Trim(), StringComparison.OrdinalIgnoreCase);
				if (!Found)
					return false;
			}
			return true;
		}
	}
}
