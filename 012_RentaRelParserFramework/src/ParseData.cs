/*
 * Holds the result of one parse: the tree root, the range of offsets consumed and the collected
 * errors. The error list is created in the constructor, and both Add and Errors create it again if
 * it is ever null.
 */
using System;
using System.Collections.Generic;

namespace RentaRel.ParserFramework
{
    public class ParseData<TAstNodeType, TParseErrorType> : IParseData<TAstNodeType, TParseErrorType> 
        where TAstNodeType : struct
        where TParseErrorType : struct
    {
        public ParseData()
        {
            if (!typeof(TAstNodeType).IsEnum)
            {
                throw new ArgumentException("TAstNodeType must be an enumerated type");
            }
            if (!typeof(TParseErrorType).IsEnum)
            {
                throw new ArgumentException("TParseErrorType must be an enumerated type");
            }
            _errors = new List<ParseError<TParseErrorType>>();

        }


        private void CreateList()
        {
            // This class never sets _errors to null after construction, so this is only a guard.
            if (_errors == null)
                _errors = new List<ParseError<TParseErrorType>>();
        }

        private List<ParseError<TParseErrorType>> _errors;

        public void Add(ParseError<TParseErrorType> error)
        {
            CreateList();
            _errors.Add(error);
        }

        public TextRange Range { get; set; }

        public ASTNodeBase<TAstNodeType> AST { get; set; }

        /// <summary>
        /// Returns the live list, so errors added through it also count in HasErrors.
        /// </summary>
        public List<ParseError<TParseErrorType>> Errors
        {
            get
            {
                CreateList();
                return _errors;
            }
        }

        public bool HasErrors()
        {
            // A null list makes the lifted comparison false, not an exception.
            return _errors?.Count > 0;
        }

        
    }
}
