/*
 * Handles an optional leading minus. Such a query becomes a TElUnaryExprNode wrapping the union
 * expression parsed from the rest; any other query is passed straight to TElUnionExprNode.
 */
using SBXMLPath;
using SBXMLDefs;
using SBXMLCore;
using SBTypes;
using SBUtils;
using SBXMLConsts;

namespace SBXMLPath {
public class TElUnaryExprNode : TElXPathNode {

	public TElUnaryExprNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 15;
	}

	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		TElXPathNode Node;
		TElXPathNode Result = null;

		if (__Global.ElLength(sQuery) == 0)
			return Result;

		if (sQuery[0] == '-') {
			Node = TElUnionExprNode.CreateNode(CutSpaceHead(__Global.XElCopy(sQuery, 1, __Global.ElLength(sQuery) - 1)), XPath);
			if (Node != null) {
				Result = new TElUnaryExprNode(XPath);
				Result.m_listChilds.Add(Node);
			}
		}
		else
			Result = TElUnionExprNode.CreateNode(sQuery, XPath);

		return Result;
	}

	public TElNumber GetResNumber(TElXMLDOMNode Context, ArrayList List)
	{
		TElNumber nNumber = null;
		
		// Evaluates the single child and flips its sign flag. With no child, or a null child
		// result, it returns null.
		if (m_listChilds.Count > 0) {
			nNumber = ((TElXPathNode)m_listChilds[0]).GetResultNumber(Context, List);
			if (nNumber != null)
				nNumber.m_bIsNegatif = !nNumber.m_bIsNegatif;
		}
		return nNumber;
	}
}

}
