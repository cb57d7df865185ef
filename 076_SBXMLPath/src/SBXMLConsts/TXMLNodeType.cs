namespace SBXMLConsts
{
	/// <summary>
	/// The node type numbers of SBXMLCore under this unit's name.
	/// </summary>
	public class TXMLNodeType : SBXMLCore.TXMLNodeType
	{
	}
}
