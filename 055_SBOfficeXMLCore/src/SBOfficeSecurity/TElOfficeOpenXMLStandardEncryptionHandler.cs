/*
 * Encrypts and decrypts an Open XML package with a password, using AES in ECB mode, and reads and
 * writes the encryption-info record that goes with it. GenerateEncryptionKey turns the password
 * and salt into a key. It caches that key in FEncryptionKey until the password or algorithm
 * changes. When writing, SaveToStream or EncryptStream calls GenerateEncryptionInfo on first use
 * to create the salt and the encrypted verifier. When reading, LoadFromStream fills the same
 * fields and IsPasswordValid checks them before DecryptStream runs. The encrypted package is an
 * 8-byte plaintext length followed by the ciphertext.
 */
using SBOffice;
using SBOfficeCommon;
using SBUtils;
using System;
using System.ComponentModel;
using System.IO;

namespace SBOfficeSecurity {
	/// <summary>
	/// One instance holds the state for one document: salt, verifier, cached key and password-check
	/// result, all kept in the fields below.
	/// </summary>
	[ToolboxItem(true)]
	public class TElOfficeOpenXMLStandardEncryptionHandler : TElOfficeOpenXMLCustomEncryptionHandler {
		
		/// <summary>
		/// Accepted values are 28677, 28678 and 28679, which the code pairs with 128-, 192- and
		/// 256-bit keys and the names AES-128/192/256.
		/// </summary>
		private int FEncryptionAlgorithm;
		/// <summary>
		/// An empty salt means no encryption info exists yet; several methods use this emptiness
		/// test to decide whether to generate info or to reject the call.
		/// </summary>
		private byte[] FSalt;
		private byte[] FEncryptedVerifier;
		private byte[] FEncryptedVerifierHash;
		/// <summary>
		/// Holds the digest length before it is rounded up to the cipher block size, so
		/// IsPasswordValid knows how many decrypted bytes to compare.
		/// </summary>
		private int FVerifierHashSize;
		/// <summary>
		/// Cached derived key; an empty array means it must be derived again from FPassword and
		/// FSalt.
		/// </summary>
		private byte[] FEncryptionKey;
		private string FPassword;
		/// <summary>
		/// FPasswordValid is meaningful only while FPasswordChecked is true; SetPassword and Reset
		/// clear the flag to force a new check.
		/// </summary>
		private bool FPasswordValid;
		private bool FPasswordChecked;
		
