/*
 * Parses and evaluates the additive level of an XPath expression. CreateNode scans the query from
 * left to right and splits it at each '+' or '-' that lies outside quotes, parentheses and
 * brackets. Each operand goes to TElMultiplicativeExprNode.CreateNode, and the pieces are stored
 * in m_listChilds as operand, operator code, operand, and so on. GetResNumber walks that same
 * list, converts each operand's result to a number and folds the values from left to right.
 */
using SBXMLPath;
using SBXMLDefs;
using SBXMLCore;
using SBTypes;
using SBUtils;
using SBXMLConsts;

namespace SBXMLPath {
public class TElAdditiveExprNode : TElXPathNode {

	public TElAdditiveExprNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 13;
	}

	/// <summary>
	/// Only the even slots hold child nodes. The odd slots hold boxed short operator codes, so the
	/// step of 2 skips them.
	/// </summary>
	public override void Destroy()
	{
		int i;

		for (i=0; i<m_listChilds.Count; i+=2) 
			DestroyNode((TElXPathNode)m_listChilds[i]);
		m_listChilds.Clear();
		base.Destroy();
	}

	/// <summary>
	/// Lets a typed reference be passed by ref to the object-typed SBUtils FreeAndNil, then casts
	/// the updated value back.
	/// </summary>
	private static void FreeAndNil<T>(ref T Obj) where T : class
	{
		object oTemp = Obj;
		SBUtils.__Global.FreeAndNil(ref oTemp);
		Obj = (T)oTemp;
	}
	
	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		int i; 
		int iQuoteChar, iDoubleQuoteChar, iBrkLBrCount, iBrkLSqBrCount;
		string sPartialQuery;
		TElXPathNode Node;
		int iStartPos;
		
		iStartPos = 0;
		
		iQuoteChar = -1;
		iDoubleQuoteChar = -1;
		iBrkLBrCount = 0;
		iBrkLSqBrCount = 0;
		TElXPathNode Result = null;
		
		for (i = 0; i <= __Global.ElLength(sQuery) - 1; i++) {
			// Inside a single- or double-quoted literal, every character is skipped until the
			// matching closing quote, so an operator inside a string never splits the query.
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
			
			switch (sQuery[i]) {
				case '\'':	iQuoteChar = i;
										break;
				case '"':	iDoubleQuoteChar = i;
										break;
				case '(':	iBrkLBrCount++;
										break;
				case ')':	iBrkLBrCount--;
										break;
				case '[': iBrkLSqBrCount++;
						    break;
				case ']': iBrkLSqBrCount--;
						    break;
				case '+':
				case '-':
									// A split happens only at nesting depth zero, and only when at
									// least one character precedes the operator since the last
									// split.
									if ((i - iStartPos + 1 > 1) && (i < __Global.ElLength(sQuery)) && (iBrkLBrCount == 0) && (iBrkLSqBrCount == 0)) {
										// A '-' counts as an operator only after a space or ')',
										// so a hyphen inside a name such as a-b stays part of the
										// operand.
										if ((sQuery[i] == '-') && ((sQuery[i-1] != ' ') && (sQuery[i-1] != ')')))
											continue;

										sPartialQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, iStartPos, i - iStartPos)));
										// An empty operand before a '-' means a leading minus; the
										// start position is left unchanged so the minus stays in
										// the next operand for the unary parser.
										if ((sQuery[i] == '-') && (__Global.ElLength(sPartialQuery) == 0))
											continue;
										if (Result == null)
											Result = new TElAdditiveExprNode(XPath);
										Node = TElMultiplicativeExprNode.CreateNode(sPartialQuery, XPath);
										if (Node == null) {
											DestroyNode(Result);
											Result = null;
											return Result;
										}
										Result.m_listChilds.Add(Node);
										// Operator codes are 1 for '+' and 2 for '-'. For "1 + 2 -
										// 3" the list becomes [node 1, 1, node 2, 2, node 3].
										if (sQuery[i] == '+')
											Result.m_listChilds.Add((short)1);
										else
											Result.m_listChilds.Add((short)2);
										iStartPos = i + 1;
									}
									break;
			}
			
		}
		
		// add
		sPartialQuery = CutSpaceHead(__Global.XElCopy(sQuery, iStartPos, i - iStartPos));
		// After the loop, i equals the query length, so the copy above takes everything after the
		// last split as the final operand.
		Node = TElMultiplicativeExprNode.CreateNode(sPartialQuery, XPath);
		if (Node == null) {
			DestroyNode(Result);
			Result = null;
			return Result;
		}
		// With no split, the single operand node is returned unwrapped, so a query with no
		// additive operator produces no TElAdditiveExprNode.
		if (Result != null)
			Result.m_listChilds.Add(Node);
		else
			Result = Node;
		SBUtils.__Global.ReleaseString(ref sPartialQuery);
		return Result;
	}

	public TElNumber GetResNumber(TElXMLDOMNode Context, ArrayList List)
	{
		int i;
		int iType = 0;
		ArrayList aList = null;
		TElBoolean bBoolean = null;
		TElNumber nNumber = null;
		TElString sString = null;
		var Result = new TElNumber();
		
		Result.m_bIsNaN = false;

		((TElXPathNode)m_listChilds[0]).GetResult(Context, List, ref iType, ref aList, ref bBoolean, ref nNumber, ref sString);
		// Results of type 0 (node list), 1 (boolean) and 3 (string) are converted with
		// number_func. For type 2, nNumber is used as GetResult returned it.
		if (iType == 0)
			nNumber = number_func(aList);
		else if (iType == 1)
			nNumber = number_func(bBoolean);
		else if (iType == 3)
			nNumber = number_func(sString);
		if (nNumber.IsNaN())
			Result.m_bIsNaN = true;
		else
			Result.SetReal(nNumber.GetReal());
		FreeAndNil(ref aList);
		FreeAndNil(ref bBoolean);
		FreeAndNil(ref nNumber);
		FreeAndNil(ref sString);

		if (Result.IsNaN())
			return Result;

		// i walks the operator slots, and the operand for each operator sits at i + 1. A NaN
		// operand or an unknown code makes the whole result NaN and stops the evaluation.
		for (i = 1; i <= m_listChilds.Count - 2; i += 2) {
			((TElXPathNode)m_listChilds[i + 1]).GetResult(Context, List, ref iType, ref aList, ref bBoolean, ref nNumber, ref sString);
			if (iType == 0)
				nNumber = number_func(aList);
			else if (iType == 1)
				nNumber = number_func(bBoolean);
			else if (iType == 3)
				nNumber = number_func(sString);
			if (nNumber.IsNaN())
				Result.m_bIsNaN = true;
			else if ((short)m_listChilds[i] == 1)
				Result.SetReal(Result.GetReal() + nNumber.GetReal());
			else if ((short)m_listChilds[i] == 2)
				Result.SetReal(Result.GetReal() - nNumber.GetReal());
			else
				Result.m_bIsNaN = true;
			FreeAndNil(ref aList);
			FreeAndNil(ref bBoolean);
			FreeAndNil(ref nNumber);
			FreeAndNil(ref sString);
			if (Result.IsNaN()) 
				return Result;
		}
		return Result;
	}

}

}
