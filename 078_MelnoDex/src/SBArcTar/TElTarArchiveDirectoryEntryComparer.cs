using System.Collections;

namespace SBArcTar
{
	/// <summary>Orders entries by where their headers stand in the archive.</summary>
	public class TElTarArchiveDirectoryEntryComparer : IComparer
	{
		public int Compare(object X, object Y)
		{
			return ((TElTarArchiveDirectoryEntry)X).LocalHeaderOffset.CompareTo(((TElTarArchiveDirectoryEntry)Y).LocalHeaderOffset);
		}
	}
}
