/*
 * Rebuilds a DSA SSH key from a PKCS#8 private key, and derives key bytes from a password and salt
 * with a bcrypt-based PBKDF. The DSA method reads the private value from the key material and the
 * three domain parameters from the algorithm parameters, computes the public value, then encodes
 * all five into FKeyBlob. The PBKDF method hashes the password once, runs bcrypt rounds for each
 * numbered block, and interleaves each block's 32 bytes across the output.
 */
using SBASN1Tree;
using SBBCrypt;
using SBHashFunction;
using SBPKCS8;
using SBPublicKeyCrypto;
using SBStrUtils;
using SBUtils;

namespace SBSSHKeyStorage {
	public partial class TElSSHKey : TSBDisposableBase  {
		protected internal bool ExtractDSAParamsFromPKCS8(TElPKCS8PrivateKey Key) {
			bool result = false;
			TElSSHKey Self = this;
			TElASN1ConstrainedTag tag = null;

			try {
				tag = TElASN1ConstrainedTag.CreateInstance();
				// A null KeyMaterial is passed with length 0. On a parse failure the method
				// returns false.
				if (!tag.LoadFromBuffer(Key.KeyMaterial, 0, (Key.KeyMaterial != null) ? Key.KeyMaterial.Length : 0))
					return result;

				if ((tag.Count != 1) || !tag.GetField(0).CheckType(2, false))
					return result;

				// FDSSX is stored before the parameters are checked, so a later early return
				// leaves it already overwritten.
				FDSSX = ((TElASN1SimpleTag)(tag.GetField(0))).Content;
			} finally {
				object obj1 = tag;
				SBUtils.__Global.FreeAndNil(ref obj1);
				tag = (TElASN1ConstrainedTag)obj1;
			}

			TElASN1ConstrainedTag algTag = null;
			TElASN1ConstrainedTag paramTag = null;

			try {
				algTag = TElASN1ConstrainedTag.CreateInstance();
				if (!algTag.LoadFromBuffer(Key.KeyAlgorithmParams, 0, (Key.KeyAlgorithmParams != null) ? Key.KeyAlgorithmParams.Length : 0))
					return result;

				if ((algTag.Count != 1) || !algTag.GetField(0).CheckType(48, true))
					return result;

				paramTag = ((TElASN1ConstrainedTag)algTag.GetField(0));
				if ((paramTag.Count != 3) ||
					!paramTag.GetField(0).CheckType(2, false) ||
					!paramTag.GetField(1).CheckType(2, false) ||
					!paramTag.GetField(2).CheckType(2, false))
					return result;

				FDSSP = ((TElASN1SimpleTag)(paramTag.GetField(0))).Content;
				FDSSQ = ((TElASN1SimpleTag)(paramTag.GetField(1))).Content;
				FDSSG = ((TElASN1SimpleTag)(paramTag.GetField(2))).Content;
				// Only the private value comes from the key material, so the public value has to
				// be computed. This happens after P, Q and G are set.
				FDSSY = Self.CalculateDSAPublicValue();
			} finally {
				object obj1 = algTag;
				SBUtils.__Global.FreeAndNil(ref obj1);
				algTag = (TElASN1ConstrainedTag)obj1;
			}

			int tmp = 0;
			byte[] sizeProbe = null;
			TElDSAKeyMaterial keyMaterial = new TElDSAKeyMaterial();
			try {
				// This call passes an empty buffer, and tmp receives the length that FKeyBlob
				// needs.
				keyMaterial.EncodePrivateKey(FDSSP, 0, FDSSP?.Length ?? 0,
					FDSSQ, 0, FDSSQ?.Length ?? 0,
					FDSSG, 0, FDSSG?.Length ?? 0,
					FDSSY, 0, FDSSY?.Length ?? 0,
					FDSSX, 0, FDSSX?.Length ?? 0, ref sizeProbe, 0, ref tmp);

				SBUtils.__Global.SetLength(ref FKeyBlob, tmp);
				keyMaterial.EncodePrivateKey(FDSSP, 0, FDSSP?.Length ?? 0,
					FDSSQ, 0, FDSSQ?.Length ?? 0,
					FDSSG, 0, FDSSG?.Length ?? 0,
					FDSSY, 0, FDSSY?.Length ?? 0,
					FDSSX, 0, FDSSX?.Length ?? 0, ref FKeyBlob, 0, ref tmp);
				// This trims FKeyBlob to the length the second call actually wrote.
				SBUtils.__Global.SetLength(ref FKeyBlob, tmp);
			} finally {
				object obj2 = keyMaterial;
				SBUtils.__Global.FreeAndNil(ref obj2);
				keyMaterial = (TElDSAKeyMaterial)obj2;
			}

			return true;
		}

