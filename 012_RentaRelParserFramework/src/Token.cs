/*
 * Implements the token contract by storing an index, a kind, a source string and an optional
 * display text, and by deriving every position from one ITextPositionRange. TokenString, Value and
 * ToString each cut the token's text out of the stored string on every call, using the range's
 * start offset and length.
 */
using System;
using System.Collections.Generic;

namespace RentaRel.ParserFramework
{
    public class Token<TTokenKind> :  IToken<TTokenKind>
    {
        private readonly int _tokenIndex;
        private readonly TTokenKind _tokenKind;
        private readonly string _value;
        private readonly string _displayValue;
        private readonly ITextPositionRange _textPositionRange;

        /// <summary>
        /// The value argument must be the text that the range's offsets index into, not the token's
        /// own text; otherwise GetTokenString fails whenever the range starts past offset zero.
        /// </summary>
        public Token(int index, ITextPositionRange textPositionRange, TTokenKind tokenKind, string value, string displayValue)
        {
            _tokenIndex = index;
            _tokenKind = tokenKind;
            _value = value;
            _displayValue = displayValue;
            _textPositionRange = textPositionRange;
        }

        private string GetTokenString()
        {
            // Example: value "let x = 5" with a range starting at offset 4 and length 1 gives "x".
            // Substring throws ArgumentOutOfRangeException if offset plus length runs past the end
            // of value.
            return _value.Substring(_textPositionRange.StartPosition.Offset, _textPositionRange.Length());
        }


        public bool IsKind(TTokenKind tokenKind)
        {
            // The default comparer works for enums, structs and reference types alike, and treats
            // two null kinds as equal.
            return EqualityComparer<TTokenKind>.Default.Equals(_tokenKind, tokenKind);
        }

        public int StartIndex
        {
            get { return _textPositionRange.StartPosition.Offset; }
        }

        public int EndIndex
        {
            get { return _textPositionRange.EndPosition.Offset; }
        }

        public int TokenIndex
        {
            get { return _tokenIndex; }
        }

        public int Length
        {
            get { return _textPositionRange.Length(); }
        }

        public TTokenKind TokenKind
        {
            get { return _tokenKind; }
        }

        public string TokenString
        {
            get { return GetTokenString(); }
        }

        /// <summary>
        /// Line and character come from the start position, so a token spanning lines reports where
        /// it begins.
        /// </summary>
        public int LineIndex
        {
            get { return _textPositionRange.StartPosition.Line; }
        }

        public int CharIndex
        {
            get {  return _textPositionRange.StartPosition.Character; }
        }


        public ITextPositionRange TextPositionRange
        {
            get
            {
                return _textPositionRange;
            }
        }

        public string Value
        {
            get
            {
               return GetTokenString();
            }
        }

        public string ToDisplayString
        {
            get
            {
                // An empty display text counts as absent, so the result falls back to the
                // substring that ToString returns.
                if(!string.IsNullOrEmpty(_displayValue))
                {
                    return _displayValue;
                }
                return ToString();
            }
        }


        public override string ToString()
        {
            return GetTokenString();
        }

        public TextPosition StartPosition
        {
            get
            {
                return _textPositionRange.StartPosition;
            }
        }

        public TextPosition EndPosition
        {
            get
            {
                return _textPositionRange.EndPosition;
            }
        }
    }
}
