/*
 * Declares a cursor over a string with a settable offset and line. Read and Peek look forward,
 * their Reverse forms look backward, and ReadTo or ReadReverseTo scan for a character. Push, Pop
 * and PopAll manage a stack that HasStackEntries reports on.
 */
namespace RentaRel.ParserFramework
{

    public interface ITextReader
    {
        int Length { get; }
        int Line { get; set; }
        int Offset { get; set; }
        string Text { get; }

        char Current();
        bool HasStackEntries();
        bool IsAtEnd();
        bool IsAtStart();
        bool IsAtStartOfLine();
        bool IsWhiteSpaceOnlyAfterOnLine();
        bool IsWhiteSpaceOnlyBeforeOnLine();
        char Peek();
        char Peek(int count);
        char PeekReverse();
        char PeekReverse(int v);
        bool Pop();
        bool PopAll();
        void Push();
        char Read();
        char ReadReverse();
        bool ReadReverseTo(char value);
        bool ReadReverseTo(char value, int offset);
        bool ReadTo(char value);
        bool ReadTo(char value, int offset);
        string SubString(int offset, int length);

    }



}
