using System.Collections.Generic;
using RentaRel.ParserFramework;
using Xunit;

namespace Security.Tests.ParserFramework
{
	public enum TokenKind { None, Number, Plus, Invalid, End, NewLine }
	public enum NodeType { Sum, Number }
	public enum ErrorType { UnexpectedToken }

	/// <summary>Lexer over the framework's base: numbers and '+'.</summary>
	public class SumLexer : BaseLexer<TokenKind>
	{
		public SumLexer(ITextReader reader) : base(reader) { }

		public override IToken<TokenKind> Next()
		{
			while (TextReader.Current() == ' ') { TextReader.Read(); IncTokenStart(); }
			if (IsAtEnd()) return CreateToken(TokenKind.End);
			char c = TextReader.Read();
			if (c == '+') return CreateToken(TokenKind.Plus);
			if (c == '\n') return CreateToken(TokenKind.NewLine, true);
			if (char.IsDigit(c))
			{
				while (char.IsDigit(TextReader.Current())) TextReader.Read();
				return CreateToken(TokenKind.Number);
			}
			return CreateToken(TokenKind.Invalid);
		}
	}

	public class SumNode : ASTNodeBase<NodeType>
	{
		public NodeType Type;
		public override NodeType NodeType() => Type;
	}

	/// <summary>Parser for "n + n + …".</summary>
	public class SumParser : BaseParser<TokenKind, NodeType, ErrorType>
	{
		protected override BaseLexer<TokenKind> CreateLexer(ITextReader source) => new SumLexer(source);
		protected override string GetErrorString(ErrorType errorType, string currentTokenValue = "") => "Unexpected " + currentTokenValue;

		protected override void DoParse(IParseData<NodeType, ErrorType> parseData)
		{
			var root = new SumNode { Type = NodeType.Sum };
			ParseData.AST = root;
			AdvanceToNext();
			bool wantNumber = true;
			while (!CurrentToken.IsKind(TokenKind.End))
			{
				var expected = wantNumber ? TokenKind.Number : TokenKind.Plus;
				if (!CurrentToken.IsKind(expected))
					ParseData.Add(new ParseError<ErrorType>(GetErrorString(ErrorType.UnexpectedToken, CurrentToken.Value),
						(TextPositionRange)CurrentToken.TextPositionRange, ErrorType.UnexpectedToken));
				else
				{
					if (wantNumber)
						root.ChildNodes.Add(new SumNode { Type = NodeType.Number, TextPositionRange = CurrentToken.TextPositionRange });
					wantNumber = !wantNumber;
				}
				AdvanceToNext();
			}
		}
	}

	public class ParserFrameworkTests
	{
		[Fact]
		public void ParsesTextToAstAndFindsNodeByOffset()
		{
			var result = new SumParser().Parse("12 + 345");
			Assert.False(result.HasErrors());
			Assert.Equal(2, result.AST.ChildNodeCount);
			var node = result.AST.FindNode(6);
			Assert.NotNull(node);
			Assert.Equal(5, node.TextPositionRange.StartPosition.Offset);
			Assert.True(node.IntersectsWith(6));
			Assert.False(node.IntersectsWith(2));
		}

		[Fact]
		public void ColumnsCountFromTheStartOfTheirLine()
		{
			var lexer = new SumLexer(new RentaRel.ParserFramework.TextReader("12 +\n 345"));
			lexer.Next(); lexer.Next(); lexer.Next();
			var number = lexer.Next().TextPositionRange;
			Assert.Equal(new[] { 6, 2, 1, 9, 2, 4 }, new[] { number.StartPosition.Offset, number.StartPosition.Line, number.StartPosition.Character,
				number.EndPosition.Offset, number.EndPosition.Line, number.EndPosition.Character });
		}

		[Fact]
		public void ParseFromLineAndOffsetStartsThere()
		{
			var result = new SumParser().Parse(new RentaRel.ParserFramework.TextReader("1 +\n 2 + 3"), 1, 4);
			Assert.Equal(2, result.AST.ChildNodeCount);
			var first = result.AST.FindNode(5).TextPositionRange.StartPosition;
			Assert.Equal(new[] { 5, 2, 1 }, new[] { first.Offset, first.Line, first.Character });   // Line shows one-based
		}

		[Fact]
		public void BadInputLandsInErrorList()
		{
			var result = new SumParser().Parse("1 + + 2");
			Assert.True(result.HasErrors());
			Assert.Single(result.Errors);
			Assert.Equal(ErrorType.UnexpectedToken, result.Errors[0].ErrorType);
			Assert.Equal(4, result.Errors[0].TextPositionRange.StartPosition.Offset);
		}

		[Fact]
		public void RangeContainsIntersectsAndBordersInEitherOrder()
		{
			var range = new TextPositionRange(10, 2, 5, 0, 0, 0);   // reversed
			Assert.Equal(0, range.FirstPosition().Offset);
			Assert.True(range.Contains(new TextPosition(5, 1, 3)));
			Assert.False(range.Contains(new TextPosition(12, 2, 7)));
			var later = new TextPositionRange(10, 2, 5, 20, 3, 1);
			Assert.True(range.BordersOn(later));
			Assert.True(range.IntersectsWith(later));
			Assert.False(range.IntersectsWith(new TextPositionRange(21, 4, 0, 30, 5, 0)));
			Assert.True(new TextRange(23, 0).IntersectsWith(new TextRange(19, 30)));
			Assert.False(new TextRange(0, 23).OverlapsWith(new TextRange(24, 30)));
			Assert.True(range.Equals(new TextPositionRange(0, 0, 0, 10, 2, 5)));
			Assert.Equal(2, range.Lines());
			Assert.True(new TextRange(5).Contains(5));
			Assert.False(new TextRange(5).Contains(3));
		}

		[Fact]
		public void ReaderReadsToCharacterBothWays()
		{
			var reader = new RentaRel.ParserFramework.TextReader("ab,cd,ef");
			Assert.True(reader.ReadTo(',', 3));
			Assert.Equal(6, reader.Offset);
			Assert.True(reader.ReadReverseTo('a'));
			Assert.Equal(0, reader.Offset);
			Assert.False(reader.ReadTo('x'));
		}

		[Fact]
		public void ReaderLooksForWhiteSpaceOnlyOnTheCurrentLine()
		{
			var reader = new RentaRel.ParserFramework.TextReader("a  \n b");
			reader.Offset = 1;
			Assert.True(reader.IsWhiteSpaceOnlyAfterOnLine());
			Assert.False(reader.IsWhiteSpaceOnlyBeforeOnLine());
			reader.Offset = 5;
			Assert.True(reader.IsWhiteSpaceOnlyBeforeOnLine());
			Assert.False(reader.IsWhiteSpaceOnlyAfterOnLine());
			reader.Offset = 6;
			Assert.True(reader.IsWhiteSpaceOnlyAfterOnLine());
		}
	}
}
