using System.Collections;
using SBUtils;

namespace MelnoDex
{
	/// <summary>Orders entries already in an archive by where their local headers stand.</summary>
	public class TElZipArchiveDirectoryEntryComparer : TSBDisposableBase, IComparer
	{
		public int Compare(object X, object Y)
		{
			return ((TElZipArchiveDirectoryEntry)X).LocalHeaderOffset.CompareTo(((TElZipArchiveDirectoryEntry)Y).LocalHeaderOffset);
		}
	}
}
