/*
 * Orders compound file entries by ordinal comparison of the printable forms of their names.
 */
namespace SBOfficeSecurity
{

internal class TEntriesSortByPrintableName : System.Collections.IComparer
{
	public int Compare(object X, object Y)
	{
		return System.String.CompareOrdinal(__Global.GetPrintableName((X as SBCompoundFile.TElCompoundFileCustomEntry).Name), __Global.GetPrintableName((Y as SBCompoundFile.TElCompoundFileCustomEntry).Name));
	}
}

}
