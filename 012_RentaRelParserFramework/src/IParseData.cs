/*
 * Describes a parse result: a settable AST root and parsed range, plus an error list with Add and
 * HasErrors for recording and testing errors.
 */
using System.Collections.Generic;

namespace RentaRel.ParserFramework
{
    public interface IParseData<TAstNodeType, TParseErrorType>
        where TAstNodeType : struct
        where TParseErrorType : struct
    {
        ASTNodeBase<TAstNodeType> AST { get; set; }
        List<ParseError<TParseErrorType>> Errors { get; }
        TextRange Range { get; set; }

        void Add(ParseError<TParseErrorType> error);
        bool HasErrors();
    }
}
