/*
 * Gathers shared constants and small string helpers for the XPath code. The short constants label
 * parse node kinds, axes, node tests and operators. The helpers treat a null string as empty and
 * pass other work on to SBStrUtils. Unit derives from __Global, so all of these members are also
 * reachable through it.
 */
namespace SBXMLPath
{
	public class __Global
	{
		public const short pntUnknown = 1;
		public const short pntUnionExpr = 2;
		public const short pntPathExpr = 3;
		public const short pntFilterExpr = 4;
		public const short pntAbsoluteLocationPath = 5;
		public const short pntRelativeLocationPath = 6;
		public const short pntStep = 7;
		public const short pntPredicate = 8;
		public const short pntOrExpr = 9;
		public const short pntAndExpr = 10;
		public const short pntEqualityExpr = 11;
		public const short pntRelationalExpr = 12;
		public const short pntAdditiveExpr = 13;
		public const short pntMultiplicativeExpr = 14;
		public const short pntUnaryExpr = 15;
		public const short pntPrimaryExpr = 16;
		public const short pntVariableReference = 17;
		public const short pntLiteral = 18;
		public const short pntNumber = 19;
		public const short pntFunctionCall = 20;

		public const short atAncestor = 1;
		public const short atAncestor_or_self = 2;
		public const short atAttribute = 3;
		public const short atChild = 4;
		public const short atDescendant = 5;
		public const short atDescendant_or_self = 6;
		public const short atFollowing = 7;
		public const short atFollowing_sibling = 8;
		public const short atNamespace = 9;
		public const short atParent = 10;
		public const short atPreceding = 11;
		public const short atPreceding_sibling = 12;
		public const short atSelf = 13;

		public const short ntNameTest = 1;
		public const short ntNodeTypeComent = 2;
		public const short ntNodeTypeText = 3;
		public const short ntNodeTypeProcessingInstruction = 4;
		public const short ntNodeTypeNode = 5;

		public const short eetEqual = 1;
		public const short eetUnequal = 2;

		public const short retLess = 1;
		public const short retAdvance = 2;
		public const short retLessOrEqual = 3;
		public const short retAdvanceOrEqual = 4;

		public const short aetAdd = 1;
		public const short retSub = 2;

		public const short metMul = 1;
		public const short metDiv = 2;
		public const short metMod = 3;

		internal const string SXMLIncorrectValue = "Incorrect value";
		internal const string SXMLInvalidNodeType = "Invalid node type";

		/// <summary>
		/// TElXPath.ProcessQuery checks result nodes for this type and expands them with AppendTo
		/// instead of adding them to the node set directly.
		/// </summary>
		internal const int ntXPathCompoundText = 65539;

		internal static int XElPos(string SubStr, string Str)
		{
			return SBStrUtils.__Global.StringIndexOf(Str, SubStr);
		}

		/// <summary>
		/// Null counts as length zero, so fields such as TElNumber's digit strings can be tested
		/// without a null check.
		/// </summary>
		internal static int ElLength(string Str)
		{
			return (Str == null) ? (0) : (Str.Length);
		}

		/// <summary>
		/// TElNumber calls this with a zero-based start, taking the text before and after a
		/// separator.
		/// </summary>
		internal static string XElCopy(string Str, int iStart, int iLength)
		{
			return SBStrUtils.__Global.StringSubstring(Str, iStart, iLength);
		}

		/// <summary>
		/// Strings are immutable, so a new string is built and assigned back through ref. iPos must
		/// lie inside the string. SyntacticAnalyser uses this to turn tabs, carriage returns and
		/// line feeds outside quoted literals into spaces.
		/// </summary>
		internal static void XElSetChar(ref string Str, int iPos, char Value)
		{
			Str = Str.Remove(iPos, 1).Insert(iPos, new string(Value, 1));
		}
	}

	public class Unit : __Global
	{
	}
}
