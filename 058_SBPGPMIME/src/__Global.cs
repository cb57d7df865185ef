/*
 * Defines integer codes for PGP/MIME message types and for message and key errors, and makes the
 * static constructors of two message part handler classes run on demand.
 */
using System.Runtime.CompilerServices;
namespace SBPGPMIME
{
	public class __Global
	{
		public const int pmtUnknown = 1;
		public const int pmtSigned = 2;
		public const int pmtEncrypted = 4;
		public const int pmtSignedEncrypted = 8;
		/// <summary>
		/// Each error code is a power of two between its First and Last bounds, so each one sets a
		/// single bit.
		/// </summary>
		public const int pmeFirst = 1;
		public const int pmeUnknown = 1;
		public const int pmePGPPartNotFound = 2;
		public const int pmeInvalidSignature = 4;
		public const int pmeUnverifiableSignature = 8;
		public const int pmeRecipientKeyNotFound = 16;
		public const int pmeSenderKeyNotFound = 32;
		public const int pmeNoRecipients = 64;
		public const int pmeNoSigners = 128;
		public const int pmeActionNotSelected = 256;
		public const int pmeLast = 256;
		public const int pkeFirst = 1;
		public const int pkeUnknown = 1;
		public const int pkeKeysPartNotFound = 2;
		public const int pkeNoPublicKeys = 4;
		public const int pkeLast = 4;
		/// <summary>
		/// Runs each handler's static constructor now rather than at first use; repeat calls do not
		/// run it again.
		/// </summary>
		public static void Initialize()
		{
			RuntimeHelpers.RunClassConstructor(typeof(SBPGPMIME.TElMessagePartHandlerPGPMime).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBPGPMIME.TElMessagePartHandlerPGPKeys).TypeHandle);
		}
	}
}
