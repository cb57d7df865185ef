/*
 * Defines an exception type for invalid DOM access that adds no state or behaviour of its own.
 * Each of its nineteen constructors hands its arguments, in the same order, to the matching
 * constructor of SBXMLDefs.EElXMLError. The overloads differ only in what they carry: an optional
 * supplementary error code, a message or message format, up to four int or string parameters, a
 * flag, or an inner exception. The compiler therefore picks one by the argument types at the throw
 * site.
 */
using System;

namespace SBXMLCore {
    /// <summary>
    /// Because this type derives from SBXMLDefs.EElXMLError, a catch for that base also catches it,
    /// so a handler meant only for access errors must come before one for the base.
    /// </summary>
    public class EXMLDOMInvalidAccess : SBXMLDefs.EElXMLError {
        /// <summary>
        /// Overloads taking ASupplErrorCode pass it second, right after the error code; they accept
        /// at most two format parameters.
        /// </summary>
        public EXMLDOMInvalidAccess(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
        }

        /// <summary>
        /// Three or four format parameters are only accepted by overloads without a supplementary
        /// code, so a caller needing both must fold one value into the message.
        /// </summary>
        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {
        }

        /// <summary>
        /// The flag is forwarded unchanged; its effect on the message is decided entirely by the
        /// base class.
        /// </summary>
        public EXMLDOMInvalidAccess(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
        }

        /// <summary>
        /// The inner exception is passed to the base together with the code and message, with no
        /// formatting parameters.
        /// </summary>
        public EXMLDOMInvalidAccess(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
        }

        public EXMLDOMInvalidAccess(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {
        }

        /// <summary>
        /// This is the only overload that takes no error code at all.
        /// </summary>
        public EXMLDOMInvalidAccess(string AMessage) : base(AMessage) {
        }
    }
}
