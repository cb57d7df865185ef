/*
 * Declares a token of a caller-chosen kind: its TokenIndex, its span as offsets and as line and
 * character positions, and text forms for its value and for display.
 */
namespace RentaRel.ParserFramework
{
    public interface IToken<TTokenKind>
    {
        bool IsKind(TTokenKind tokenKind);

        int StartIndex { get; }
        int EndIndex { get; }
        int TokenIndex { get; }
        int Length { get; }
        TTokenKind TokenKind { get; }
        string TokenString { get; }
        int LineIndex { get; }
        int CharIndex { get; }
        ITextPositionRange TextPositionRange { get; }
        string Value { get; }
        string ToDisplayString { get; }
        string ToString();

        TextPosition StartPosition { get; }
        TextPosition EndPosition { get; }
    }

}
