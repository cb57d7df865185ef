/*
 * Picks the parser for an XPath primary expression after trimming. It tries, in order, a variable
 * reference, a fully parenthesized expression handed to TElOrExprNode without its outer
 * parentheses, a literal, a number and finally a function call. The first parser that returns a
 * node wins, and null means none matched.
 */
using SBXMLPath;
using SBXMLDefs;

namespace SBXMLPath {
public class TElPrimaryExprNode : TElXPathNode {
	
	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		TElXPathNode Result = null;
		
		if (__Global.ElLength(sQuery) == 0)
			return Result;
		
		sQuery = CutSpaceHead(CutSpaceTail(sQuery));
		
		Result = TElVariableReferenceNode.CreateNode(sQuery, XPath);
		if (Result == null) {
			if ((sQuery[0] == '(') && (sQuery[__Global.ElLength(sQuery) - 1] == ')')) {
				Result = TElOrExprNode.CreateNode(CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, 1, __Global.ElLength(sQuery) - 2))), XPath);
				if (Result == null)
					return Result;
			}
			else {
				Result = TElLiteralNode.CreateNode(sQuery, XPath);	
				if (Result == null) {
					Result = TElNumberNode.CreateNode(sQuery, XPath);
					if (Result == null) 
						Result = TElFunctionCallNode.CreateNode(sQuery, XPath);
				}
			}
		}

		return Result;
	}
	
	public TElPrimaryExprNode(TElXPath XPath) : base(XPath)
	{
	}


}

}
