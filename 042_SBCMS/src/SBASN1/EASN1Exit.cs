/*
 * Declares an internal exception type for the ASN.1 code. It adds nothing beyond Exception and
 * offers its four usual constructors.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace SBASN1 {

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class EASN1Exit : Exception
    {
        public EASN1Exit() { }
        public EASN1Exit(string message) : base(message) { }
        public EASN1Exit(string message, Exception innerException) : base(message,innerException) { }
        /// <summary>
        /// Rebuilds an instance during deserialization.
        /// </summary>
        protected EASN1Exit(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
