/*
 * A span of integer offsets whose ends may be stored in reverse order; an end of -1 marks an open
 * range that stands only for its start. Queries that need order call Push, which swaps reversed
 * ends for the length of the call, and Pop, which restores them, so the stored order survives.
 * Normalise makes the swap permanent, after which Push and Pop do nothing. Unlike
 * TextPositionRange, Union takes the smallest start and the largest end.
 */
using System;
using System.Linq;

namespace RentaRel.ParserFramework
{
    public class TextRange : ITextRange
    {
        /// <summary>
        /// A single saved slot used by Push and Pop, so Push calls cannot be nested.
        /// </summary>
        private int _originalStartOffset;

        private int _originalEndOffset;

        protected void Push()
        {
            if (IsNormalised)
                return;
            _originalStartOffset = StartOffset;
            _originalEndOffset = EndOffset;
            if (StartOffset > EndOffset)
            {
                int temp = EndOffset;
                EndOffset = StartOffset;
                StartOffset = temp;
            }

        }

        protected void Pop()
        {
            if (IsNormalised)
                return;
            StartOffset = _originalStartOffset;
            EndOffset = _originalEndOffset;
        }

        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }

        public bool IsNormalised { get; private set; }
        public int AbsoluteLength()
        {
            // e.g. a stored (15,10) gives 5, while Length gives -5.
            if (EndOffset == -1)
                return 0;

            Push();
            try
            {
                return EndOffset - StartOffset;   
            }
            finally
            {
                Pop();
            }

        }

        public int FirstOffset()
        {
            // The -1 marker is not treated specially here, so (5,-1) gives -1 as first offset.
            return StartOffset < EndOffset ? StartOffset : EndOffset;
        }

        public bool IsZeroLength()
        {
            return AbsoluteLength() == 0;
        }

        public int LastOffset()
        {
            return StartOffset > EndOffset ? StartOffset : EndOffset;
        }

        public int Length()
        {
            if(EndOffset == -1 )
                return 0;
            return EndOffset - StartOffset;
        }


        public bool BordersOn(TextRange value)
        {
            // Compares stored ends without reordering.
            return (value.StartOffset == EndOffset || value.EndOffset == StartOffset);
        }

        public bool BordersOn(int offset)
        {
            return (EndOffset == offset || StartOffset == offset);
        }

        public TextRange Clone()
        {
            return new TextRange(StartOffset, EndOffset);
        }

        public int CompareTo(TextRange value)
        {
            // Like TextPosition.CompareTo, 1 means value starts later; e.g. this (10,20) against
            // value (30,25), normalised to (25,30), gives 1.
            TextRange other = value.IsNormalised ? value : value.Normalised() ;
            try
            {
                Push();
                if (other.StartOffset == StartOffset)
                    return 0;
                return other.StartOffset > StartOffset ? 1 : -1;
            }
            finally
            {
                Pop();
            }
        }

        public bool Contains(int offset)
        {
            // Checked before Push, which would otherwise swap the start with the -1 marker.
            if (EndOffset == -1)
                return offset == StartOffset;
            try
            {
                Push();
                if (EndOffset != -1)
                    return ((offset >= StartOffset) && (offset <= EndOffset));
                return offset == StartOffset;
            }
            finally
            {
                Pop();
            }

        }

        public bool Equals(TextRange value)
        {
            // Matches when the ends agree in either order.
            return ((value.StartOffset == StartOffset) && (value.EndOffset == EndOffset)
                || (value.StartOffset == EndOffset) && (value.EndOffset == StartOffset));
        }


        public bool IntersectsWith(TextRange value)
        {
            return Contains(value.FirstOffset()) || value.Contains(FirstOffset());
        }

        public bool IntersectsWith(int value)
        {
            return Contains(value);
        }

        public bool OverlapsWith(TextRange value)
        {
            return IntersectsWith(value);
        }

        public void Normalise()
        {
            if (StartOffset > EndOffset)
            {
                int temp = EndOffset;
                EndOffset = StartOffset;
                StartOffset = temp;
            }
            IsNormalised = true;
        }

        /// <summary>
        /// Returns an ordered copy and leaves this range unchanged; the copy's IsNormalised is
        /// still false.
        /// </summary>
        public TextRange Normalised()
        {
            try
            {
                Push();
                return new TextRange(StartOffset, EndOffset);
            }
            finally
            {
                Pop();
            }
        }

        /// <summary>
        /// (-1,-1) is the empty range.
        /// </summary>
        public TextRange()
            : this(-1,-1)
        {
        }

        public TextRange(int startoffset, int endoffset)
        {
            StartOffset = startoffset;
            EndOffset = endoffset;
            IsNormalised = false;
        }

        /// <summary>
        /// An open range standing only for its start offset.
        /// </summary>
        public TextRange(int startoffset)
            : this(startoffset, -1)
        {
        }

        public static TextRange FromSpan(int startoffset, int length)
        {
            // e.g. FromSpan(4,3) gives (4,7).
            return new TextRange(startoffset, startoffset + length);
        }

        public static TextRange Union(TextRange value1, TextRange value2)
        {
            TextRange temp = value1.IsNormalised ? value1 : value1.Normalised();
            TextRange temp2 = value2.IsNormalised ? value2 : value2.Normalised();
            // e.g. (5,8) and a stored (12,10) give (5,12).
            return new TextRange(Math.Min(temp.StartOffset, temp2.StartOffset), Math.Max(temp.EndOffset, temp2.EndOffset));
        }

        public override string ToString()
        {
            return $"({StartOffset},{EndOffset})";
        }
    }
}
