/*
 * A base for hand-written lexers that work over an ITextReader. A subclass's Next moves the reader
 * and then calls CreateToken, which cuts a token from the previous token's end to the reader's
 * current offset and records its line and columns. Token index, start offset and line bookkeeping
 * live in one StackItem. Push and Pop save and restore that state, and PeekNext pairs them with
 * the reader's own Push and Pop so that a lookahead leaves both the lexer and the reader as they
 * were. The constructor rejects a token kind that is not an enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaRel.ParserFramework
{
    public abstract class BaseLexer<TTokenKind> where TTokenKind : struct
    {
        private readonly Stack<StackItem> _stack;
        /// <summary>
        /// Push stores this instance and carries on with a copy, so Pop brings back the saved
        /// values exactly.
        /// </summary>
        private StackItem _state;

        private class StackItem
        {
            public int TokenIndex { get; set; }
            public int TokenEndOffset { get; set; }
            public int TokenStartOffset { get; set; }
            public int TokenLine { get; set; }
            public int TokenLineStartOffset { get; set; }

            public int CurrentLine { get; set; }
            public int CurrentLineStartOffset { get; set; }

            public StackItem Copy()
            {
                // A shallow copy is enough because every field is an int.
                return (StackItem)MemberwiseClone();
            }
        }

        /// <summary>
        /// Starts where the reader stands (e.g. moved by Parse(source, line, offset)) and on its
        /// line; only the -1 of empty text becomes 0.
        /// </summary>
        private void Reset()
        {
            TextReader.Offset = Math.Max(TextReader.Offset, 0);
            // Example: for text "ab\r\nxyz" at offset 6, the backward search from index 5 finds
            // '\n' at 3, so the line starts at 4 and the first token's column is 2.
            int lineStartOffset = TextReader.Offset > 0
                ? TextReader.Text.LastIndexOfAny(new[] { '\r', '\n' }, TextReader.Offset - 1) + 1 : 0;
            _state = new StackItem();
            _state.TokenIndex = 0;
            _state.TokenStartOffset = TextReader.Offset;
            _state.TokenEndOffset = TextReader.Offset;
            _state.CurrentLine = TextReader.Line;
            _state.CurrentLineStartOffset = lineStartOffset;
            _state.TokenLine = TextReader.Line;
            _state.TokenLineStartOffset = lineStartOffset;
        }

        protected BaseLexer(string text)
            : this(new TextReader(text))
        {
        }

        protected BaseLexer(ITextReader textReader)
        {
            TextReader = textReader;
            if (!typeof(TTokenKind).IsEnum)
            {
                throw new ArgumentException("TTokenKind must be an enumerated type");
            }
            _stack = new Stack<StackItem>();
            Reset();
        }

        public ITextReader TextReader { get; private set; }

        protected void Push()
        {
            // Drop discards the saved state and keeps the current one, which commits a lookahead;
            // Pop rolls it back.
            _stack.Push(_state);
            _state = _state.Copy();
        }

        protected void Pop()
        {
            // A Pop with nothing saved is ignored rather than throwing.
            if (_stack.Count == 0)
            {
                return;
            }
            _state = _stack.Pop();
        }

        protected void Drop()
        {
            if (_stack.Count > 0)
            {
                _stack.Pop();
            }
        }

        protected bool CharInSet(char c, char[] set)
        {
            return set.Any(x => x == c);
        }

        protected IToken<TTokenKind> CreateToken(TTokenKind tokenKind, bool incrementLineCount = false, string displayString = "")
        {
            // The flag is used for a token that ends a line: the new line starts at the current
            // offset, so the token's end lies on the next line at column 0.
            if (incrementLineCount)
            {
                _state.CurrentLine++;
                _state.CurrentLineStartOffset = TextReader.Offset;
            }

            _state.TokenEndOffset = TextReader.Offset;

            // The start column is measured from the line where the token began and the end column
            // from the current line, so a token that spans lines gets correct columns at both
            // ends.
            int charStart = _state.TokenStartOffset - _state.TokenLineStartOffset;
            int charEnd = TextReader.Offset  - _state.CurrentLineStartOffset;
            int line = _state.CurrentLine;

            TextPositionRange textPositionRange = new TextPositionRange(_state.TokenStartOffset, _state.TokenLine, charStart, _state.TokenEndOffset, line, charEnd);
            IToken<TTokenKind> result = new Token<TTokenKind>(
                _state.TokenIndex,
                textPositionRange,
                tokenKind,
                TextReader.Text,
                displayString);

            // The next token starts where this one ended, so any characters skipped before it
            // become part of it unless IncTokenStart moves the start past them.
            _state.TokenIndex++;
            _state.TokenStartOffset = _state.TokenEndOffset;
            _state.TokenLine = line;
            _state.TokenLineStartOffset = _state.CurrentLineStartOffset;

            return result;
        }

        public abstract IToken<TTokenKind> Next();

        /// <summary>
        /// Starts from the reader's Line at reset and afterwards advances only through
        /// CreateToken's flag, not through the reader's own line counting.
        /// </summary>
        public int Line => _state.CurrentLine;

        public int Character => TextReader.Offset  - _state.CurrentLineStartOffset;

        public int Offset => TextReader.Offset; 

        public IToken<TTokenKind> PeekNext()
        {
            TextReader.Push();
            Push();
            try
            {
                // The finally block restores both the reader and the lexer state even if Next
                // throws.
                return Next();
            }
            finally
            {
                TextReader.Pop();
                Pop();
            }
        }

        public TTokenKind PeekNextTokenKind()
        {
            var nextToken = PeekNext();
            if (nextToken != null)
                return nextToken.TokenKind;
            // The default value is enum value 0, which callers cannot tell apart from a real token
            // of that kind.
            return default;
        }

        public bool IsAtEnd()
        {
            return TextReader.IsAtEnd();
        }

        public bool IsAtStart()
        {
            return TextReader.IsAtStart();
        }

        public TextPosition TextPosition => new TextPosition(TextReader.Offset, Line, Character);

        public string SubString(int startOffset, int length)
        {
            // Clamps the length to the end of the text; e.g. Length 10, start 8 and length 5 give
            // 2 characters.
            int size = Math.Min(length, TextReader.Length - startOffset);
            return TextReader.SubString(startOffset, size);
        }

        protected void IncTokenStart()
        {
            // Each call drops one character, such as skipped whitespace, from the front of the
            // token in progress.
            _state.TokenStartOffset++;
        }
    }
}
