/*
 * A cursor over a fixed string that tracks an offset and a line counter, with a stack of saved
 * (offset, line) pairs. Push saves the position, Pop restores it, and the Peek methods wrap reads
 * in Push and Pop so the cursor does not move. Reads past either end return '\0' instead of
 * throwing, and empty text starts at offset -1. Forward reads count a line at each '\r', and
 * backward reads take one off at each '\n'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaRel.ParserFramework
{
    public class TextReader : ITextReader
    {
        private class StackItem
        {
            public int Line;
            public int Offset;
        }


        private readonly string _theString;
        private readonly Stack<StackItem> _stack;

        public string Text => _theString;

        public TextReader(string value)
        {
            _theString = value;
            Length = _theString.Length;
            _stack = new Stack<StackItem>();
            // -1 marks empty text, and IsAtEnd and Read treat it as the end.
            Offset = Length > 0 ? 0 : -1;
            Line = 0;
        }

        public TextReader(string value, int line, int offset) : this(value)
        {
            // The offset is stored without any bounds check.
            Offset = offset;
            Line = line;
        }

        public string SubString(int offset, int length)
        {
            // Only the offset is checked, so the length must fit the text; BaseLexer.SubString
            // clamps it for that reason.
            if (offset >= 0 && offset <= Length)
                return _theString.Substring(offset, length);
            return "";
        }

        public char Peek()
        {
            Push();
            try
            {
                return Read();
            }
            finally
            {
                Pop();
            }
        }

        /// <summary>
        /// The loop runs count-1 times: Peek(1) returns '\0' without reading, Peek(2) returns the
        /// current character and Peek(3) the one after it.
        /// </summary>
        public char Peek(int count)
        {
            char result = (char)0;
            Push();
            try
            {
                for (int i = 1; i < count; i++)
                {
                    result = Read();
                }
            }
            finally
            {
                Pop();
            }
            return result;
        }

        public char PeekReverse()
        {
            char result = (char)0;
            Push();
            try
            {
                // The character just before the cursor; '\0' at the start.
                result = ReadReverse();
            }
            finally
            {
                Pop();
            }
            return result;
        }


        public bool Pop()
        {
            if (_stack.Count <= 0)
                return false;
            StackItem item = _stack.Pop();
            Offset = item.Offset;
            Line = item.Line;
            return true;
        }

        /// <summary>
        /// Ends at the earliest saved position; returns false when nothing was saved.
        /// </summary>
        public bool PopAll()
        {
            bool result = false;
            while (_stack.Count > 0)
                result = Pop();
            return result;
        }


        public void Push()
        {
            StackItem item = new StackItem();
            item.Line = Line;
            item.Offset = Offset;
            _stack.Push(item);
        }

        public char Current()
        {
            if (Offset < Length && Offset != -1)
                return _theString[Offset];
            return '\x0';
        }

        public char PeekReverse(int count)
        {
            // e.g. Offset 10 and count 1 read Text[8], two characters before the cursor.
            int idx = count + 1;
            if (Length > 0 && Offset - idx > 0)
                return Text[Offset - idx];
            return '\x0';
        }

        public char Read()
        {
            if (Offset >= Length || Offset == -1)
                return '\x0';
            char result = _theString[Offset];
            Offset = Offset + 1;
            // Only '\r' raises the line, so a "\r\n" pair counts as one line.
            if (result == '\r')
                Line++;
            return result;
        }

        public char ReadReverse()
        {
            if (Length <= 0)
                return '\x0';
            // At the start, or on empty text, the cursor stays put and '\0' is returned.
            if (Offset <= 0)
                return '\x0';
            Offset--;
            char result = _theString[Offset];
            if (result == '\n')
                Line--;
            return result;
        }

        public bool ReadTo(char value)
        {
            // Consumes up to and including the target, leaving the cursor just after it; at the
            // end of text it returns false with the cursor at the end.
            char c = Read();
            while ((c != value) && (c != '\x0'))
                c = Read();
            return c == value;
        }



        /// <summary>
        /// Moves to the given offset first, then reads forward as ReadTo(value).
        /// </summary>
        public bool ReadTo(char value, int offset)
        {
            Offset = offset;
            return ReadTo(value);
        }

        /// <summary>
        /// Reads backward up to and including the target; returns false if the start is reached first.
        /// </summary>
        public bool ReadReverseTo(char value)
        {
            char c = ReadReverse();
            while ((c != value) && (c != '\x0'))
                c = ReadReverse();
            return c == value;
        }

        public bool ReadReverseTo(char value, int offset)
        {
            Offset = offset;
            return ReadReverseTo(value);
        }


        public bool HasStackEntries()
        {
            return _stack.Count > 0;
        }

        public bool IsAtEnd()
        {
            return Offset >= Length || Offset == -1;
        }

        public bool IsAtStart()
        {
            return Offset == 0;
        }

        public int Length { get; private set; }

        public int Offset { get; set; }

        public int Line { get; set; }

        /// <summary>
        /// Scans from the current character to the end of the current line.
        /// </summary>
        public bool IsWhiteSpaceOnlyAfterOnLine()
        {
            // Math.Max covers the -1 offset of empty text.
            for (int i = Math.Max(Offset, 0); i < Length; i++)
            {
                if ((_theString[i] == '\r') || (_theString[i] == '\n'))
                    break;
                if (!char.IsWhiteSpace(_theString[i]))
                    return false;
            }

            return true;
        }

        public bool IsWhiteSpaceOnlyBeforeOnLine()
        {
            // Scans backward from the character before the cursor; e.g. "  x" at offset 2 sees two
            // spaces and returns true.
            for (int i = Math.Min(Offset, Length) - 1; i >= 0; i--)
            {
                if ((_theString[i] == '\r') || (_theString[i] == '\n'))
                    break;
                if (!char.IsWhiteSpace(_theString[i]))
                    return false;
            }

            return true;

        }

        public bool IsAtStartOfLine()
        {
            if (Offset == 0)
                return true;
            // PeekReverse restores the cursor, so this check does not move the reader.
            char c = PeekReverse();
            return c == '\n' || c == '\r';

        }
    }


}
