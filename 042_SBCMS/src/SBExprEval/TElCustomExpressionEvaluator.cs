using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SBExprEval
{
	/// <summary>
	/// A node of a parsed expression: its place in the text and its value.
	/// </summary>
	internal abstract class TElExpNode
	{
		protected internal TElCustomExpressionEvaluator FEvaluator;
		protected internal int FBegPos, FEndPos;

		protected TElExpNode(TElCustomExpressionEvaluator aEvaluator, int BegPos, int EndPos)
		{
			FEvaluator = aEvaluator;
			FBegPos = BegPos;
			FEndPos = EndPos;
		}

		public abstract object GetValue();
	}

	internal class TElConstExpNode : TElExpNode
	{
		readonly object FValue;

		public TElConstExpNode(TElCustomExpressionEvaluator aEvaluator, int BegPos, int EndPos, object Value) : base(aEvaluator, BegPos, EndPos)
		{
			FValue = Value;
		}

		public override object GetValue() => FValue;
	}

	/// <summary>
	/// A unary (one operand) or binary operator.
	/// </summary>
	internal class TElOperatorExpNode : TElExpNode
	{
		readonly string FOp;
		readonly TElExpNode FLeft, FRight;

		public TElOperatorExpNode(TElCustomExpressionEvaluator aEvaluator, int BegPos, int EndPos, string Op, TElExpNode Left, TElExpNode Right) : base(aEvaluator, BegPos, EndPos)
		{
			FOp = Op;
			FLeft = Left;
			FRight = Right;
		}

		static bool IsNumber(object V) => V is long || V is int || V is double || V is uint || V is short || V is byte;

		public override object GetValue()
		{
			object L = FLeft.GetValue();
			if (FRight == null)
			{
				if (FOp == "not")
					return !(bool)L;
				return L is double ? (object)(-(double)L) : -Convert.ToInt64(L);
			}
			if (FOp == "and")
				return (bool)L && (bool)FRight.GetValue();
			if (FOp == "or")
				return (bool)L || (bool)FRight.GetValue();
			object R = FRight.GetValue();
			if (FOp == "+" && (L is string || R is string))
				return Convert.ToString(L, CultureInfo.InvariantCulture) + Convert.ToString(R, CultureInfo.InvariantCulture);
			if (FOp == "+" || FOp == "-" || FOp == "*" || FOp == "/" || FOp == "%")
			{
				if (!IsNumber(L) || !IsNumber(R))
					throw new EElExprCalcError(FEvaluator, "Operator %s needs numbers", FOp);
				if (L is double || R is double || FOp == "/" && Convert.ToInt64(L) % Convert.ToInt64(R) != 0)
				{
					double A = Convert.ToDouble(L), B = Convert.ToDouble(R);
					return FOp == "+" ? A + B : FOp == "-" ? A - B : FOp == "*" ? A * B : FOp == "/" ? A / B : A % B;
				}
				long X = Convert.ToInt64(L), Y = Convert.ToInt64(R);
				return FOp == "+" ? X + Y : FOp == "-" ? X - Y : FOp == "*" ? X * Y : FOp == "/" ? X / Y : X % Y;
			}
			int C;
			if (IsNumber(L) && IsNumber(R))
				C = Convert.ToDouble(L).CompareTo(Convert.ToDouble(R));
			else if (L is DateTime && R is DateTime)
				C = ((DateTime)L).CompareTo((DateTime)R);
			else if (L is string && R is string)
				C = string.CompareOrdinal((string)L, (string)R);
			else if (L is bool && R is bool && (FOp == "=" || FOp == "<>"))
				C = (bool)L == (bool)R ? 0 : 1;
			else
				throw new EElExprCalcError(FEvaluator, "Values can not be compared with %s", FOp);
			switch (FOp)
			{
				case "=": return C == 0;
				case "<>": return C != 0;
				case "<": return C < 0;
				case ">": return C > 0;
				case "<=": return C <= 0;
				default: return C >= 0;
			}
		}
	}

	/// <summary>
	/// A name with parameters (a function call) or without (a variable); ObjectName is the part
	/// before the last dot of the full name.
	/// </summary>
	internal class TElParametrizedExpNode : TElExpNode
	{
		protected internal string ObjectName = "", Name;
		protected internal List<TElExpNode> FParameters = new List<TElExpNode>();

		public TElParametrizedExpNode(TElCustomExpressionEvaluator aEvaluator, int BegPos, int EndPos, string FullName) : base(aEvaluator, BegPos, EndPos)
		{
			int i = FullName.LastIndexOf('.');
			if (i >= 0)
				ObjectName = FullName.Substring(0, i);
			Name = FullName.Substring(i + 1);
		}

		public object[] GetParameters() => FParameters.ConvertAll(P => P.GetValue()).ToArray();

		public override object GetValue() => null;
	}

	/// <summary>
	/// Parses Expression (numbers, 'strings' or "strings", true/false, names and name(args),
	/// + - * / %, = == &lt;&gt; != &lt; &gt; &lt;= &gt;=, not/!, and/&amp;&amp;, or/||, parentheses)
	/// and computes ResultValue; descendants say what a variable or a function is.
	/// </summary>
	public class TElCustomExpressionEvaluator : TElExprEvalObject
	{
		string FExpression = "", FText;
		int FPos;
		TElExpNode FRoot;

		public string Expression
		{
			get => FExpression;
			set { FExpression = value ?? ""; FRoot = null; }
		}

		public object ResultValue
		{
			get
			{
				if (FRoot == null)
					FRoot = Parse(FExpression);
				return FRoot.GetValue();
			}
		}

		protected internal virtual object GetVariableValue(string ObjectName, string Name, object[] Parameters)
		{
			throw new EElExprCalcError(this, "Unknown variable %s", Name);
		}

		protected internal virtual void SetVariableValue(string ObjectName, string Name, object[] Parameters, object Value)
		{
			throw new EElExprCalcError(this, "Variable %s can not be set", Name);
		}

		protected internal virtual object GetFunctionResult(string ObjectName, string Name, object[] Parameters)
		{
			throw new EElExprCalcError(this, "Unknown function %s", Name);
		}

		TElExpNode Parse(string Text)
		{
			FText = Text;
			FPos = 0;
			TElExpNode N = ParseBinary(0);
			SkipSpaces();
			if (FPos < FText.Length)
				throw new EElExprCalcError(this, "Unexpected text at %s", FPos.ToString());
			return N;
		}

		static readonly string[][] Levels = {
			new[] { "or", "||" }, new[] { "and", "&&" }, new[] { "==", "<>", "!=", "<=", ">=", "=", "<", ">" }, new[] { "+", "-" }, new[] { "*", "/", "%" } };

		void SkipSpaces()
		{
			while (FPos < FText.Length && char.IsWhiteSpace(FText[FPos]))
				FPos++;
		}

		string TakeOperator(string[] Ops)
		{
			SkipSpaces();
			foreach (string Op in Ops)
				if (string.Compare(FText, FPos, Op, 0, Op.Length, StringComparison.OrdinalIgnoreCase) == 0 &&
					(!char.IsLetter(Op[0]) || FPos + Op.Length >= FText.Length || !char.IsLetterOrDigit(FText[FPos + Op.Length])))
				{
					FPos += Op.Length;
					return Op == "||" ? "or" : Op == "&&" ? "and" : Op == "==" ? "=" : Op == "!=" ? "<>" : Op.ToLowerInvariant();
				}
			return null;
		}

		TElExpNode ParseBinary(int Level)
		{
			if (Level == Levels.Length)
				return ParseUnary();
			int Beg = FPos;
			TElExpNode N = ParseBinary(Level + 1);
			string Op;
			while ((Op = TakeOperator(Levels[Level])) != null)
				N = new TElOperatorExpNode(this, Beg, FPos, Op, N, ParseBinary(Level + 1));
			return N;
		}

		TElExpNode ParseUnary()
		{
			int Beg = FPos;
			string Op = TakeOperator(new[] { "not", "!", "-" });
			if (Op != null)
				return new TElOperatorExpNode(this, Beg, FPos, Op == "!" ? "not" : Op, ParseUnary(), null);
			SkipSpaces();
			Beg = FPos;
			if (FPos >= FText.Length)
				throw new EElExprCalcError(this, "Unexpected end of %s", FText);
			char C = FText[FPos];
			if (C == '(')
			{
				FPos++;
				TElExpNode N = ParseBinary(0);
				Expect(')');
				return N;
			}
			if (C == '\'' || C == '"')
			{
				int End = FText.IndexOf(C, FPos + 1);
				if (End < 0)
					throw new EElExprCalcError(this, "Unterminated string at %s", FPos.ToString());
				string S = FText.Substring(FPos + 1, End - FPos - 1);
				FPos = End + 1;
				return new TElConstExpNode(this, Beg, FPos, S);
			}
			if (char.IsDigit(C))
			{
				while (FPos < FText.Length && (char.IsDigit(FText[FPos]) || FText[FPos] == '.'))
					FPos++;
				string S = FText.Substring(Beg, FPos - Beg);
				return new TElConstExpNode(this, Beg, FPos, S.Contains(".") ? (object)double.Parse(S, CultureInfo.InvariantCulture) : long.Parse(S, CultureInfo.InvariantCulture));
			}
			if (!char.IsLetter(C) && C != '_')
				throw new EElExprCalcError(this, "Unexpected character %s", C.ToString());
			while (FPos < FText.Length && (char.IsLetterOrDigit(FText[FPos]) || FText[FPos] == '_' || FText[FPos] == '.'))
				FPos++;
			string Name = FText.Substring(Beg, FPos - Beg);
			if (string.Equals(Name, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(Name, "false", StringComparison.OrdinalIgnoreCase))
				return new TElConstExpNode(this, Beg, FPos, Name.Length == 4);
			SkipSpaces();
			if (FPos < FText.Length && FText[FPos] == '(')
			{
				var F = new TElFunctionExpNode(this, Beg, FPos, Name);
				FPos++;
				SkipSpaces();
				if (FPos < FText.Length && FText[FPos] == ')')
					FPos++;
				else
				{
					do
						F.FParameters.Add(ParseBinary(0));
					while (TakeOperator(new[] { "," }) != null);
					Expect(')');
				}
				F.FEndPos = FPos;
				return F;
			}
			return new TElVariableExpNode(this, Beg, FPos, Name);
		}

		void Expect(char C)
		{
			SkipSpaces();
			if (FPos >= FText.Length || FText[FPos] != C)
				throw new EElExprCalcError(this, "%s expected", C.ToString());
			FPos++;
		}
	}

	/// <summary>
	/// An evaluator with a table of variables (by name, case-insensitive).
	/// </summary>
	public class TElBuiltinExpressionEvaluator : TElCustomExpressionEvaluator
	{
		public readonly TElExpressionVariables Variables = new TElExpressionVariables();

		protected internal override object GetVariableValue(string ObjectName, string Name, object[] Parameters)
		{
			if (Variables.TryGetValue(Name, out object V))
				return V;
			return base.GetVariableValue(ObjectName, Name, Parameters);
		}

		protected internal override void SetVariableValue(string ObjectName, string Name, object[] Parameters, object Value) => Variables[Name] = Value;
	}

	/// <summary>
	/// The variables of a builtin evaluator.
	/// </summary>
	public class TElExpressionVariables : Dictionary<string, object>
	{
		public TElExpressionVariables() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public new void Add(string Name, object Value) => this[Name] = Value;
	}
}