		/// <summary>
		/// Creates a new random salt and a random 16-byte verifier. It stores the verifier
		/// encrypted, along with its digest encrypted under the same key. The verifier and digest
		/// are encrypted with AES in ECB mode (MS-OFFCRYPTO standard encryption), as is the package.
		/// </summary>
		private void GenerateEncryptionInfo()
		{
			TElOfficeOpenXMLStandardEncryptionHandler _this = this;
			SBSymmetricCrypto.TElAESSymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			SBHashFunction.TElHashFunction Hash = null;
			byte[] B = null;
			byte[] hash = null;
			try 
			{
				// Both the salt and the plain verifier are 16 random bytes; LoadFromStream also
				// demands a 16-byte salt, so saved and loaded info stay alike.
				SBUtils.__Global.SetLength(ref FSalt, 16);
				SBUtils.__Global.SetLength(ref B, 16);
				SBRandom.__Global.SBRndGenerate(ref FSalt, 0 < FSalt.Length ? FSalt.Length : 0);
				SBRandom.__Global.SBRndGenerate(ref B, 0 < B.Length ? B.Length : 0);
				Hash = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
				try 
				{
					Hash.Update(B, 0, 0 < B.Length ? B.Length : 0);
					hash = Hash.Finish();
				}
				finally
				{
					object tmpHash = Hash;
					SBUtils.__Global.FreeAndNil(ref tmpHash);
					Hash = (SBHashFunction.TElHashFunction)tmpHash;
				}
				// Records the unrounded digest length now, because the line that pads hash to the
				// block size changes hash.Length.
				_this.FVerifierHashSize = hash == null ? 0 : hash.Length;
				KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(FCryptoProviderManager, null);
				Crypto = new SBSymmetricCrypto.TElAESSymmetricCrypto(FEncryptionAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, null);
				try 
				{
					// The key is derived from the salt created just above, so this must run after
					// the salt is filled.
					KeyMaterial.Key = _this.GenerateEncryptionKey();
					Crypto.KeyMaterial = KeyMaterial;
					Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
					// Both EncryptUpdate calls share one initialized encryption context, and with
					// no padding each input must be a whole number of blocks.
					Crypto.InitializeEncryption();
					SBUtils.__Global.SetLength(ref FEncryptedVerifier, 0 < B.Length ? B.Length : 0);
					
					int outLen = 0 < FEncryptedVerifier.Length ? FEncryptedVerifier.Length : 0;
					Crypto.EncryptUpdate(B, 0, 0 < B.Length ? B.Length : 0, ref FEncryptedVerifier, 0, ref outLen);
					// Rounds the digest length up to a multiple of the block size. For example, a
					// 20-byte digest with 16-byte blocks gives ((20-1)/16+1)*16 = 32.
					SBUtils.__Global.SetLength(ref hash, (((hash == null ? 0 : hash.Length) - 1) / Crypto.BlockSize + 1) * Crypto.BlockSize);
					SBUtils.__Global.SetLength(ref FEncryptedVerifierHash, 0 < hash.Length ? hash.Length : 0);
					
					outLen = 0 < FEncryptedVerifierHash.Length ? FEncryptedVerifierHash.Length : 0;
					Crypto.EncryptUpdate(hash, 0, 0 < hash.Length ? hash.Length : 0, ref FEncryptedVerifierHash, 0, ref outLen);
				}
				finally
				{
					object tmpCrypto = Crypto;
					SBUtils.__Global.FreeAndNil(ref tmpCrypto);
					Crypto = (SBSymmetricCrypto.TElAESSymmetricCrypto)tmpCrypto;
					object tempKeyMaterial = KeyMaterial;
					SBUtils.__Global.FreeAndNil(ref tempKeyMaterial);
					KeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tempKeyMaterial;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref B);
				SBUtils.__Global.ReleaseArray(ref hash);
			}
		}
		private byte[] GenerateEncryptionKey()
		{
			// Returns the cached key without rehashing; callers that change the password or
			// algorithm empty FEncryptionKey to make this branch fail.
			if (FEncryptionKey != null && 0 < FEncryptionKey.Length) {
				return FEncryptionKey;
			}
			SBHashFunction.TElHashFunction Hash = null;
			byte[] h = null;
			byte[] x1 = null;
			byte[] x2 = null;
			byte[] padding = null;
			try 
			{
				Hash = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
				Hash.Update(FSalt, 0, FSalt == null ? 0 : FSalt.Length);
				// The password enters the hash as UTF-16 little-endian bytes, after the salt.
				padding = System.Text.Encoding.Unicode.GetBytes(FPassword);
				Hash.Update(padding, 0, 0 < padding.Length ? padding.Length : 0);
				// The buffer is shrunk to 4 bytes and reused to hold the iteration counter written
				// by UInt32ToBuffer.
				SBUtils.__Global.SetLength(ref padding, 4);
				h = Hash.Finish();
				// i becomes 50000 after the increment below, so the loop hashes
				// counter-then-previous-digest for counters 0 through 49999, which is 50000
				// rounds.
				uint i = 50000 - 1;
				uint incVar = 0;
				if (incVar <= i) {
					i++;
					do {
						Hash.Reset();
						SBOfficeBinaryCore.__Global.UInt32ToBuffer(ref padding, 0, incVar);
						Hash.Update(padding, 0, 0 < padding.Length ? padding.Length : 0);
						Hash.Update(h);
						h = Hash.Finish();
						incVar++;
					}
					while (incVar != i);
				}
				// A final round hashes the digest followed by a block number of zero.
				Hash.Reset();
				incVar = 0;
				Hash.Update(h, 0, 0 < h.Length ? h.Length : 0);
				SBOfficeBinaryCore.__Global.UInt32ToBuffer(ref padding, 0, incVar);
				Hash.Update(padding, 0, 0 < padding.Length ? padding.Length : 0);
				h = Hash.Finish();
				// Builds a 64-byte block filled with 0x36 and XORs the digest into its first
				// bytes; x1 is the hash of that block.
				SBUtils.__Global.SetLength(ref padding, 64);
				SBUtils.__Global.FillChar(padding, 64, (Byte)(0x36), 0);
				if (h != null) {
					for (int i2 = 0; i2 < h.Length; i2++) {
						padding[i2] = (Byte)(h[i2] ^ 0x36);
					}
				}
				Hash.Reset();
				Hash.Update(padding, 0, 0 < padding.Length ? padding.Length : 0);
				x1 = Hash.Finish();
				// Repeats the same step with 0x5c to get x2; the key is the first bytes of x1
				// concatenated with x2.
				SBUtils.__Global.FillChar(padding, 64, (Byte)(0x5c), 0);
				if (h != null) {
					for (int i3 = 0; i3 < h.Length; i3++) {
						padding[i3] = (Byte)(h[i3] ^ 0x5c);
					}
				}
				Hash.Reset();
				Hash.Update(padding, 0, 0 < padding.Length ? padding.Length : 0);
				x2 = Hash.Finish();
				byte[] retval = SBUtils.__Global.SBConcatArrays(x1, x2);
				// Truncates to the key length: 16 bytes for 28677, 24 for 28678, and 32 for
				// anything else.
				if (FEncryptionAlgorithm == 28677) {
					SBUtils.__Global.SetLength(ref retval, 128 / 8);
				}
				else if (FEncryptionAlgorithm == 28678) {
					SBUtils.__Global.SetLength(ref retval, 192 / 8);
				}
				else {
					SBUtils.__Global.SetLength(ref retval, 256 / 8);
				}
				FEncryptionKey = retval;
				return retval;
			}
			finally
			{
				object tmpHash = Hash;
				SBUtils.__Global.FreeAndNil(ref tmpHash);
				Hash = (SBHashFunction.TElHashFunction)tmpHash;
				SBUtils.__Global.ReleaseArray(ref padding);
				SBUtils.__Global.ReleaseArray(ref h);
				SBUtils.__Global.ReleaseArray(ref x1);
				SBUtils.__Global.ReleaseArray(ref x2);
			}
		}
		
