/*
 * Declares a range between two TextPositions, with tests for containment, bordering, intersection
 * and overlap against another range, a position or a raw offset, plus length, line count and
 * normalisation. Normalise returns nothing, while NormalisedTextPositionRange and Clone hand back
 * TextPositionRange values.
 */
using System.Diagnostics.Contracts;


namespace RentaRel.ParserFramework
{
    public interface ITextPositionRange
    {
        TextPosition EndPosition { get; set; }
        bool IsNormalised { get; }
        TextPosition StartPosition { get; set; }

        bool BordersOn(TextPositionRange textPositionRange);
        bool BordersOn(TextPosition textPosition);
        TextPositionRange Clone();
        bool Contains(TextPositionRange textPositionRange);
        bool Contains(TextPosition textPosition);
        bool Contains(int offset);
        bool Equals(TextPositionRange value);
        TextPosition FirstPosition();
        bool IntersectsWith(TextPositionRange textPositionRange);
        bool IntersectsWith(TextPosition textPosition);
        bool IsEmpty();
        bool IsZeroLength();
        TextPosition LastPosition();
        int Length();
        int Lines();
        void Normalise();
        TextPositionRange NormalisedTextPositionRange();
        bool OverlapsWith(TextPositionRange textPositionRange);
    }
}
