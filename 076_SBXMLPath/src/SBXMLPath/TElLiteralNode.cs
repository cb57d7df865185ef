/*
 * Builds a node that holds one string literal, and only when the trimmed query consists of that
 * literal and nothing else.
 */
using SBXMLPath;
using SBXMLDefs;

namespace SBXMLPath {
public class TElLiteralNode : TElXPathNode {

	internal string sLiteral;

	public TElLiteralNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 18;
		sLiteral = SBXMLDefs.__Global.EmptyXMLString;
	}
	
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref sLiteral);
		base.Destroy();
	}
	
	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		string sLiteral = null;
		TElXPathNode Result = null;
		
		sQuery = CutSpaceHead(CutSpaceTail(sQuery));

		// GetLiteral writes the unparsed remainder back into sQuery. Any text left after the
		// literal rejects the query.
		if (GetLiteral(sQuery, ref sQuery, ref sLiteral) == false)
			return Result;

		if (__Global.ElLength(sQuery) != 0)
			return Result;

		Result = new TElLiteralNode(XPath);
		((TElLiteralNode)Result).sLiteral = sLiteral;

		SBUtils.__Global.ReleaseString(ref sLiteral);
		return Result;
	}
	
}

}
