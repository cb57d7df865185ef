/*
 * Declares a timestamp callback type, a checksum state record and two static default values.
 */
using System;
using SBConstants;
using SBUtils;
using SBX509;

namespace SBAuthenticode
{
	/// <summary>
	/// A handler gets the request bytes and passes back the reply and the success flag through the
	/// ref parameters.
	/// </summary>
	public delegate void TSBAuthenticodeTimestampNeeded(Object Sender, Byte[] Request, ref Byte[] Reply, ref Boolean Succeeded);

	public struct TChecksumContext
	{
		internal UInt32 Current;	// : Cardinal;
		internal UInt16 Buffer;	// : Word;
		internal Boolean BufferInUse;	// : Boolean;
	}
}

namespace SBAuthenticode
{
	internal static class TSBAuthenticodeDigestEncryptionAlgorithm
	{
		public static Int16 Default = 0;
	}
}

namespace SBPKCS11Common
{
	internal static class SB_CK_MECHANISM_INFO_PTR
	{
		public static SBPKCS11Common.TPKCS11MechanismInfo Empty;
	}
}
