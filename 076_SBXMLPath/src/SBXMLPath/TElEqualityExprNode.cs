using SBXMLCore;
using SBXMLDefs;
using SBUtils;

namespace SBXMLPath
{
	/// <summary>
	/// Expression node for '=' and '!='. Children alternate operand and operator code: index 0, 2,
	/// 4 hold relational expressions and odd indexes hold a short, 1 for '=' and 2 for '!='
	/// (eetEqual, eetUnequal).
	/// </summary>
	public class TElEqualityExprNode : TElXPathNode
	{
		public TElEqualityExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 11;
		}

		/// <summary>
		/// Only even indexes hold nodes; the odd entries are boxed operator codes.
		/// </summary>
		public override void Destroy()
		{
			for (int i = 0; i < m_listChilds.Count; i += 2)
				DestroyNode((TElXPathNode)m_listChilds[i]);
			m_listChilds.Clear();
			base.Destroy();
		}

		/// <summary>
		/// Splits on a top-level '=' or '!=' outside quotes and brackets; an '=' after '&lt;' or
		/// '&gt;' belongs to a relational operator. Without a split the relational node is returned
		/// unwrapped.
		/// </summary>
		public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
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
					case '=':
						if ((iBrkLBrCount != 0) || (iBrkLSqBrCount != 0) || (i == 0))
							break;
						if ((sQuery[i - 1] == '<') || (sQuery[i - 1] == '>'))
							break;
						int iOpLen = (sQuery[i - 1] == '!') ? 2 : 1;
						sPartialQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, iStartPos, i - iOpLen + 1 - iStartPos)));
						if (Result == null)
							Result = new TElEqualityExprNode(XPath);
						Node = TElRelationalExprNode.CreateNode(sPartialQuery, XPath);
						if (Node == null)
						{
							DestroyNode(Result);
							return null;
						}
						Result.m_listChilds.Add(Node);
						Result.m_listChilds.Add(iOpLen == 1 ? __Global.eetEqual : __Global.eetUnequal);
						iStartPos = i + 1;
						break;
				}
			}
			sPartialQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, iStartPos, i - iStartPos)));
			Node = TElRelationalExprNode.CreateNode(sPartialQuery, XPath);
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

		/// <summary>
		/// Evaluates an operand the way the "and" node does: path kinds against a list that holds
		/// the context node, the others through their own result kind. iType tells which value is
		/// set: 0 node list, 1 boolean, 2 number, 3 string.
		/// </summary>
		protected internal static void EvaluateOperand(TElXPathNode Operand, TElXMLDOMNode Context, ArrayList List, ref int iType, ref ArrayList NodeList, ref TElBoolean Bool, ref TElNumber Number, ref TElString Str)
		{
			ArrayList ContextList;
			object o;
			NodeList = null;
			Bool = null;
			Number = null;
			Str = null;
			switch (Operand.m_iNodeType)
			{
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
					iType = 0;
					ContextList = new ArrayList();
					try
					{
						ContextList.Add(Context);
						NodeList = Operand.GetResultList(ContextList);
					}
					finally
					{
						o = ContextList;
						SBUtils.__Global.FreeAndNil(ref o);
					}
					break;
				case 20:
					((TElFunctionCallNode)Operand).GetResult(Context, List, ref iType, ref NodeList, ref Bool, ref Number, ref Str);
					break;
				case 17:
					((TElVariableReferenceNode)Operand).GetResult(Context, List, ref iType, ref NodeList, ref Bool, ref Number, ref Str);
					break;
				case 13:
				case 14:
				case 15:
				case 19:
					iType = 2;
					Number = Operand.GetResultNumber(Context, List);
					break;
				case 9:
				case 10:
				case 11:
				case 12:
					iType = 1;
					Bool = Operand.GetResultBoolean(Context, List);
					break;
				case 18:
					iType = 3;
					Str = Operand.GetResultString(Context, List);
					break;
				default:
					throw new SBXMLDefs.EElXMLPathError(725082, "Invalid node type");
			}
		}

		/// <summary>
		/// The XPath string-value of a node, as string() gives it.
		/// </summary>
		protected internal string StringValue(TElXMLDOMNode Node)
		{
			TElString s = string_func(Node);
			string Result = s.GetValue();
			s.Free();
			return Result;
		}

		/// <summary>
		/// number() of a string, by the engine's own rules; NaN when it is no number.
		/// </summary>
		protected internal double ToNumber(string Value)
		{
			TElString s = new TElString();
			s.m_sValue = Value;
			s.m_bIsNaN = false;
			TElNumber n = number_func(s);
			double Result = n.IsNaN() ? double.NaN : n.GetReal();
			n.Free();
			s.Free();
			return Result;
		}

		protected internal static double ToNumber(TElNumber Value)
		{
			return ((Value == null) || Value.IsNaN()) ? double.NaN : Value.GetReal();
		}

		protected internal static bool ToBoolean(int iType, ArrayList NodeList, TElBoolean Bool, TElNumber Number, TElString Str)
		{
			switch (iType)
			{
				case 0: return (NodeList != null) && (NodeList.Count > 0);
				case 1: return (Bool != null) && Bool.GetValue();
				case 2: return (Number != null) && !Number.IsNaN() && (Number.GetReal() != 0);
				case 3: return (Str != null) && (__Global.ElLength(Str.GetValue()) > 0);
			}
			return false;
		}

		protected internal string ToText(int iType, TElBoolean Bool, TElNumber Number, TElString Str)
		{
			switch (iType)
			{
				case 1: return ((Bool != null) && Bool.GetValue()) ? "true" : "false";
				case 2:
					TElString s = string_func(Number);
					string Result = s.GetValue();
					s.Free();
					return Result;
				case 3: return (Str != null) ? Str.GetValue() : "";
			}
			return "";
		}

		protected internal static void FreeValues(ref ArrayList NodeList, ref TElBoolean Bool, ref TElNumber Number, ref TElString Str)
		{
			object o = NodeList;
			SBUtils.__Global.FreeAndNil(ref o);
			NodeList = null;
			o = Bool;
			SBUtils.__Global.FreeAndNil(ref o);
			Bool = null;
			o = Number;
			SBUtils.__Global.FreeAndNil(ref o);
			Number = null;
			o = Str;
			SBUtils.__Global.FreeAndNil(ref o);
			Str = null;
		}

		private static bool Same(string A, string B, bool Equal)
		{
			return (A == B) == Equal;
		}

		private static bool Same(double A, double B, bool Equal)
		{
			return Equal ? (A == B) : (A != B);
		}

		/// <summary>
		/// XPath 1.0 equality: a node set compares true when any of its nodes does; against a
		/// boolean it counts as its own boolean value. Without node sets a boolean operand makes the
		/// comparison boolean, else a number makes it numeric, else both are compared as strings.
		/// </summary>
		protected internal bool Compare(bool Equal, int lType, ArrayList lList, TElBoolean lBool, TElNumber lNumber, TElString lStr, int rType, ArrayList rList, TElBoolean rBool, TElNumber rNumber, TElString rStr)
		{
			int i, j;
			if ((lType == 0) && (rType == 0))
			{
				for (i = 0; i < lList.Count; i++)
					for (j = 0; j < rList.Count; j++)
						if (Same(StringValue((TElXMLDOMNode)lList[i]), StringValue((TElXMLDOMNode)rList[j]), Equal))
							return true;
				return false;
			}
			if ((lType == 0) || (rType == 0))
			{
				ArrayList Nodes = (lType == 0) ? lList : rList;
				int oType = (lType == 0) ? rType : lType;
				TElBoolean oBool = (lType == 0) ? rBool : lBool;
				TElNumber oNumber = (lType == 0) ? rNumber : lNumber;
				TElString oStr = (lType == 0) ? rStr : lStr;
				if (oType == 1)
					return (Nodes.Count > 0) == ((oBool != null) && oBool.GetValue()) == Equal;
				for (i = 0; i < Nodes.Count; i++)
				{
					string v = StringValue((TElXMLDOMNode)Nodes[i]);
					if (oType == 2 ? Same(ToNumber(v), ToNumber(oNumber), Equal) : Same(v, ToText(oType, oBool, oNumber, oStr), Equal))
						return true;
				}
				return false;
			}
			if ((lType == 1) || (rType == 1))
				return (ToBoolean(lType, lList, lBool, lNumber, lStr) == ToBoolean(rType, rList, rBool, rNumber, rStr)) == Equal;
			if ((lType == 2) || (rType == 2))
				return Same(lType == 2 ? ToNumber(lNumber) : ToNumber(ToText(lType, lBool, lNumber, lStr)), rType == 2 ? ToNumber(rNumber) : ToNumber(ToText(rType, rBool, rNumber, rStr)), Equal);
			return Same(ToText(lType, lBool, lNumber, lStr), ToText(rType, rBool, rNumber, rStr), Equal);
		}

		/// <summary>
		/// Operators apply left to right: "a = b != c" compares the boolean result of "a = b" with c.
		/// An operand that yields no value makes the result NaN.
		/// </summary>
		public TElBoolean GetResBoolean(TElXMLDOMNode Context, ArrayList List)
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
					bool b = Compare((short)m_listChilds[i] == __Global.eetEqual, lType, lList, lBool, lNumber, lStr, rType, rList, rBool, rNumber, rStr);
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
