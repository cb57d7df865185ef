/*
 * Parses and evaluates the multiplicative level of XPath: '*', 'div' and 'mod'. CreateNode scans
 * at nesting depth zero, outside quotes, and decides whether each '*', 'd' or 'm' starts an
 * operator. It passes each operand to TElUnaryExprNode.CreateNode and stores operand, operator
 * code, operand and so on in m_listChilds. TElAdditiveExprNode hands each of its operands here,
 * and GetResNumber folds the list from left to right into one TElNumber.
 */
using SBXMLPath;
using SBXMLDefs;
using SBXMLCore;
using SBTypes;
using SBUtils;
using SBXMLConsts;

namespace SBXMLPath {
public class TElMultiplicativeExprNode : TElXPathNode {
	public TElMultiplicativeExprNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 14;
	}

	public override void Destroy()
	{
		int i;

		// Stepping by 2 visits only the operand nodes. The odd slots hold short operator codes.
		for (i=0; i<m_listChilds.Count; i+=2) 
			TElXPathNode.DestroyNode((TElXPathNode)(m_listChilds[i]));
		m_listChilds.Clear();
		base.Destroy();
	}

	private static void FreeAndNil<T>(ref T Obj) where T : class
	{
		object oTemp = Obj;
		SBUtils.__Global.FreeAndNil(ref oTemp);
		Obj = (T)oTemp;
	}
	
	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		int i; int iQuoteChar, iDoubleQuoteChar, iBrkLBrCount, iBrkLSqBrCount;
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
				case '[': 
					iBrkLSqBrCount++;
						    break;
				case ']': 
					iBrkLSqBrCount--;
						    break;
				case '*':
				case 'd':
				case 'm':
									// Only a character outside parentheses and brackets can start
									// an operator.
									if ((iBrkLBrCount == 0) && (iBrkLSqBrCount == 0)) {
										// A '*' needs at least one character since the last split.
										// A 'div' or 'mod' must follow a space or ')' and be
										// followed by a space or '(', which keeps names such as
										// divide or model intact. The test i < length - 3 keeps
										// the reads at i + 1 through i + 3 inside the string. In
										// "a div b", the 'd' at 2 has a space at 1 and at 5.
										if (((sQuery[i] == '*') && ((i - iStartPos + 1 > 1) && (i < __Global.ElLength(sQuery)))) ||
												(((i - iStartPos + 1 > 2) && ((sQuery[i - 1] == ' ') || (sQuery[i - 1] == ')')) && (i < __Global.ElLength(sQuery) - 3) && ((sQuery[i + 3] == ' ') || (sQuery[i + 3] == '('))) &&
												(((sQuery[i] == 'm') && (sQuery[i + 1] == 'o') && (sQuery[i + 2] == 'd')) || ((sQuery[i] == 'd') && (sQuery[i + 1] == 'i') && (sQuery[i + 2] == 'v'))))) {
													
											sPartialQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, iStartPos, i - iStartPos)));
											if (sQuery[i] == '*') {
												// A '*' with nothing before it, or after '@', '(',
												// '[', '/' or '::', is a wildcard name test such as
												// @* or child::*, not a multiplication, so scanning
												// continues.
												if ((__Global.ElLength(sPartialQuery) == 0) || (sPartialQuery[__Global.ElLength(sPartialQuery) - 1] == '@') || (sPartialQuery[__Global.ElLength(sPartialQuery) - 1] == '(') || (sPartialQuery[__Global.ElLength(sPartialQuery) - 1] == '[') || (sPartialQuery[__Global.ElLength(sPartialQuery) - 1] == '/') || 
													((__Global.ElLength(sPartialQuery) > 1) && (sPartialQuery[__Global.ElLength(sPartialQuery) - 1] == ':') && (sPartialQuery[__Global.ElLength(sPartialQuery) - 1 - 1] == ':')))
														continue;
											}
											if (Result == null)
												Result = new TElMultiplicativeExprNode(XPath);
											Node = TElUnaryExprNode.CreateNode(sPartialQuery, XPath);
											if (Node == null) {
												TElXPathNode.DestroyNode(Result);
												Result = null;
												return Result;
											}
											Result.m_listChilds.Add(Node);
											// Operator codes are 1 for '*', 2 for div and 3 for
											// mod.
											if (sQuery[i] == '*')
												Result.m_listChilds.Add((short)1);
											else if (sQuery[i] == 'd')
												Result.m_listChilds.Add((short)2);
											else
												Result.m_listChilds.Add((short)3);
											// Skips the last two letters of div or mod, so the
											// next operand starts right after the keyword.
											if (sQuery[i] != '*')
												i += 2;
											iStartPos = i + 1;
									}
								  }
									break;
			}
			
		}
		
		// add
		sPartialQuery = CutSpaceHead(__Global.XElCopy(sQuery, iStartPos, i - iStartPos));
		// The final operand runs from the last split to the end of the query. With no split, it is
		// returned unwrapped.
		Node = TElUnaryExprNode.CreateNode(sPartialQuery, XPath);
		if (Node == null) {
			TElXPathNode.DestroyNode(Result);
			Result = null;
			return Result;
		}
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
		// Operand results of type 0 (node list), 1 (boolean) and 3 (string) are converted with
		// number_func before use.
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
				Result.SetReal(Result.GetReal() * nNumber.GetReal());
			else if ((short)m_listChilds[i] == 2) {
				// Division by zero yields NaN rather than a value.
				if (nNumber.GetReal() == 0)
					Result.m_bIsNaN = true;
				else
					Result.SetReal(Result.GetReal() / nNumber.GetReal());
			}
			else if ((short)m_listChilds[i] == 3) {
				// mod works on integer values, and a zero divisor yields NaN. For 7 mod 3 the
				// result is set to 1.
				if (nNumber.GetInteger() == 0)
					Result.m_bIsNaN = true;
				else
					Result.SetReal(Result.GetInteger() % nNumber.GetInteger());
			}
			else
				Result.m_bIsNaN = true;
			FreeAndNil(ref aList);
			FreeAndNil(ref bBoolean);
			FreeAndNil(ref nNumber);
			FreeAndNil(ref sString);
			// Once the result is NaN, it is returned at once without evaluating the remaining
			// operands.
			if (Result.IsNaN())
				return Result;
		}
		return Result;
	}
}

}
