/*
 * An Exception subclass that adds no members; its four constructors only pass a message, an inner
 * exception or serialization data to the base Exception.
 */
using System;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBCustomCertStorage;
using SBPEM;
using SBX509Ext;
using SBRandom;
using SBRSA;
using SBConstants;
using SBSHA2;
using SBCryptoProv;
using SBMath;
using SBRDN;
using SBHashFunction;

namespace SBPKCS10
{
	public class EElCertificateRequestException : Exception
	{
        public EElCertificateRequestException() { }
        public EElCertificateRequestException(string message) : base(message) { }
        public EElCertificateRequestException(string message, Exception innerException) : base(message, innerException) { }
        protected EElCertificateRequestException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
	}
}
