/*
 * Defines two exception types for the PDF core: one for parse failures and one for type failures.
 * Both derive from EElPDFError and add no fields or behaviour of their own. Every constructor
 * passes its arguments unchanged, and in the same order, to the base constructor with the matching
 * signature, so all message building and error-code storage happen in EElPDFError. The two classes
 * have identical constructor sets, so a catch clause can tell the two failure kinds apart by type
 * alone and still handle both through the shared base.
 */
using System;

using SBUtils;
using SBConstants;

namespace SBPDFCore
{
    /// <summary>
    /// Raised for parse failures. A catch for EElPDFError also catches this type, so a handler that
    /// wants parse errors on their own must place this catch before the base one.
    /// </summary>
    public class EElPDFParseError : EElPDFError
    {
        /// <summary>
        /// The first five overloads take a supplementary error code after the main code, then a
        /// format string and one or two string or integer parameters.
        /// </summary>
        public EElPDFParseError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFParseError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFParseError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        /// <summary>
        /// The two single-parameter overloads with a supplementary code differ only in whether the
        /// parameter is an integer or a string; C# picks between them by the argument's static
        /// type.
        /// </summary>
        public EElPDFParseError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }

        public EElPDFParseError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }

        /// <summary>
        /// From here on the overloads omit the supplementary code and accept up to four parameters.
        /// Only the combinations declared below exist, so a call with three strings, for example,
        /// has no matching overload.
        /// </summary>
        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

        /// <summary>
        /// The two-parameter forms cover all four orderings of string and integer.
        /// </summary>
        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }

        public EElPDFParseError(int AErrorCode,
            string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }

        /// <summary>
        /// The bool flag goes to the base unchanged, and the base decides what it does to the
        /// message text.
        /// </summary>
        public EElPDFParseError(int AErrorCode,
            string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) { }

        /// <summary>
        /// Hands the causing exception to the base together with the code and message, for wrapping
        /// a lower-level failure under a parse error code.
        /// </summary>
        public EElPDFParseError(int AErrorCode,
            string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException) { }

        /// <summary>
        /// Takes a plain message with both codes and no format parameters.
        /// </summary>
        public EElPDFParseError(int AErrorCode,
            int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage) { }

        public EElPDFParseError(int AErrorCode,
            string AMessage)
            : base(AErrorCode, AMessage) { }

        /// <summary>
        /// Message-only form; no error code is supplied at this level.
        /// </summary>
        public EElPDFParseError(string AMessage)
            : base(AMessage) { }
    }

    /// <summary>
    /// Raised for type failures. Its constructor list mirrors EElPDFParseError overload for
    /// overload, so a throw site can switch between the two types without changing its arguments.
    /// </summary>
    public class EElPDFTypeError : EElPDFError
    {
        public EElPDFTypeError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }

        public EElPDFTypeError(int AErrorCode, int ASupplErrorCode,
            string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }

        /// <summary>
        /// The widest overload accepts four integer parameters and no supplementary code.
        /// </summary>
        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }

        /// <summary>
        /// Passes the flag through unchanged, as the parse error class does.
        /// </summary>
        public EElPDFTypeError(int AErrorCode,
            string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException) { }

        public EElPDFTypeError(int AErrorCode,
            int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage) { }

        public EElPDFTypeError(int AErrorCode,
            string AMessage)
            : base(AErrorCode, AMessage) { }

        /// <summary>
        /// Message-only constructor with no error code.
        /// </summary>
        public EElPDFTypeError(string AMessage)
            : base(AMessage) { }
    }


}
