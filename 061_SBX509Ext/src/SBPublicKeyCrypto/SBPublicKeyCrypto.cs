/*
 * Defines the exception types for public-key operations. EElPublicKeyCryptoError forwards each
 * constructor to ESecureBlackboxError. EElPublicKeyCryptoAsyncError derives from it, so a handler
 * for the base type also catches asynchronous errors.
 */
using SBUtils;
using SBConstants;
using SBTypes;
using SBSymmetricCrypto;
using SBASN1;
using SBMath;
using SBAlgorithmIdentifier;
using SBRSA;
using SBDSA;
using SBElgamal;
using SBPublicKeyCrypto;
using SBX509;
using SBCertValidator;
using System.Net.Sockets;

namespace SBPublicKeyCrypto
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    public partial class EElPublicKeyCryptoError : ESecureBlackboxError
    {
		public EElPublicKeyCryptoError() : base()
		{
		}

		public EElPublicKeyCryptoError(string Message, System.Exception InnerException) : base(Message, InnerException)
		{
		}

		public EElPublicKeyCryptoError(string Message) : base(Message)
		{
		}
		
		/// <summary>
		/// Fake defaults to 0 and is passed to the base unchanged along with the code.
		/// </summary>
		public EElPublicKeyCryptoError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		/// <summary>
		/// Takes the code first and the message second, the reverse of the three-argument form.
		/// </summary>
		public EElPublicKeyCryptoError(int ErrorCode, string Message) : base(ErrorCode, Message)
		{
		}
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    public class EElPublicKeyCryptoAsyncError : EElPublicKeyCryptoError
    {
		/// <summary>
		/// Offers only the message form and the message-with-code form.
		/// </summary>
		public EElPublicKeyCryptoAsyncError(string Message) : base(Message)
		{
		}
		
		public EElPublicKeyCryptoAsyncError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
    }
}
