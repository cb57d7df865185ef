/*
 * Holds numeric result codes for public key requests, running from success at 0 to unsupported
 * attribute at 9, plus a 16384 buffer size and a name-value attribute record with a mandatory
 * flag.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SBSSHPubKeyCommon
{
	public class __Global
	{
		public const int SSH_PUBLICKEY_SUCCESS               = 0;
		public const int SSH_PUBLICKEY_ACCESS_DENIED         = 1;
		public const int SSH_PUBLICKEY_STORAGE_EXCEEDED      = 2;
		public const int SSH_PUBLICKEY_VERSION_NOT_SUPPORTED = 3;
		public const int SSH_PUBLICKEY_KEY_NOT_FOUND         = 4;
		public const int SSH_PUBLICKEY_KEY_NOT_SUPPORTED     = 5;
		public const int SSH_PUBLICKEY_KEY_ALREADY_PRESENT   = 6;
		public const int SSH_PUBLICKEY_GENERAL_FAILURE       = 7;
		public const int SSH_PUBLICKEY_REQUEST_NOT_SUPPORTED = 8;
		public const int SSH_PUBLICKEY_ATTRIBUTE_NOT_SUPPORTED = 9;

		public const int BUFFER_SIZE = 16384;
	}

	/// <summary>
	/// Unit inherits the constants, so code can also reach them as Unit.BUFFER_SIZE.
	/// </summary>
	public class Unit : __Global
	{
	}

	internal class TPubKeyAttr
	{
		protected internal String FName;
		protected internal String FValue;
		protected internal bool FMandatory;
	}
}
