/*
 * Declares the offset-only counterpart of the position range: start and end offsets, containment,
 * bordering and overlap tests, and normalisation. Length and AbsoluteLength are separate members,
 * and CompareTo lets ranges be ordered.
 */
namespace RentaRel.ParserFramework
{


    public interface ITextRange
    {
        int EndOffset { get; }
        bool IsNormalised { get; }
        int StartOffset { get; }

        int AbsoluteLength();
        bool BordersOn(TextRange value);
        bool BordersOn(int offset);

        TextRange Clone();
        int CompareTo(TextRange value);
        bool Contains(int offset);
        bool Equals(TextRange value);
        int FirstOffset();
        bool IntersectsWith(TextRange value);
        bool IntersectsWith(int value);
        bool IsZeroLength();
        int LastOffset();
        int Length();
        void Normalise();
        TextRange Normalised();
        bool OverlapsWith(TextRange value);
        string ToString();
    }
}