		protected internal byte[] BCrypt_PBKDF(string Password, byte[] Salt, int KeyLength, int Rounds) {
			const int SHA512Algorithm = 28934;
			byte[] block = null;
			byte[] key, tmp;
			byte[] output = null;
			byte[] cipher_text = null;
			byte[] sha2pass = null;
			byte[] passwordBytes;
			int outputBytes;
			int stride, amt;

			int i, j;
			int r, x;

			SBUtils.__Global.SetLength(ref output, KeyLength);
			SBUtils.__Global.SetLength(ref cipher_text, 32);
			SBUtils.__Global.SetLength(ref sha2pass, 32);

			outputBytes = KeyLength;
			passwordBytes = SBStrUtils.__Global.StrToUTF8(Password);
			// Example: with KeyLength 48, stride = (48+31)/32 = 2 and amt = (48+1)/2 = 24.
			stride = ((outputBytes + (sha2pass?.Length ?? 0) - 1) / (sha2pass?.Length ?? 0));
			amt = ((outputBytes + stride - 1) / stride);

			key = SBHashFunction.TElHashFunction.Hash(SHA512Algorithm, passwordBytes, 0, passwordBytes?.Length ?? 0);
			SBUtils.__Global.ReleaseArray(ref passwordBytes, true);

			SBUtils.__Global.SetLength(ref block, (Salt?.Length ?? 0) + 4);
			SBUtils.__Global.SBMove(Salt, 0, block, 0, Salt?.Length ?? 0);

			// The loop runs until every output byte is filled. With 48 bytes, block 1 fills even
			// indices 0..46, block 2 fills odd indices 1..47, and outputBytes goes from 48 to 24
			// to 0.
			for (i = 1; outputBytes > 0; i++) {
				// The block counter is appended after the salt, most significant byte first.
				block[(Salt?.Length ?? 0) + 0] = (byte)((i >> 24) & 0xff);
				block[(Salt?.Length ?? 0) + 1] = (byte)((i >> 16) & 0xff);
				block[(Salt?.Length ?? 0) + 2] = (byte)((i >> 8) & 0xff);
				block[(Salt?.Length ?? 0) + 3] = (byte)((i >> 0) & 0xff);

				tmp = SBHashFunction.TElHashFunction.Hash(SHA512Algorithm, block, 0, (Salt?.Length ?? 0) + 4);
				SBBCrypt.TElBCrypt.EncryptRaw32(key, tmp, ref cipher_text);
				SBUtils.__Global.SBMove(cipher_text, 0, sha2pass, 0, sha2pass?.Length ?? 0);

				// If Rounds is 1 or less, only the first encryption above is used.
				for (r = 1; r < Rounds; r++) {
					tmp = SBHashFunction.TElHashFunction.Hash(SHA512Algorithm, cipher_text, 0, cipher_text?.Length ?? 0);
					SBBCrypt.TElBCrypt.EncryptRaw32(key, tmp, ref cipher_text);
					SBUtils.__Global.ReleaseArray(ref tmp);
					if (sha2pass != null)
						for (x = 0; x < sha2pass.Length; x++)
							sha2pass[x] = (byte)(((int)(sha2pass[x])) ^ ((int)(cipher_text[x])));
				}

				amt = (int)(SBUtils.__Global.Min((long)amt, (long)outputBytes));

				for (j = 0; j < amt; j++) {
					// This guard stops the scatter at the end of output when the last block would
					// otherwise run past KeyLength.
					if (j * stride + (i - 1) >= KeyLength)
						break;
					output[j * stride + (i - 1)] = sha2pass[j];
				}

				// j counts the bytes written for this block.
				outputBytes -= j;
			}

			SBUtils.__Global.ReleaseArray(ref sha2pass, true);
			SBUtils.__Global.ReleaseArray(ref cipher_text, true);
			SBUtils.__Global.ReleaseArray(ref block);
			
			return output;
		}
	}
}
