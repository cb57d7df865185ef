/*
 * Declares a public exception type for certificate request code. It adds no state of its own and
 * passes each constructor's arguments on to Exception.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using SBUtils;

namespace SBPKCS10 {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCertificateRequestException : Exception
    {
        public EElCertificateRequestException() { }
        public EElCertificateRequestException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public EElCertificateRequestException(string message, Exception innerException) : base(message,innerException) { }
        protected EElCertificateRequestException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
