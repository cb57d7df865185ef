/*
 * A record of one parse error: its message, error kind and source range, all set once through the
 * constructors. Both constructors chain to the parameterless one, which rejects an error type that
 * is not an enum.
 */
using System;

namespace RentaRel.ParserFramework
{
    public class ParseError<TParseErrorType> where TParseErrorType : struct
    {
        public ParseError()
        {
            if (!typeof(TParseErrorType).IsEnum)
            {
                throw new ArgumentException("TParseErrorType must be an enumerated type");
            }
        }

        public ParseError(string description, TextPositionRange range, TParseErrorType errorType)
            : this()
        {
            Description = description;
            // The given range is stored as is, so it is shared with the caller, whose changes to
            // its positions show here.
            TextPositionRange = range;
            ErrorType = errorType;
        }


        public ParseError(string description, TextPosition startPosition, TextPosition endPosition, TParseErrorType errorType)
            : this()
        {
            Description = description;
            // Built through the TextPositionRange constructor, which stores clones of both
            // positions.
            TextPositionRange = new TextPositionRange(startPosition, endPosition);
            ErrorType = errorType;
        }

        public TextPositionRange TextPositionRange { get; private set; }

        public TParseErrorType ErrorType { get; private set; }

        public string Description { get; private set; }
    }

}
