using System;

namespace SBCompoundFile
{
	public static class __Global
	{
		/// <summary>Directory-entry name order of MS-CFB: the shorter name first, then by upper-cased characters.</summary>
		public static int CompareDirectoryEntryNames(string Name1, string Name2)
		{
			string A = Name1 ?? "", B = Name2 ?? "";
			if (A.Length != B.Length)
				return A.Length < B.Length ? -1 : 1;
			return string.CompareOrdinal(A.ToUpperInvariant(), B.ToUpperInvariant());
		}
	}
}