		private void SetEncryptionAlgorithm(int Value)
		{
			// Once a salt exists, the verifier was encrypted under the current algorithm, so a
			// change here is refused.
			if (FSalt != null && 0 < FSalt.Length) {
				throw new EElOfficeSecurityError(733463, "Cannot modify encryption handler properties (document already encrypted)");
			}
			if (Value != 28677 && Value != 28678 && Value != 28679) {
				throw new EElOfficeSecurityError(733441, "Unsupported algorithm ({0})", Value);
			}
			FEncryptionAlgorithm = Value;
			// Clears the cached key so the next GenerateEncryptionKey call derives a key of the
			// new length.
			SBUtils.__Global.SetLength(ref FEncryptionKey, 0);
		}
		
		private void SetPassword(string Value)
		{
			// Accepts 1 to 255 characters; a null value counts as length 0 and is rejected.
			if ((Value == null ? 0 : Value.Length) <= 0) {
				throw new EElOfficeSecurityError(733466, "Password is too short");
			}
			if ((Value == null ? 0 : Value.Length) > 255) {
				throw new EElOfficeSecurityError(733467, "Password is too long");
			}
			FPassword = Value;
			// A new password invalidates both the cached check result and the cached key.
			FPasswordChecked = false;
			SBUtils.__Global.SetLength(ref FEncryptionKey, 0);
		}
		protected internal override bool IsEncryptionVersionSupported(TSBOfficeVersion Version, TSBOfficeDocumentFormat DocumentFormat)
		{
			// Accepts only Open XML with version 3.2 or 4.2; GetEncryptionVersionInfo writes 3.2.
			return DocumentFormat == TSBOfficeDocumentFormat.OpenXML && (Version.Major == 3 || Version.Major == 4) && Version.Minor == 2;
		}
		protected internal override TElOfficeCustomSecurityHandler NewInstance()
		{
			return new TElOfficeOpenXMLStandardEncryptionHandler();
		}
		protected internal override void LoadFromStream(Stream Stream)
		{
			SBOfficeBinaryCore.TElOfficeEncryptionInfoV2 Info = new SBOfficeBinaryCore.TElOfficeEncryptionInfoV2();
			try 
			{
				// Set before parsing so the reader knows how many encrypted verifier-hash bytes to
				// expect.
				Info.EncryptionVerifier.ExpectedEncryptedVerifierHashSize = 256 / 8;
				Info.LoadFromStream(Stream);
				// Both the outer flags and the header flags must have exactly the bits 36 set
				// within mask 44; either mismatch fails the load.
				if ((Info.EncryptionHeaderFlags & 44) != 36) {
					throw new EElOfficeSecurityError(733446, "Invalid EncryptionHeader flags");
				}
				if ((Info.EncryptionHeader.Flags & 44) != 36) {
					throw new EElOfficeSecurityError(733446, "Invalid EncryptionHeader flags");
				}
				// Maps the stored AlgID to this handler's algorithm value. This is the inverse of
				// the mapping in SaveToStream.
				if (Info.EncryptionHeader.AlgID == 26126) {
					FEncryptionAlgorithm = 28677;
				}
				else if (Info.EncryptionHeader.AlgID == 26127) {
					FEncryptionAlgorithm = 28678;
				}
				else if (Info.EncryptionHeader.AlgID == 26128) {
					FEncryptionAlgorithm = 28679;
				}
				else {
					throw new EElOfficeSecurityError(733447, "Invalid encryption algorithm");
				}
				if (Info.EncryptionHeader.AlgIDHash != 32772) {
					throw new EElOfficeSecurityError(733448, "Invalid hash algorithm");
				}
				// The declared key size must agree with the algorithm, for example 192 bits for
				// 28678.
				if (FEncryptionAlgorithm == 28677 && Info.EncryptionHeader.KeySize != 128 || FEncryptionAlgorithm == 28678 && Info.EncryptionHeader.KeySize != 192 || FEncryptionAlgorithm == 28679 && Info.EncryptionHeader.KeySize != 256) {
					throw new EElOfficeSecurityError(733449, "Invalid encryption algorithm key size");
				}
				if ((Info.EncryptionVerifier.Salt == null ? 0 : Info.EncryptionVerifier.Salt.Length) != 128 / 8) {
					throw new EElOfficeSecurityError(733450, "Invalid EncryptionVerifier salt size");
				}
				// Takes the verifier data from the stream, and afterwards IsPasswordValid can
				// check a password against it.
				FSalt = Info.EncryptionVerifier.Salt;
				FEncryptedVerifier = Info.EncryptionVerifier.EncryptedVerifier;
				FEncryptedVerifierHash = Info.EncryptionVerifier.EncryptedVerifierHash;
				FVerifierHashSize = (int)(Info.EncryptionVerifier.VerifierHashSize);
			}
			finally
			{
				object tmpInfo = Info;
				SBUtils.__Global.FreeAndNil(ref tmpInfo);
				Info = (SBOfficeBinaryCore.TElOfficeEncryptionInfoV2)tmpInfo;
			}
		}
		protected internal override void SaveToStream(Stream Stream)
		{
			TElOfficeOpenXMLStandardEncryptionHandler _this = this;
			// Encryption info is created lazily, and only once; if EncryptStream already generated
			// it, the same salt and verifier are saved.
			if (FSalt == null ? true : 0 == FSalt.Length) {
				_this.GenerateEncryptionInfo();
			}
			SBOfficeBinaryCore.TElOfficeEncryptionInfoV2 Info = new SBOfficeBinaryCore.TElOfficeEncryptionInfoV2();
			try 
			{
				// Writes the same flag value that LoadFromStream requires, so saved info passes
				// its own checks.
				Info.EncryptionHeaderFlags = 36;
				Info.EncryptionHeader.Flags = 36;
				if (FEncryptionAlgorithm == 28677) {
					Info.EncryptionHeader.AlgID = 26126;
				}
				else if (FEncryptionAlgorithm == 28678) {
					Info.EncryptionHeader.AlgID = 26127;
				}
				else if (FEncryptionAlgorithm == 28679) {
					Info.EncryptionHeader.AlgID = 26128;
				}
				else {
					// Reached when the algorithm was never set, for example when it is still 0
					// from the constructor.
					throw new EElOfficeSecurityError(733441, "Unsupported algorithm ({0})", FEncryptionAlgorithm);
				}
				Info.EncryptionHeader.AlgIDHash = 32772;
				if (FEncryptionAlgorithm == 28677) {
					Info.EncryptionHeader.KeySize = 128;
				}
				else if (FEncryptionAlgorithm == 28678) {
					Info.EncryptionHeader.KeySize = 192;
				}
				else {
					Info.EncryptionHeader.KeySize = 256;
				}
				Info.EncryptionHeader.ProviderType = 24;
				Info.EncryptionHeader.CSPName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
				Info.EncryptionVerifier.Salt = FSalt;
				Info.EncryptionVerifier.EncryptedVerifier = FEncryptedVerifier;
				Info.EncryptionVerifier.EncryptedVerifierHash = FEncryptedVerifierHash;
				// Writes the unrounded digest length, while EncryptedVerifierHash holds the
				// block-padded ciphertext.
				Info.EncryptionVerifier.VerifierHashSize = (uint)FVerifierHashSize;
				Info.SaveToStream(Stream);
			}
			finally
			{
				object tmpInfo = Info;
				SBUtils.__Global.FreeAndNil(ref tmpInfo);
				Info = (SBOfficeBinaryCore.TElOfficeEncryptionInfoV2)tmpInfo;
			}
		}
		protected internal override TSBOfficeVersion GetEncryptionVersionInfo()
		{
			TSBOfficeVersion Version = new TSBOfficeVersion();
			Version.Major = 3;
			Version.Minor = 2;
			return Version;
		}
		protected internal override void WriteEncryptionTransformInfo(Stream Stream)
		{
			SBOfficeBinaryCore.TElOfficeEncryptionTransformInfo TransformInfo = new SBOfficeBinaryCore.TElOfficeEncryptionTransformInfo();
			try 
			{
				// Any value other than 28677 or 28678 is written as AES-256, like the key-length
				// choice in GenerateEncryptionKey.
				if (FEncryptionAlgorithm == 28677) {
					TransformInfo.EncryptionName = "AES-128";
				}
				else if (FEncryptionAlgorithm == 28678) {
					TransformInfo.EncryptionName = "AES-192";
				}
				else {
					TransformInfo.EncryptionName = "AES-256";
				}
				// The block size 16 matches AES; CipherMode 0 is written as given.
				TransformInfo.EncryptionBlockSize = 16;
				TransformInfo.CipherMode = 0;
				TransformInfo.SaveToStream(Stream);
			}
			finally
			{
				object tmpTransformInfo = TransformInfo;
				SBUtils.__Global.FreeAndNil(ref tmpTransformInfo);
				TransformInfo = (SBOfficeBinaryCore.TElOfficeEncryptionTransformInfo)tmpTransformInfo;
			}
		}
		protected internal override void DecryptStream(Stream Source, Stream Dest)
		{
			TElOfficeOpenXMLStandardEncryptionHandler _this = this;
			SBSymmetricCrypto.TElAESSymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			byte[] c = null;
			// Fails before reading anything if the password does not decrypt the verifier
			// correctly; this also throws if no info was loaded.
			if (_this.IsPasswordValid() == false) {
				throw new EElOfficeSecurityError(733444, "Invalid password");
			}
			try 
			{
				SBUtils.__Global.SetLength(ref c, 8);
				// The package starts with an 8-byte plaintext length; fewer bytes means the stream
				// is truncated.
				if (Source.Read(c, 0, 8) != 8) {
					throw new EElOfficeSecurityError(733461, "Failed to read data size from EncryptedPackage");
				}
				long size = SBOfficeBinaryCore.__Global.BufferToInt64(c, 0);
				// The declared length cannot exceed the bytes left after the prefix, because
				// ciphertext is never shorter than its plaintext.
				if (Source.Length - Source.Position < size) {
					throw new EElOfficeSecurityError(733445, "Invalid EncryptedPackage stream size value");
				}
				KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(FCryptoProviderManager, null);
				Crypto = new SBSymmetricCrypto.TElAESSymmetricCrypto(FEncryptionAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, null);
				try 
				{
					KeyMaterial.Key = _this.GenerateEncryptionKey();
					Crypto.KeyMaterial = KeyMaterial;
					Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
					// Decrypts the rest of Source with no padding removal; the block-padding bytes
					// are trimmed by the length step below.
					Crypto.Decrypt(Source, Dest, 0);
				}
				finally
				{
					object tmpCrypto = Crypto;
					SBUtils.__Global.FreeAndNil(ref tmpCrypto);
					Crypto = (SBSymmetricCrypto.TElAESSymmetricCrypto)tmpCrypto;
					object tempKeyMaterial = KeyMaterial;
					SBUtils.__Global.FreeAndNil(ref tempKeyMaterial);
					KeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tempKeyMaterial;
				}
				// Trims the output to the declared length. For example, a size of 100 with 112
				// decrypted bytes keeps 100; Position is moved first so it never sits past the new
				// end.
				if (Dest.Position > size) {
					Dest.Position = size;
				}
				Dest.SetLength(size);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref c);
			}
		}
		protected internal override void EncryptStream(Stream Source, Stream Dest)
		{
			TElOfficeOpenXMLStandardEncryptionHandler _this = this;
			SBSymmetricCrypto.TElAESSymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			long size = 0;
			byte[] c = null;
			// Generates the salt, verifier and key on first use so that SaveToStream later writes
			// info matching this ciphertext.
			if (FSalt == null ? true : 0 == FSalt.Length) {
				_this.GenerateEncryptionInfo();
			}
			try 
			{
				// Only the bytes from the current position onward are encrypted, and their count
				// is written first as the 8-byte length prefix.
				size = Source.Length - Source.Position;
				SBUtils.__Global.SetLength(ref c, 8);
				SBOfficeBinaryCore.__Global.Int64ToBuffer(ref c, 0, size);
				Dest.Write(c, 0, 8);
				KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(FCryptoProviderManager, null);
				Crypto = new SBSymmetricCrypto.TElAESSymmetricCrypto(FEncryptionAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, null);
				try 
				{
					KeyMaterial.Key = _this.GenerateEncryptionKey();
					Crypto.KeyMaterial = KeyMaterial;
					Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
					// PKCS7 padding is used only when the length is not a block multiple. For
					// example, 100 bytes gives 100 % 16 = 4, so 12 padding bytes make 112;
					// DecryptStream later cuts back to the prefix length.
					if (size % Crypto.BlockSize > 0) {
						Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS7;
					}
					Crypto.Encrypt(Source, Dest);
				}
				finally
				{
					object tmpCrypto = Crypto;
					SBUtils.__Global.FreeAndNil(ref tmpCrypto);
					Crypto = (SBSymmetricCrypto.TElAESSymmetricCrypto)tmpCrypto;
					object tempKeyMaterial = KeyMaterial;
					SBUtils.__Global.FreeAndNil(ref tempKeyMaterial);
					KeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tempKeyMaterial;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref c);
			}
		}
		
