using SBXMLCore;
using SBXMLDefs;
using SBUtils;

namespace SBXMLPath
{
	/// <summary>
	/// Expression node for '&lt;', '&gt;', '&lt;=' and '&gt;='. Children alternate operand and
	/// operator code: index 0, 2, 4 hold additive expressions and odd indexes hold a short (retLess,
	/// retAdvance, retLessOrEqual, retAdvanceOrEqual).
	/// </summary>
	public class TElRelationalExprNode : TElEqualityExprNode
	{
		public TElRelationalExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 12;
		}

		/// <summary>
		/// Splits on top-level comparison operators outside quotes and brackets. Without a split the
		/// additive node is returned unwrapped.
		/// </summary>
		public static new TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			int i;
			int iQuoteChar = -1, iDoubleQuoteChar = -1, iBrkLBrCount = 0, iBrkLSqBrCount = 0;
			int iStartPos = 0;
			string sPartialQuery;
			TElXPathNode Node;
			TElXPathNode Result = null;
			for (i = 0; i <= __Global.ElLength(sQuery) - 1; i++)
			{
				if (iQuoteChar != -1)
				{
					if (sQuery[i] == '\'')
						iQuoteChar = -1;
					continue;
				}
				if (iDoubleQuoteChar != -1)
				{
					if (sQuery[i] == '"')
						iDoubleQuoteChar = -1;
					continue;
				}
				switch (sQuery[i])
				{
					case '\'': iQuoteChar = i; break;
					case '"': iDoubleQuoteChar = i; break;
					case '(': iBrkLBrCount++; break;
					case ')': iBrkLBrCount--; break;
					case '[': iBrkLSqBrCount++; break;
					case ']': iBrkLSqBrCount--; break;
					case '<':
					case '>':
						if ((iBrkLBrCount != 0) || (iBrkLSqBrCount != 0))
							break;
						bool OrEqual = (i < __Global.ElLength(sQuery) - 1) && (sQuery[i + 1] == '=');
						short Op;
						if (sQuery[i] == '<')
							Op = OrEqual ? __Global.retLessOrEqual : __Global.retLess;
						else
							Op = OrEqual ? __Global.retAdvanceOrEqual : __Global.retAdvance;
						sPartialQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, iStartPos, i - iStartPos)));
						if (Result == null)
							Result = new TElRelationalExprNode(XPath);
						Node = TElAdditiveExprNode.CreateNode(sPartialQuery, XPath);
						if (Node == null)
						{
							DestroyNode(Result);
							return null;
						}
						Result.m_listChilds.Add(Node);
						Result.m_listChilds.Add(Op);
						if (OrEqual)
							i++;
						iStartPos = i + 1;
						break;
				}
			}
			sPartialQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, iStartPos, i - iStartPos)));
			Node = TElAdditiveExprNode.CreateNode(sPartialQuery, XPath);
			if (Node == null)
			{
				DestroyNode(Result);
				return null;
			}
			if (Result != null)
				Result.m_listChilds.Add(Node);
			else
				Result = Node;
			return Result;
		}

		private static bool Holds(double A, double B, short Op)
		{
			switch (Op)
			{
				case __Global.retLess: return A < B;
				case __Global.retAdvance: return A > B;
				case __Global.retLessOrEqual: return A <= B;
				case __Global.retAdvanceOrEqual: return A >= B;
			}
			return false;
		}

		/// <summary>
		/// The number of an operand that is no node set.
		/// </summary>
		private double ValueNumber(int iType, ArrayList NodeList, TElBoolean Bool, TElNumber Number, TElString Str)
		{
			if (iType == 2)
				return ToNumber(Number);
			if (iType == 1)
				return ToBoolean(iType, NodeList, Bool, Number, Str) ? 1 : 0;
			return ToNumber(ToText(iType, Bool, Number, Str));
		}

		/// <summary>
		/// XPath 1.0 ordering: both sides are compared as numbers; a node set compares true when any
		/// of its nodes does, except against a boolean, where it counts as its own boolean value.
		/// </summary>
		protected internal bool CompareOrder(short Op, int lType, ArrayList lList, TElBoolean lBool, TElNumber lNumber, TElString lStr, int rType, ArrayList rList, TElBoolean rBool, TElNumber rNumber, TElString rStr)
		{
			int i, j;
			if ((lType == 0) && (rType == 0))
			{
				for (i = 0; i < lList.Count; i++)
					for (j = 0; j < rList.Count; j++)
						if (Holds(ToNumber(StringValue((TElXMLDOMNode)lList[i])), ToNumber(StringValue((TElXMLDOMNode)rList[j])), Op))
							return true;
				return false;
			}
			if (lType == 0)
			{
				if (rType == 1)
					return Holds(lList.Count > 0 ? 1 : 0, ValueNumber(rType, rList, rBool, rNumber, rStr), Op);
				double r = ValueNumber(rType, rList, rBool, rNumber, rStr);
				for (i = 0; i < lList.Count; i++)
					if (Holds(ToNumber(StringValue((TElXMLDOMNode)lList[i])), r, Op))
						return true;
				return false;
			}
			if (rType == 0)
			{
				if (lType == 1)
					return Holds(ValueNumber(lType, lList, lBool, lNumber, lStr), rList.Count > 0 ? 1 : 0, Op);
				double l = ValueNumber(lType, lList, lBool, lNumber, lStr);
				for (i = 0; i < rList.Count; i++)
					if (Holds(l, ToNumber(StringValue((TElXMLDOMNode)rList[i])), Op))
						return true;
				return false;
			}
			return Holds(ValueNumber(lType, lList, lBool, lNumber, lStr), ValueNumber(rType, rList, rBool, rNumber, rStr), Op);
		}

		/// <summary>
		/// Operators apply left to right, as in the equality node.
		/// </summary>
		public new TElBoolean GetResBoolean(TElXMLDOMNode Context, ArrayList List)
		{
			int lType = -1, rType = -1;
			ArrayList lList = null, rList = null;
			TElBoolean lBool = null, rBool = null;
			TElNumber lNumber = null, rNumber = null;
			TElString lStr = null, rStr = null;
			TElBoolean Result = new TElBoolean();
			Result.m_bIsNaN = false;
			EvaluateOperand((TElXPathNode)m_listChilds[0], Context, List, ref lType, ref lList, ref lBool, ref lNumber, ref lStr);
			try
			{
				for (int i = 1; i <= m_listChilds.Count - 2; i += 2)
				{
					EvaluateOperand((TElXPathNode)m_listChilds[i + 1], Context, List, ref rType, ref rList, ref rBool, ref rNumber, ref rStr);
					if (((lType == 0) && (lList == null)) || ((rType == 0) && (rList == null)) || (lType < 0) || (rType < 0))
					{
						Result.m_bIsNaN = true;
						FreeValues(ref rList, ref rBool, ref rNumber, ref rStr);
						return Result;
					}
					bool b = CompareOrder((short)m_listChilds[i], lType, lList, lBool, lNumber, lStr, rType, rList, rBool, rNumber, rStr);
					FreeValues(ref lList, ref lBool, ref lNumber, ref lStr);
					FreeValues(ref rList, ref rBool, ref rNumber, ref rStr);
					lType = 1;
					lBool = new TElBoolean();
					lBool.m_bIsNaN = false;
					lBool.m_bValue = b;
				}
				Result.m_bValue = ToBoolean(lType, lList, lBool, lNumber, lStr);
			}
			finally
			{
				FreeValues(ref lList, ref lBool, ref lNumber, ref lStr);
			}
			return Result;
		}
	}
}
