/*
 * Defines an exception type for namespace errors in the DOM, with no fields or logic beyond its
 * constructors. Each of the nineteen constructors forwards every argument, unchanged and in order,
 * to the SBXMLDefs.EElXMLError constructor with the same shape. Which overload runs depends only
 * on the count and the int or string types of the arguments at the throw site.
 */
using System;

namespace SBXMLCore {
    /// <summary>
    /// Deriving from SBXMLDefs.EElXMLError lets existing handlers for that base catch namespace
    /// errors without change, while a separate catch can still single them out.
    /// </summary>
    public class EXMLDOMNamespace : SBXMLDefs.EElXMLError {
        /// <summary>
        /// The first five overloads carry a supplementary error code as the second argument,
        /// followed by a format and one or two parameters.
        /// </summary>
        public EXMLDOMNamespace(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
        }
        
        /// <summary>
        /// From here on, overloads drop the supplementary code; these are the only ones taking
        /// three or four parameters, ordered as the format expects them.
        /// </summary>
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {
        }
        
        /// <summary>
        /// The boolean is passed straight through, and the base class alone decides what it does to
        /// the message.
        /// </summary>
        public EXMLDOMNamespace(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
        }
        
        /// <summary>
        /// Use this overload to chain a caught exception; it takes a plain message rather than a
        /// format with parameters.
        /// </summary>
        public EXMLDOMNamespace(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
        }
        
        public EXMLDOMNamespace(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {
        }
        
        /// <summary>
        /// Message only, with no error code, for errors that have no assigned number.
        /// </summary>
        public EXMLDOMNamespace(string AMessage) : base(AMessage) {
        }
    }
}
