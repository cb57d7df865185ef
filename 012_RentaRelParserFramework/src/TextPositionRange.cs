/*
 * A range between two TextPositions that may be stored in either order. Normalise swaps them so
 * that start comes first by line and column, and most queries work on a normalised clone, so the
 * stored order is kept. Length and Contains(int) use the positions' Offsets, while
 * Contains(TextPosition), BordersOn and Equals compare line and column only. An end offset of -1
 * marks an open range that matches only its start offset.
 */
using System;

namespace RentaRel.ParserFramework
{
    public class TextPositionRange : ITextPositionRange
    {
        public TextPosition StartPosition { get; set; }
        public TextPosition EndPosition { get; set; }


        /// <summary>
        /// Set only by Normalise; the constructors and Clone start it as false.
        /// </summary>
        public bool IsNormalised { get; private set; }

        public TextPositionRange NormalisedTextPositionRange()
        {
            var result = Clone();
            result.Normalise();
            return result;
        }

        public bool IsEmpty()
        {
            return StartPosition.IsEmpty() && EndPosition.IsEmpty();
        }


        public bool IsZeroLength()
        {
            // Compares line and column only, not offsets.
            return (StartPosition.Line == EndPosition.Line) && (StartPosition.Character == EndPosition.Character);
        }

        public int Lines()
        {
            return Math.Abs(StartPosition.Line - EndPosition.Line);
        }

        public int Length()
        {
            // Example: stored start offset 20 and end 12, with the end on an earlier line,
            // normalise to 12 and 20 and give 8.
            TextPositionRange normalisedRange = IsNormalised ? this : NormalisedTextPositionRange();
            return normalisedRange.EndPosition.Offset - normalisedRange.StartPosition.Offset;
        }

        private void Swap()
        {
            TextPosition temp = EndPosition;
            EndPosition = StartPosition;
            StartPosition = temp;
        }

        public void Normalise()
        {
            if (!IsNormalised)
            {
                // On the same line the columns decide the order; otherwise the lines do.
                if (StartPosition.Line == EndPosition.Line)
                {
                    if (StartPosition.Character > EndPosition.Character)
                    {
                        Swap();
                    }
                }
                else if (StartPosition.Line > EndPosition.Line)
                {
                    Swap();
                }
                IsNormalised = true;
            }
        }

        public bool Contains(int offset)
        {
            TextPositionRange normalisedRange = IsNormalised ? this : NormalisedTextPositionRange();
            // e.g. a range from 10 to 15 contains both 10 and 15; with end offset -1 only the
            // start offset matches.
            if (normalisedRange.EndPosition.Offset != -1)
                return ((offset >= normalisedRange.StartPosition.Offset) && (offset <= normalisedRange.EndPosition.Offset));
            return offset == normalisedRange.StartPosition.Offset;
        }

        public TextPositionRange(TextPosition start, TextPosition end)
        {
            // a text range may be constructed with new TextPosition objects. This ensures that new TextPosition objects dont get stored in the TextPositionRange
            StartPosition = start.Clone();
            EndPosition = end.Clone();
            IsNormalised = false;
        }

        public TextPositionRange(TextPosition start)
            : this(start, start)
        {
            
        }

        public TextPositionRange(int startOffset, int startLine, int startChar, int endOffset, int endLine, int endChar)
        {
            StartPosition = new TextPosition(startOffset, startLine, startChar);
            EndPosition = new TextPosition(endOffset, endLine, endChar);
            IsNormalised = false;
        }

        public static TextPositionRange Union(TextPositionRange range1, TextPositionRange range2)
        {
            // The start of range1 and the end of range2 are used without comparing them, so the
            // argument order matters: pass the earlier range first.
            TextPositionRange temp = range1.IsNormalised ? range1 : range1.NormalisedTextPositionRange();
            TextPositionRange temp2 = range2.IsNormalised ? range2 : range2.NormalisedTextPositionRange();
            return new TextPositionRange(temp.StartPosition, temp2.EndPosition);

        }

        public TextPosition FirstPosition()
        {
            return TextPosition.First(StartPosition, EndPosition);
        }

        public TextPosition LastPosition()
        {
            return TextPosition.Last(StartPosition, EndPosition);
        }

        /// <summary>
        /// Both ends are inclusive, compared by line and character.
        /// </summary>
        public bool Contains(TextPosition textPosition)
        {
            // First.CompareTo(p) >= 0 means p is at or after the first position, and
            // Last.CompareTo(p) <= 0 means p is at or before the last.
            return FirstPosition().CompareTo(textPosition) >= 0 && LastPosition().CompareTo(textPosition) <= 0;
        }

        public bool Contains(TextPositionRange textPositionRange)
        {
            // True only when both ends of the other range fall inside this one.
            return Contains(textPositionRange.FirstPosition()) && Contains(textPositionRange.LastPosition());
        }

        /// <summary>
        /// Ranges are equal when their ends match in either order.
        /// </summary>
        public bool Equals(TextPositionRange value)
        {
            return (value.StartPosition.Equals(StartPosition) && value.EndPosition.Equals(EndPosition))
                || (value.StartPosition.Equals(EndPosition) && value.EndPosition.Equals(StartPosition));
        }

        /// <summary>
        /// One range ends where the other starts, whatever order each is stored in.
        /// </summary>
        public bool BordersOn(TextPositionRange textPositionRange)
        {
            return textPositionRange.FirstPosition().Equals(LastPosition()) || textPositionRange.LastPosition().Equals(FirstPosition());
        }

        public bool BordersOn(TextPosition textPosition)
        {
            // Compares the stored ends, whichever order they are in, by line and column.
            return EndPosition.Equals(textPosition) || StartPosition.Equals(textPosition);
        }

        public bool IntersectsWith(TextPosition textPosition)
        {
            return Contains(textPosition);
        }

        public bool IntersectsWith(TextPositionRange textPositionRange)
        {
            // One range's first position lies inside the other, which covers partial overlap,
            // nesting and touching ends.
            return Contains(textPositionRange.FirstPosition()) || textPositionRange.Contains(FirstPosition());
        }

        public bool OverlapsWith(TextPositionRange textPositionRange)
        {
            return IntersectsWith(textPositionRange);
        }

        public TextPositionRange Clone()
        {
            // The positions are cloned again by the constructor; the clone is unnormalised, which
            // NormalisedTextPositionRange relies on before calling Normalise.
            return new TextPositionRange(StartPosition.Clone(), EndPosition.Clone());
        }
    }
}
