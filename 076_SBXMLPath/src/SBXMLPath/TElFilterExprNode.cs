/*
 * Parses a primary expression, optionally followed by a predicate, up to the first '/' at depth
 * zero, and applies that predicate to the primary's results. CreateNode hands the text from that
 * '/' onward back through sQueryTail. It builds the primary with TElPrimaryExprNode and the
 * predicate with TElPredicateNode, and keeps them as child 0 and child 1. GetResList evaluates
 * both children for each input item and concatenates the outputs.
 */
using SBXMLPath;
using SBXMLDefs;
using SBXMLCore;
using SBTypes;
using SBUtils;

namespace SBXMLPath {
public class TElFilterExprNode : TElXPathNode {
	public TElFilterExprNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 4;
	}

	private static void FreeAndNil<T>(ref T Obj) where T : class
	{
		object oTemp = Obj;
		SBUtils.__Global.FreeAndNil(ref oTemp);
		Obj = (T)oTemp;
	}
	
	public static TElXPathNode CreateNode(string sQuery, ref string sQueryTail, TElXPath XPath)
	{
		int i;
		int iQuoteChar, iDoubleQuoteChar, iBrkLBrCount, iBrkLSqBrCount;
		string sPrimaryExpr = null; 
		string sPredicate = null;
		TElXPathNode Node;
		TElXPathNode Result = null;
		
		try {
			iQuoteChar = -1;
			iDoubleQuoteChar = -1;
			iBrkLBrCount = 0;
			iBrkLSqBrCount = 0;
			
			for (i = 0; i <= __Global.ElLength(sQuery) - 1; i++) {
				if (iQuoteChar != -1) {
					if (sQuery[i] == '\'')
						iQuoteChar = -1;
					continue;
				}
				if (iDoubleQuoteChar != -1) {
					if (sQuery[i] == '"')
						iDoubleQuoteChar = -1;
					continue;
				}

				// A '/' at depth zero ends the filter expression, and i then marks where the tail
				// begins.
				if ((sQuery[i] == '/') && (iBrkLBrCount == 0) && (iBrkLSqBrCount == 0))
					break;
				
				switch (sQuery[i]) {
					case '\'':	iQuoteChar = i;
											break;
					case '"':	iDoubleQuoteChar = i;
											break;
					case '(':	iBrkLBrCount++;
											break;
					case ')':	iBrkLBrCount--;
											break;
					case ']':
						iBrkLSqBrCount--;
						break;
					case '[':
						iBrkLSqBrCount++;
						// The first '[' at depth zero fixes the primary expression as the text
						// before it. Any later brackets belong to the predicate.
						if (iBrkLBrCount == 0 && iBrkLSqBrCount == 1 && sPrimaryExpr == null)
							sPrimaryExpr = CutSpaceTail(__Global.XElCopy(sQuery, 0, i - 0));
						break;
				}
			}
			
			// Unbalanced parentheses or brackets reject the query and clear the tail.
			if (iBrkLBrCount == 0 && iBrkLSqBrCount == 0) {
				sQueryTail = __Global.XElCopy(sQuery, i, __Global.ElLength(sQuery) - (i - 0));
				// With no '[', the whole trimmed text up to i is the primary. Otherwise the
				// predicate starts right after the primary's length. For "$x[1]/a" the primary is
				// "$x", the predicate is "[1]" and the tail is "/a".
				if (__Global.ElLength(sPrimaryExpr) == 0)
					sPrimaryExpr = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, 0, i - 0)));
				else
					sPredicate = CutSpaceHead(CutSpaceTail((__Global.XElCopy(sQuery, __Global.ElLength(sPrimaryExpr) + 0, i - __Global.ElLength(sPrimaryExpr)))));
			}
			else {
				Result = null;
				sQueryTail = "";
				return Result;
			}
			
			var PrimaryExprNode = TElPrimaryExprNode.CreateNode(sPrimaryExpr, XPath);
			if (PrimaryExprNode == null) {
				Result = null;
				sQueryTail = "";
				return Result;
			}
			// Without a predicate, the primary node is returned unwrapped.
			if (__Global.ElLength(sPredicate) == 0) {
				Result = PrimaryExprNode;
				return Result;
			}
			
			Result = new TElFilterExprNode(XPath);
			Result.m_listChilds.Add(PrimaryExprNode);
			
			if (__Global.ElLength(sPredicate) > 0) {
				Node = TElPredicateNode.CreateNode(sPredicate, XPath);
				if (Node == null) {
					DestroyNode(Result);
					Result = null;
					return Result;
				}
				Result.m_listChilds.Add(Node);
			}
			return Result;
		}
		finally {
			SBUtils.__Global.ReleaseString(ref sPrimaryExpr);
			SBUtils.__Global.ReleaseString(ref sPredicate);
		}
	}

	public ArrayList GetResList(ArrayList List)
	{
		int i, j;
		ArrayList aPrimaryList, aFilteredList, ConcatList;
		var Result = new ArrayList();

		// Each input item is evaluated on its own single-item list, so the predicate sees only the
		// primary results produced from that item.
		for (i = 0; i <= List.Count - 1; i++) {
			aPrimaryList = new ArrayList();
			aPrimaryList.Add(List[i]);
			aFilteredList = ((TElXPathNode)m_listChilds[0]).GetResultList(aPrimaryList);
			FreeAndNil(ref aPrimaryList);
			// A null from either child aborts the whole evaluation, and the results gathered so
			// far are freed.
			if (aFilteredList == null) {
				FreeAndNil(ref Result);
				return Result;
			}
			if (aFilteredList.Count > 0) {
				ConcatList = ((TElXPathNode)m_listChilds[1]).GetResultList(aFilteredList);
				FreeAndNil(ref aFilteredList);
				if (ConcatList == null) {
					FreeAndNil(ref Result);
					return Result;
				}
				for (j = 0; j <= ConcatList.Count - 1; j++)
					Result.Add(ConcatList[j]);
				FreeAndNil(ref ConcatList);
			}
			else {
				for (j = 0; j <= aFilteredList.Count - 1; j++)
					Result.Add(aFilteredList[j]);
				FreeAndNil(ref aFilteredList);
			}
		}
		return Result;
	}
}	

}