		public TElOfficeOpenXMLStandardEncryptionHandler(TSBComponentBase Owner)
			: base(Owner)
		{
			// Starts with algorithm 0, which SaveToStream rejects until EncryptionAlgorithm or
			// Reset sets a value; Reset uses 28679.
			FEncryptionAlgorithm = 0;
			FSalt = SBUtils.__Global.EmptyArray();
			FEncryptedVerifier = SBUtils.__Global.EmptyArray();
			FEncryptedVerifierHash = SBUtils.__Global.EmptyArray();
			FVerifierHashSize = 0;
			FEncryptionKey = SBUtils.__Global.EmptyArray();
			FPassword = "";
			FPasswordValid = false;
			FPasswordChecked = false;
		}
		
		public TElOfficeOpenXMLStandardEncryptionHandler()
			: this((TSBComponentBase)null)
		{
		}
		public override void Destroy()
		{
			// Releases the salt, verifier and key buffers and the password before the base
			// destructor runs.
			SBUtils.__Global.ReleaseArray(ref FSalt);
			SBUtils.__Global.ReleaseArray(ref FEncryptedVerifier);
			SBUtils.__Global.ReleaseArray(ref FEncryptedVerifierHash);
			SBUtils.__Global.ReleaseArray(ref FEncryptionKey, true);
			SBUtils.__Global.ReleaseString(ref FPassword, true);
			base.Destroy();
		}
		public override string GetName()
		{
			return "Open XML Standard Encryption";
		}
		public override void Reset()
		{
			// Resets to the 28679 algorithm and empties every derived value, so the next save or
			// encryption generates fresh info.
			FEncryptionAlgorithm = 28679;
			FVerifierHashSize = 0;
			FPassword = "";
			FPasswordChecked = false;
			SBUtils.__Global.SetLength(ref FSalt, 0);
			SBUtils.__Global.SetLength(ref FEncryptedVerifier, 0);
			SBUtils.__Global.SetLength(ref FEncryptedVerifierHash, 0);
			SBUtils.__Global.SetLength(ref FEncryptionKey, 0);
		}
		public bool IsPasswordValid()
		{
			TElOfficeOpenXMLStandardEncryptionHandler _this = this;
			// The encryption info must be present first, from LoadFromStream or from generation,
			// or there is nothing to check against.
			if ((FSalt == null ? 0 : FSalt.Length) == 0) {
				throw new EElOfficeSecurityError(733196, "Document is not encrypted");
			}
			SBSymmetricCrypto.TElAESSymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			byte[] Verifier = null;
			byte[] VerifierHash = null;
			SBHashFunction.TElHashFunction Hash = null;
			byte[] hash = null;
			bool retval = false;
			// Returns the cached result; it stays valid until SetPassword or Reset clears
			// FPasswordChecked.
			if (FPasswordChecked) {
				return FPasswordValid;
			}
			try 
			{
				KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(FCryptoProviderManager, null);
				Crypto = new SBSymmetricCrypto.TElAESSymmetricCrypto(FEncryptionAlgorithm, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, null);
				try 
				{
					KeyMaterial.Key = _this.GenerateEncryptionKey();
					Crypto.KeyMaterial = KeyMaterial;
					Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
					// One decryption context decrypts the verifier and then the verifier hash,
					// reversing the two EncryptUpdate calls in GenerateEncryptionInfo.
					Crypto.InitializeDecryption();
					SBUtils.__Global.SetLength(ref Verifier, FEncryptedVerifier == null ? 0 : FEncryptedVerifier.Length);
					
					int outLen = Verifier == null ? 0 : Verifier.Length;
					Crypto.DecryptUpdate(FEncryptedVerifier, 0, FEncryptedVerifier == null ? 0 : FEncryptedVerifier.Length, ref Verifier, 0, ref outLen);
					SBUtils.__Global.SetLength(ref VerifierHash, FEncryptedVerifierHash == null ? 0 : FEncryptedVerifierHash.Length);
					
					outLen = VerifierHash == null ? 0 : VerifierHash.Length;
					Crypto.DecryptUpdate(FEncryptedVerifierHash, 0, FEncryptedVerifierHash == null ? 0 : FEncryptedVerifierHash.Length, ref VerifierHash, 0, ref outLen);
				}
				finally
				{
					object tmpCrypto = Crypto;
					SBUtils.__Global.FreeAndNil(ref tmpCrypto);
					Crypto = (SBSymmetricCrypto.TElAESSymmetricCrypto)tmpCrypto;
					object tempKeyMaterial = KeyMaterial;
					SBUtils.__Global.FreeAndNil(ref tempKeyMaterial);
					KeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tempKeyMaterial;
				}
				// Rehashes the decrypted verifier to get the value the stored hash should contain.
				Hash = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
				try 
				{
					Hash.Update(Verifier, 0, Verifier == null ? 0 : Verifier.Length);
					hash = Hash.Finish();
				}
				finally
				{
					object tmpHash = Hash;
					SBUtils.__Global.FreeAndNil(ref tmpHash);
					Hash = (SBHashFunction.TElHashFunction)tmpHash;
				}
				// The password is valid only if the new digest has the recorded length, the
				// decrypted hash is at least that long, and its first FVerifierHashSize bytes
				// match; extra block-padding bytes are ignored.
				retval = ((hash == null ? 0 : hash.Length) == FVerifierHashSize && (VerifierHash == null ? 0 : VerifierHash.Length) >= FVerifierHashSize) ? SBUtils.__Global.CompareMem(VerifierHash, 0, hash, 0, hash == null ? 0 : hash.Length) : false;
				FPasswordValid = retval;
				FPasswordChecked = true;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Verifier);
				SBUtils.__Global.ReleaseArray(ref VerifierHash);
				SBUtils.__Global.ReleaseArray(ref hash);
			}
			return retval;
		}
		public int EncryptionAlgorithm {
			get {
				return FEncryptionAlgorithm;
			}
			set 
			{
				TElOfficeOpenXMLStandardEncryptionHandler _this = this;
				// Throws if a salt already exists or the value is not one of 28677, 28678 or
				// 28679.
				_this.SetEncryptionAlgorithm(value);
			}
		}
		public string Password {
			get {
				return FPassword;
			}
			set 
			{
				TElOfficeOpenXMLStandardEncryptionHandler _this = this;
				// Throws for an empty or over-255-character value; a valid value resets the cached
				// key and check.
				_this.SetPassword(value);
			}
		}
		/// <summary>
		/// Factory that creates handlers by class; one shared instance is built by the static
		/// constructor and returned by Instance and GetMetaClass.
		/// </summary>
		public class MetaClass : TElOfficeOpenXMLCustomEncryptionHandler.MetaClass {
			
			internal static readonly TElOfficeOpenXMLStandardEncryptionHandler.MetaClass fInstance;
			
			public MetaClass() {}
			
			public static MetaClass Instance {
				get {
					return fInstance;
				}
			}
			
			public virtual Type ActualType {
				get {
					return typeof(TElOfficeOpenXMLStandardEncryptionHandler);
				}
			}
			public override object @new(TSBComponentBase Owner)
			{
				return new TElOfficeOpenXMLStandardEncryptionHandler(Owner);
			}
			public override object @new()
			{
				return new TElOfficeOpenXMLStandardEncryptionHandler();
			}
			static MetaClass() {
				fInstance = new TElOfficeOpenXMLStandardEncryptionHandler.MetaClass();
			}
		}
		
		public virtual TElOfficeOpenXMLStandardEncryptionHandler.MetaClass GetMetaClass() { return TElOfficeOpenXMLStandardEncryptionHandler.MetaClass.fInstance; }
	}
}
