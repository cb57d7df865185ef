/*
 * Exception for certificate errors. It adds nothing to System.Exception, and each of its four
 * constructors passes its arguments straight to the matching base constructor.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBMD;
using SBMath;
using SBRSA;
using SBConstants;
using SBStrUtils;
using SBRDN;
using SBAlgorithmIdentifier;
using SBX509;
using SBASN1Tree;
using SBASN1;
using SBPEM;
using SBStringList;
using SBDSA;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class EElCertificateException : System.Exception
	{

#region Constructors

		public EElCertificateException() {}

        public EElCertificateException(string message) : base(message) {}

        public EElCertificateException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// Lets the exception be rebuilt from serialized data; there are no extra fields to
        /// restore.
        /// </summary>
        protected EElCertificateException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
#endregion

    }
}
