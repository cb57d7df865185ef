/*
 * Holds the OTP layer's shared constants: plain error message texts with no format placeholders,
 * an algorithm id base with ids for the HMAC-based and time-based variants, and a list of three
 * algorithm ids for the time-based variant.
 */
using System;
using SBHashFunction;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBX509;
using SBTSPCommon;
using SBASN1Tree;
using SBASN1;
using SBSHA2;
using SBPublicKeyCrypto;

namespace SBOTPCommon
{
	public static class __Global
	{
		
		public const string SB_OTP_ERROR_NOT_SUPPORTED_ALGORITHM = @"Algorithm is not supported";
		public const string SB_OTP_ERROR_KEY_EMPTY = @"Key secret is not set";
		public const string SB_OTP_ERROR_NO_PASSWORD_LENGTH = @"Password length is not set";
		public const string SB_OTP_ERROR_DATA_TOO_LONG = @"Hashed data is too long";
		public const string SB_OTP_ERROR_DATA_EMPTY = @"Hashed data is empty";
		public const string SB_OTP_ERROR_COUNTER_INCORRECT = @"Counter value is incorrect";
		public const string SB_OTP_NO_USER_STORAGE = @"User storage is not set";
		public const string SB_OTP_EMPTY_USER_STORAGE = @"User storage is empty";
		public const string SB_OTP_NO_FIND_USER = @"User is not found in storage";
		public const string SB_OTP_NOT_IMPLEMENTED = @"Not implemented";
		public const string SB_OTP_INVALID_TYPE_CAST = @"Invalid type cast";
		/// <summary>
		/// The two variant ids are this base plus 1 and plus 2, but they are typed short while the
		/// base is int.
		/// </summary>
		public const int SB_ALGORITHM_OTP_BASE = 0x7700;
		public const short SB_ALGORITHM_OTP_HMAC_BASED = 0x7701;
		public const short SB_ALGORITHM_OTP_TIME_BASED = 0x7702;
		/// <summary>
		/// readonly fixes only the array reference, not its three elements.
		/// </summary>
		public static readonly int[] SB_TOTP_SUPPORTED_ALGORITHMS = { 
			0x7301, 0x7303, 0x7305
		};
	}
}
