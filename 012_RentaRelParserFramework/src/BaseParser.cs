/*
 * A base for recursive-descent parsers. Parse makes a fresh result and a lexer over the given
 * reader, lets the subclass's DoParse fill the result, then records the span of offsets the reader
 * moved through. DoParse walks the tokens through CurrentToken and PrevToken using the Advance
 * helpers, which call Lexer.Next or look ahead with Lexer.PeekNext. ParseData and Lexer are
 * replaced on each Parse call, so an instance holds the state of only its latest parse. The
 * constructor checks that all three type parameters are enums.
 */
using System;
using System.Linq;

namespace RentaRel.ParserFramework
{
    public abstract class BaseParser<TTokenKind, TAstNodeType, TParseErrorType> 
		where TTokenKind : struct
	    where TAstNodeType : struct
	    where TParseErrorType : struct
    {
	    protected abstract void DoParse(IParseData<TAstNodeType, TParseErrorType> parseData);
	    protected abstract BaseLexer<TTokenKind> CreateLexer(ITextReader source);
		protected abstract string GetErrorString(TParseErrorType errorType, string currentTokenValue = "");

        public ParseData<TAstNodeType, TParseErrorType> Parse(ITextReader source)
        {
            ParseData<TAstNodeType, TParseErrorType> result = new ParseData<TAstNodeType, TParseErrorType>();
            ParseData = result;
            // The lexer moves this same reader, so its offset before and after DoParse bounds the
            // consumed range.
            int startOffset = source.Offset;
            // CurrentToken and PrevToken are not cleared here, so they keep any earlier parse's
            // tokens until DoParse first advances.
            Lexer = CreateLexer(source);
            DoParse(result);
            int endOffset = source.Offset;
            result.Range = new TextRange(startOffset, endOffset);
            return result;
        }

        public ParseData<TAstNodeType, TParseErrorType> Parse(ITextReader source, int line, int offset)
        {       
            // Offset and line are set before the lexer is created, because its Reset reads them to
            // start lexing mid-text with the right line.
            source.Offset = offset;
            source.Line = line;
            return Parse(source);
        }

        public ParseData<TAstNodeType, TParseErrorType> Parse(string source)
        {
            TextReader reader = new TextReader(source);          
            return Parse(reader);               
        }

        protected BaseParser()
        {
            if (!typeof(TTokenKind).IsEnum)
            {
                throw new ArgumentException("TTokenKind must be an enumerated type");
            }
            if (!typeof(TAstNodeType).IsEnum)
            {
                throw new ArgumentException("TAstNodeType must be an enumerated type");
            }
            if (!typeof(TParseErrorType).IsEnum)
            {
                throw new ArgumentException("TParseErrorType must be an enumerated type");
            }
        }

        protected ParseData<TAstNodeType, TParseErrorType> ParseData { get; set; }

        protected BaseLexer<TTokenKind> Lexer { get; set; }

        protected IToken<TTokenKind> PrevToken { get; set; }
        protected IToken<TTokenKind> CurrentToken { get; set; }

        /// <summary>
        /// Consumes tokens until one matches, leaving it as CurrentToken; returns false when the
        /// reader reaches its end first.
        /// </summary>
        protected bool AdvanceToNext(TTokenKind tokenKind)
        {
            while (!Lexer.IsAtEnd())
            {
                AdvanceToNext();
                if (Equals(CurrentToken.TokenKind, tokenKind))
                    return true;
            }
            return false;
        }


        protected IToken<TTokenKind> AdvanceToNext()
        {
            // PrevToken keeps its old value when no token has been read yet.
            if (CurrentToken != null)
                PrevToken = CurrentToken;
            CurrentToken = Lexer.Next();
            return CurrentToken;
        }


        /// <summary>
        /// Stops with the match as the next token, not the current one, so CurrentToken stays on
        /// the token before it.
        /// </summary>
        protected bool AdvanceToBeforeNext(TTokenKind tokenKind)
        {
            while (!Lexer.IsAtEnd())
            {
                TTokenKind nextToken = Lexer.PeekNext().TokenKind;
                if (Equals(nextToken, tokenKind))
                    return true;
                AdvanceToNext();
            }
            return false;
        }

        protected bool AdvanceToBeforeNext(params TTokenKind[] tokenKinds)
        {
            while (!Lexer.IsAtEnd())
            {
                TTokenKind nextToken = Lexer.PeekNext().TokenKind;

                if (tokenKinds.Any(tk => Equals(nextToken, tk)))
                    return true;

                AdvanceToNext();
            }
            return false;
        }

        protected bool AdvanceToNext(params TTokenKind[] tokenKinds)
        {
            // The current token is tested before advancing, so a match on it returns at once,
            // unlike the single-kind overload; CurrentToken must be set while input remains.
            while (!Lexer.IsAtEnd())
            {
                TTokenKind tempToken = CurrentToken.TokenKind;
                if (tokenKinds.Any(x => Equals(tempToken, x)))
                    return true;
                AdvanceToNext();
            }
            // Once input is used up, the last token read can still match.
            return CurrentToken != null && tokenKinds.Any(x => Equals(CurrentToken.TokenKind, x));
        }

        protected bool AdvanceToNextIf(Func<TTokenKind, bool> expectedTokenTestFunction)
        {
            var ok = false;
            // A null test function counts as no match, so nothing is consumed.
            if (expectedTokenTestFunction != null)
                ok = expectedTokenTestFunction(CurrentToken.TokenKind);
            if (!ok)
                return false;
            PrevToken = CurrentToken;
            CurrentToken = Lexer.Next();
            return true;
        }

        protected bool AdvanceToNextIf(TTokenKind expectedToken)
        {
            if (!CurrentToken.IsKind(expectedToken))
                return false;
            PrevToken = CurrentToken;
            CurrentToken = Lexer.Next();
            return true;
        }

        protected bool ExpectOneOf(params TTokenKind[] tokenKinds)
        {
            // Tests the current token without consuming it.
            return tokenKinds.Any(tk => CurrentToken.IsKind(tk));
        }


    }
}
