/*
 * Declares two byte-backed choices between binary and Base64 encoding, one for RSA and one for
 * DSA.
 */
using System.Security.Cryptography;
using SecureBlackbox.System;
using SBUtils;
using SBX509;
using SBRDN;
using SBASN1;
using SBASN1Tree;
using SBRSA;
using SBWinCertStorage;

namespace SBPublicKeyCrypto
{
	public enum TSBRSAPublicKeyCryptoEncoding : byte
	{
		rsapkeBinary, 
		rsapkeBase64, 
	}
	
	public enum TSBDSAPublicKeyCryptoEncoding : byte
	{
		dsapkeBinary, 
		dsapkeBase64, 
	}
}
