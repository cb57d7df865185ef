namespace SBXMLCore
{
	/// <summary>
	/// The node type numbers under the name some units use.
	/// </summary>
	public class ElXmlNodeType : TXMLNodeType
	{
	}
}
