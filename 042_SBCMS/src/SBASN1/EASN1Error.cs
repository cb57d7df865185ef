/*
 * Declares the exception type for ASN.1 errors, with the usual message, inner-exception and
 * serialization constructors, each passed straight to Exception.
 */
using System;
using System.Runtime.Serialization;
namespace SBASN1 {
	public class EASN1Error : Exception {
		public EASN1Error() {
		}

		public EASN1Error(string message) : base(message) {
		}

		public EASN1Error(string message, Exception innerException) : base(message, innerException) {
		}

		protected EASN1Error(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
