/*
 * Holds X.509 constants and helpers on a shared static class. The constants cover certificate and
 * key-file format codes, bit flags, error codes with their messages, and CryptoAPI store
 * locations. PVK_DeriveKey and PVK_CheckKey work as a pair: the first makes an RC4 key from a
 * password and salt, and the second tests that key against the start of an encrypted PVK body.
 * ReadAlgorithmIdentifier turns a parsed ASN.1 AlgorithmIdentifier into a parameters object, and
 * uses StripLeadingZeroByte for the INTEGER values. OpenSystemStoreByName opens a Windows system
 * store for a chosen access scope.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security.Permissions;


using SBStrUtils;
using SBX509Ext;
namespace SBX509
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>The certificate's serial number as its INTEGER holds it (leading zeros kept).</summary>
		public static byte[] GetOriginalSerialNumber(TElX509Certificate Cert)
		{
			return SBUtils.__Global.CloneArray(Cert.SerialNumber);
		}

		/// <summary>
		/// Certificate container formats. cfUnknown is 0, so a zeroed value reads as "unknown".
		/// </summary>
		public const short cfUnknown = 0;
		public const short cfDER = 1;
		public const short cfPEM = 2;
		public const short cfPFX = 3; // PKCS #12
		public const short cfSPC = 4;
		/// <summary>
		/// Key-file format codes, kept apart from the cf* certificate codes even where the numbers
		/// match.
		/// </summary>
		public const short kffUnknown = 0;
		/// <summary>
		/// DER encoded
		/// </summary>
		public const short kffDER = 1;
		/// <summary>
		/// PEM encoded
		/// </summary>
		public const short kffPEM = 2;
		/// <summary>
		/// PKCS #12
		/// </summary>
		public const short kffPFX = 3;
		/// <summary>
		/// Private Key SPecification (PVK)
		/// </summary>
		public const short kffPVK = 4;
		/// <summary>
		/// .NET Public/Private key pair
		/// </summary>
		public const short kffNET = 5;
		/// <summary>
		/// invalid PVK file (possibly not PVK file at all);
		/// </summary>
		public const int SB_X509_ERROR_INVALID_PVK_FILE = 20481;
		/// <summary>
		/// incorrect PVK password (may also result if the file is corrupt)
		/// </summary>
		public const int SB_X509_ERROR_INVALID_PASSWORD = 20482;
		/// <summary>
		/// no private key stored in file/string
		/// </summary>
		public const int SB_X509_ERROR_NO_PRIVATE_KEY = 20483;
		/// <summary>
		/// unsupported algorithm
		/// </summary>
		public const int SB_X509_ERROR_UNSUPPORTED_ALGORITHM = 20484;
		/// <summary>
		/// invalid key or unsupported format
		/// </summary>
		public const int SB_X509_ERROR_INVALID_PRIVATE_KEY = 20485;
		/// <summary>
		/// internal unknown error
		/// </summary>
		public const int SB_X509_ERROR_INTERNAL_ERROR = 20486;
		/// <summary>
		/// the supplied buffer is too small
		/// </summary>
		public const int SB_X509_ERROR_BUFFER_TOO_SMALL = 20487;
		/// <summary>
		/// the certificate supplied doesn't exist
		/// </summary>
		public const int SB_X509_ERROR_NO_CERTIFICATE = 20488;
		/// <summary>
		/// Each BT_* value is a distinct bit, so several can be OR-ed together; for example 1|16 =
		/// 17.
		/// </summary>
		public const int BT_WINDOWS = 1;
		public const int BT_PKCS11 = 2;
		public const int BT_WAB = 4;
		public const int BT_OUTLOOK = 8;
		public const int BT_FILE = 16;
		/// <summary>
		/// Each vr* value is a distinct bit, so one result can report several problems; for example
		/// 8|32 = 40 means expired and unknown CA.
		/// </summary>
		public const short vrBadData = 1;
		public const short vrRevoked = 2;
		public const short vrNotYetValid = 4;
		public const short vrExpired = 8;
		public const short vrInvalidSignature = 16;
		public const short vrUnknownCA = 32;

		/// <summary>
		/// CryptoAPI system-store location flags. OpenSystemStoreByName picks one of them from
		/// TSBStorageAccessType.
		/// </summary>
		private const uint CERT_SYSTEM_STORE_CURRENT_USER = 0x10000;
		private const uint CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x20000;
		private const uint CERT_SYSTEM_STORE_CURRENT_SERVICE = 0x40000;
		private const uint CERT_SYSTEM_STORE_SERVICES = 0x50000;
		private const uint CERT_SYSTEM_STORE_USERS = 0x60000;
		private const uint CERT_SYSTEM_STORE_CURRENT_USER_GROUP_POLICY = 0x70000;
		private const uint CERT_SYSTEM_STORE_LOCAL_MACHINE_GROUP_POLICY = 0x80000;
		private const uint CERT_SYSTEM_STORE_LOCAL_MACHINE_ENTERPRISE = 0x90000;
		/// <summary>
		/// Combines X509_ASN_ENCODING (1) and PKCS_7_ASN_ENCODING (0x10000), the encoding argument
		/// passed to CertOpenStore.
		/// </summary>
		private const uint X509_PKCS7_ASN_ENCODING = 0x10001;
		
		// resource strings:
		#region Implementation: error message constants
        internal const string sInvalidPVKFormat = "Invalid file format (possibly not a PVK?)";
		internal const string sIncorrectPassphrase = "Incorrect password";
        internal const string sNotEnoughBufferSpace = "Not enough buffer space";
        internal const string SInvalidtbsCert = "Invalid certificate data";
        internal const string SPrivateKeyNotFound = "Private key not found";
        internal const string SInvalidPointer = "Invalid pointer";
        internal const string SInvalidRequestSignature = "Invalid request signature";
        internal const string SUnknownAlgorithm = "Unknown algorithm";
        internal const string SInternalError = "Internal Error. Please contact MivaZo support for details.";
        internal const string SNoCertificateFound = "No certificate found";
        internal const string SInvalidCertificate = "No X.509 certificate data found";
        internal const string SInvalidPrivateKey = "No private key found";
        internal const string SInvalidAlgorithmIdentifier = "Invalid algorithm identifier";
		internal const string SCertAlgorithmMismatch = "Certificate algorithm mismatch";
        internal const string SInvalidPublicKeyAlgorithm = "Invalid public key algorithm";
        internal const string SCertIsNotBeingGenerated = "Certificate is not being generated (use BeginGenerate() method)";
        #endregion
		/// <summary>
		/// The method derives a PVK key from a supplied password and salt.
		/// </summary>
		/// <param name="Password">Password</param>
		/// <param name="Salt">Salt</param>
		/// <param name="AWeakMethod">Indicates whether to use the weak derivation method.</param>
		/// <returns>Derived key</returns>
		public static byte[] PVK_DeriveKey(byte[] Password, byte[] Salt, bool AWeakMethod)
		{
			// The key material is the SHA-1 digest of Salt joined with Password. The salt goes
			// first, so swapping the arguments gives a different key.
			SBUtils.TMessageDigest160 FKeyHash = SBSHA.__Global.HashSHA1((byte[])((SBUtils.TBufferTypeConst)Salt + Password));
			byte[] Result = null;
			// The result is always 16 bytes, because BT_FILE is 16. The strong method copies the
			// first 16 of the 20 digest bytes.
			SBUtils.__Global.SetLength(ref Result, BT_FILE);
			if (AWeakMethod)
			{
				// The weak method keeps only 5 digest bytes and zeroes the other 11. For example,
				// a digest starting with AA BB CC DD EE gives AA BB CC DD EE followed by eleven 00
				// bytes.
				SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(FKeyHash) as Array, 0, Result as Array, 0, 5);
				SBUtils.__Global.ZeroMemory(Result as Array, 5, 11);
			}
			else
				SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(FKeyHash) as Array, 0, Result as Array, 0, Result.Length);

			return Result;
        }

		/// <summary>
		/// Turns a known SB_X509_ERROR_* code into an EX509Error that carries the matching message.
		/// Codes not listed here, including SB_X509_ERROR_NO_CERTIFICATE and 0, return without
		/// throwing.
		/// </summary>
		public static void RaiseX509Error(int ErrorCode)
		{
            switch (ErrorCode)
            {
                case SB_X509_ERROR_INVALID_PVK_FILE: 
                    throw new EX509Error(sInvalidPVKFormat, ErrorCode, 0);
                case SB_X509_ERROR_INVALID_PASSWORD:
                    throw new EX509Error(sIncorrectPassphrase, ErrorCode, 0);
                case SB_X509_ERROR_NO_PRIVATE_KEY:
                    throw new EX509Error(SPrivateKeyNotFound, ErrorCode, 0);
                case SB_X509_ERROR_UNSUPPORTED_ALGORITHM:
                    throw new EX509Error(SUnknownAlgorithm, ErrorCode, 0);
                case SB_X509_ERROR_INVALID_PRIVATE_KEY:
                    throw new EX509Error(SInvalidPrivateKey, ErrorCode, 0);
                case SB_X509_ERROR_INTERNAL_ERROR:
                    throw new EX509Error(SInternalError, ErrorCode, 0);
                case SB_X509_ERROR_BUFFER_TOO_SMALL:
                    throw new EX509Error(sNotEnoughBufferSpace, ErrorCode, 0);
            }
		}

        /// <summary>
        /// Reads an AlgorithmIdentifier SEQUENCE made of an OID and optional parameters. It builds
        /// the parameters object for that algorithm and stamps it with the algorithm number.
        /// EncParams is reset to null first, so on any exception, or for an algorithm with no
        /// matching case, the caller gets null.
        /// </summary>
        internal static void ReadAlgorithmIdentifier(SBASN1Tree.TElASN1ConstrainedTag Tag, ref TElEncryptionParameters EncParams)
        {
            byte[] Buffer = null;
            int i = 0, MGF = 0, SaltSize = 0, TrailerField = 0, MGFHashAlgorithm = 0, HashAlgorithm = 0;
            string sOutLblStr = "";
            EncParams = null;
            // The first field must be a primitive OID (tag 6). An empty SEQUENCE fails here before
            // any lookup.
            if ((Tag.Count < 1) || !Tag.GetField(0).CheckType(6, false))
                throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
            byte[] el1_ = ((SBASN1Tree.TElASN1SimpleTag)Tag.GetField(0)).Content;
            // A signature OID is read as its signature algorithm (SHA-256 with RSA is 8, not the
            // RSA key's 0); any other OID as a public-key algorithm.
            int j = SBConstants.__Global.GetSigAlgorithmByOID(el1_);
            // The signature lookup yields 32767 when the OID isn't a signature OID, and only then
            // is the public-key table tried.
            if (j == 32767)
                j = SBConstants.__Global.GetPKAlgorithmByOID(el1_);
            switch (j)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 7:
                case 8:
                case 9:
                case 10:
                case 13:
                    // For these algorithms a second field, when present, must be NULL (5) or
                    // INTEGER (2). Anything else there is rejected.
                    if (((Tag.Count >= 2) && !Tag.GetField(1).CheckType(5, false) && !Tag.GetField(1).CheckType(2, false)) && (Tag.Count != 1)) throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    EncParams = new TElRSAEncryptionParameters();
                    break;
                case 11: // RSAPSS
                    i = 0;
                    // At most OID plus one parameters field is allowed. A third field is rejected
                    // before any object is built.
                    if (Tag.Count > 2) throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    EncParams = new TElRSAPSSSignParameters();
                    if (Tag.Count == 2)
                    {
                        // Saving twice sizes the buffer: the first call with a null Buffer only
                        // sets i to the needed length, SetLength allocates it, and the second call
                        // writes the DER bytes.
                        Tag.GetField(1).SaveToBuffer(ref Buffer, ref i);
                        SBUtils.__Global.SetLength(ref Buffer, i);
                        Tag.GetField(1).SaveToBuffer(ref Buffer, ref i);
                        if (!SBPublicKeyCrypto.TElRSAKeyMaterial.ReadPSSParams(Buffer, 0, i, ref HashAlgorithm, ref SaltSize, ref MGF, ref MGFHashAlgorithm, ref TrailerField))
                            throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    }
                    else
                    {
                        // With no parameters field, these fixed defaults are stored in place of
                        // parsed RSASSA-PSS values.
                        SaltSize = 20; HashAlgorithm = 28929;
                        TrailerField = 1; MGF = 513;
                        MGFHashAlgorithm = 28929;
                    }
                    ((TElRSAPSSSignParameters)EncParams).FSaltSize = SaltSize;
                    ((TElRSAPSSSignParameters)EncParams).FHashAlgorithm = HashAlgorithm;
                    ((TElRSAPSSSignParameters)EncParams).FTrailerField = TrailerField;
                    ((TElRSAPSSSignParameters)EncParams).FMGF = MGF;
                    ((TElRSAPSSSignParameters)EncParams).FMGFHashAlgorithm = MGFHashAlgorithm;
                    break;
                // Any count other than 2 takes the default branch, so extra fields are not
                // rejected here. MGF is set to 513 in both branches.
                case 12: // RSAOAEP
                    i = 0;
                    if (Tag.Count == 2)
                    {
                        Tag.GetField(1).SaveToBuffer(ref Buffer, ref i);
                        SBUtils.__Global.SetLength(ref Buffer, i);
                        Tag.GetField(1).SaveToBuffer(ref Buffer, ref i);
                        EncParams = new TElRSAOAEPEncryptionParameters();
                        if (!SBPublicKeyCrypto.TElRSAKeyMaterial.ReadOAEPParams(Buffer, 0, i, ref HashAlgorithm, ref MGFHashAlgorithm, ref sOutLblStr))
                            throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    }
                    else
                    {
                        EncParams = new TElRSAOAEPEncryptionParameters();
                        HashAlgorithm = 28929;
                        sOutLblStr = ""; MGFHashAlgorithm = 28929;
                    }
                    ((TElRSAOAEPEncryptionParameters)EncParams).FHashAlgorithm = HashAlgorithm;
                    ((TElRSAOAEPEncryptionParameters)EncParams).FStrLabel = sOutLblStr;
                    ((TElRSAOAEPEncryptionParameters)EncParams).FMGFHashAlgorithm = MGFHashAlgorithm;
                    ((TElRSAOAEPEncryptionParameters)EncParams).FMGF = 513;
                    break;
                case 4:
                    // Parameters must be a constructed SEQUENCE (48) of exactly three INTEGERs,
                    // read in order as P, Q, G. When only the OID is present, no object is built,
                    // EncParams stays null, and FAlgorithm is never set.
                    if (Tag.Count == 2)
                    {
                        if (!(Tag.GetField(1).CheckType(48, true))
                            || (((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).Count != 3)
                            || !((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(0).CheckType(2, false)
                            || !((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(1).CheckType(2, false)
                            || !((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(2).CheckType(2, false))
                            throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                        EncParams = new TElDSAEncryptionParameters();
                        ((TElDSAEncryptionParameters)EncParams).P = StripLeadingZeroByte(((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(0)).Content);
                        ((TElDSAEncryptionParameters)EncParams).Q = StripLeadingZeroByte(((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(1)).Content);
                        ((TElDSAEncryptionParameters)EncParams).G = StripLeadingZeroByte(((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(2)).Content);
                    }
                    else
                        if (Tag.Count != 1)
                            throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    break;
                case 5:
                    // Accepts either the OID alone or the OID followed by NULL. In both cases an
                    // empty TElDSAEncryptionParameters is produced.
                    if (Tag.Count != 1)
                    {
                        if (!(Tag.Count == 2 && Tag.GetField(0).CheckType(6, false) && Tag.GetField(1).CheckType(5, false)))
                            throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                        EncParams = new TElDSAEncryptionParameters();
                    }
                    else
                        EncParams = new TElDSAEncryptionParameters();
                    break;
                case 6:
                    // The parameters SEQUENCE may hold more than three fields, but the first three
                    // must be INTEGERs. They are read as P, G, Q, an order that differs from the
                    // DSA case above.
                    if (!(Tag.Count == 2 && Tag.GetField(1).CheckType(48, true) && ((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).Count >= 3
                        && ((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(0).CheckType(2, false) && ((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(1).CheckType(2, false)
                        && ((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(2).CheckType(2, false)))
                        throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    EncParams = new TElDHEncryptionParameters();
                    ((TElDHEncryptionParameters)EncParams).P = StripLeadingZeroByte(((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(0)).Content);
                    ((TElDHEncryptionParameters)EncParams).G = StripLeadingZeroByte(((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(1)).Content);
                    ((TElDHEncryptionParameters)EncParams).Q = StripLeadingZeroByte(((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(1)).GetField(2)).Content);
                    break;
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                    // ECDSA signatures carry no parameters.
                    EncParams = new TElECEncryptionParameters();
                    break;
                case 21:
                    // An EC key names its curve (namedCurve OID); explicit curves aren't read.
                    if ((Tag.Count != 2) || !Tag.GetField(1).CheckType(6, false))
                        throw new SBX509Ext.EElCertificateException(SInvalidAlgorithmIdentifier);
                    EncParams = new TElECEncryptionParameters();
                    ((TElECEncryptionParameters)EncParams).FCurveOID = ((SBASN1Tree.TElASN1SimpleTag)Tag.GetField(1)).Content;
                    break;
                // Unrecognised algorithm numbers leave EncParams null, and the line below then
                // skips the stamp.
                default:
                    break;
            }
            // j holds whichever lookup matched, so a signature OID keeps its signature number even
            // when a key-parameters class is used.
            if (EncParams != null) EncParams.FAlgorithm = j;
        }

		/// <summary>
		/// Check result value of pvk key correctness after decryption by specified key        
		/// </summary>
		internal static bool PVK_CheckKey(byte[] Key, byte[] InBuffer, int InStartIndex, ref byte[] OutBuffer, int OutStartIndex, ref SBRC4.TRC4Context Context)
		{
			// initialize context
			SBRC4.__Global.Initialize(ref Context, Key);
    		byte[] TestBuffer = null;
            SBUtils.__Global.SetLength(ref TestBuffer, 4);
			// move encoded data into buffer for decoding
			SBUtils.__Global.Move(InBuffer, InStartIndex, TestBuffer, 0, 4);
            // Only the first 4 encrypted bytes are decrypted. Context is passed by ref, so the
            // caller receives the RC4 state as it stands after those bytes.
            SBRC4.__Global.Decrypt(ref Context, TestBuffer, ref TestBuffer, 4);
            // The 4 decrypted bytes are read as an Int32 in machine byte order and compared with a
            // fixed expected value. A wrong key almost never produces it.
            bool Result = BitConverter.ToInt32(TestBuffer, 0) == 843141970;
			// OutBuffer is written only on a match, so a failed test leaves it untouched.
			if (Result)
                // move decoded data to output buffer
				SBUtils.__Global.Move(TestBuffer, 0, OutBuffer, OutStartIndex, 4);
			return Result;
		}

        // Private routines
        private static byte[] StripLeadingZeroByte(byte[] IntBuf)
        {
            byte[] Result = null;
            // Removes a single leading zero, the sign-padding byte of a DER INTEGER. For example
            // 00 80 01 becomes 80 01, but 00 00 80 only loses its first 00. Input with no leading
            // zero is cloned unchanged.
            if (IntBuf != null && IntBuf.Length > 0 && IntBuf[0] == 0)
            {
                SBUtils.__Global.SetLength(ref Result, IntBuf.Length - 1);
                SBUtils.__Global.Move(IntBuf, 1, Result, 0, Result.Length);
            }
            else
                Result = SBUtils.__Global.CloneBuffer(IntBuf);
            return Result;
        }

        /// <summary>
        /// Opens a Windows certificate store by name within the scope chosen by Access. It tries
        /// CertOpenStore with the "System" provider first and falls back to CertOpenSystemStore.
        /// </summary>
        internal static IntPtr OpenSystemStoreByName(string Name, SBWinCertStorage.TSBStorageAccessType Access)
        {
            uint dwFlags;
            switch (Access)
            {
                case SBWinCertStorage.TSBStorageAccessType.atCurrentService: dwFlags = CERT_SYSTEM_STORE_CURRENT_SERVICE; break;
                case SBWinCertStorage.TSBStorageAccessType.atCurrentUser: dwFlags = CERT_SYSTEM_STORE_CURRENT_USER; break;
                case SBWinCertStorage.TSBStorageAccessType.atCurrentUserGroupPolicy: dwFlags = CERT_SYSTEM_STORE_CURRENT_USER_GROUP_POLICY; break;
                case SBWinCertStorage.TSBStorageAccessType.atLocalMachine: dwFlags = CERT_SYSTEM_STORE_LOCAL_MACHINE; break;
                case SBWinCertStorage.TSBStorageAccessType.atLocalMachineEnterprise: dwFlags = CERT_SYSTEM_STORE_LOCAL_MACHINE_ENTERPRISE; break;
                case SBWinCertStorage.TSBStorageAccessType.atLocalMachineGroupPolicy: dwFlags = CERT_SYSTEM_STORE_LOCAL_MACHINE_GROUP_POLICY; break;
                case SBWinCertStorage.TSBStorageAccessType.atServices: dwFlags = CERT_SYSTEM_STORE_SERVICES; break;
                case SBWinCertStorage.TSBStorageAccessType.atUsers: dwFlags = CERT_SYSTEM_STORE_USERS; break;
                // Access values with no mapping pass 0 as the location flags.
                default: dwFlags = 0;
                    break;
            }
            // The name is marshalled as UTF-16 in COM task memory, and the finally block frees it
            // whether or not CertOpenStore throws.
            IntPtr p2 = Marshal.StringToCoTaskMemUni(Name);
            IntPtr Result;
            try
            {
                Result = SBWinCrypt.__Global.CertOpenStore("System", X509_PKCS7_ASN_ENCODING, 0, dwFlags, p2);
            }
            finally
            {
                Marshal.FreeCoTaskMem(p2);
            }
            // A zero handle from CertOpenStore triggers the CertOpenSystemStore fallback, which
            // ignores Access.
            if (Result == IntPtr.Zero)
                Result = SBWinCrypt.__Global.CertOpenSystemStore(0, Name);
            return Result;
        }

    }
    /// <summary>
    /// Adds no members of its own. Inheriting from __Global makes every constant and helper above
    /// reachable through Unit as well.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit
		: __Global
	{
	}
}
