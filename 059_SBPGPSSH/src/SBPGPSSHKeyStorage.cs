/*
 * Presents PGP public and secret keys as SSH keys and adds PGP-signed authentication to an SSH
 * auth handler. TElSSHPGPKey keeps its own copies of imported PGP keys and marks itself DSS when
 * the PGP algorithm is 17, RSA otherwise. On the client side, the handler maps a negotiated
 * host-key name to an internal signing code, then parses the server's key and signature, verifies
 * them against the exchange hash and passes an SSH-style copy of the key to DoKeyValidate. On the
 * server side it finds a matching key in storage, emits its prefixed blob and signs the exchange
 * hash with the secret key.
 */
using System;
using System.IO;
using SBPGPKeys;
using SBSSHKeyStorage;
using SBSSHCommon;
using SBPGPConstants;
using SBUtils;
using SBPublicKeyCrypto;
using SBSSHUtils;
using SBHashFunction;
using static SBUtils.__Global;
using static SBPGPConstants.__Global;

namespace SBPGPSSH
{
	using TSBChar = System.Char;
	using TSBString = System.String;
	
	
	
	/// <summary>
	///   <para>An SSH key backed by a PGP key.</para>
	/// </summary>
	public class TElSSHPGPKey : TElSSHKey
	{
		/// <summary>
		/// Internal SSH algorithm codes stored in FAlgorithm; they differ from the PGP algorithm
		/// ids below.
		/// </summary>
		internal const int SSHAlgorithmRSA = 0;
		internal const int SSHAlgorithmDSS = 1;

		/// <summary>
		/// PGP public-key algorithm ids: 1, 2 and 3 are RSA variants and 17 is DSA.
		/// </summary>
		internal const int PGPAlgorithmRSA = 1;
		internal const int PGPAlgorithmRSAEncryptOnly = 2;
		internal const int PGPAlgorithmRSASignOnly = 3;
		internal const int PGPAlgorithmDSA = 17;

		protected internal TElPGPPublicKey FPGPPublicKey;
		protected internal TElPGPSecretKey FPGPSecretKey;

		/// <summary>
		/// PGP parts are copied into Dest by AssignTo, allocating them there first if missing. When
		/// this key lacks a part, whatever Dest already holds for that part is left unchanged.
		/// </summary>
		public override void Copy(ref TElSSHKey Dest)
		{
			
			base.Copy(ref Dest);
			if (Dest is TElSSHPGPKey)
			{
				if (FPGPPublicKey != null)
				{
					if ((Dest as TElSSHPGPKey).FPGPPublicKey == null)
					{
						(Dest as TElSSHPGPKey).FPGPPublicKey = new TElPGPPublicKey();
					}
					FPGPPublicKey.AssignTo((TElPGPCustomPublicKey)(Dest as TElSSHPGPKey).FPGPPublicKey);
				}
				if (FPGPSecretKey != null)
				{
					if ((Dest as TElSSHPGPKey).FPGPSecretKey == null)
					{
						(Dest as TElSSHPGPKey).FPGPSecretKey = new TElPGPSecretKey();
					}
					FPGPSecretKey.AssignTo((TElPGPCustomSecretKey)(Dest as TElSSHPGPKey).FPGPSecretKey);
				}
			}
		}

		public override void Clear()
		{
			base.Clear();
			// Only the references are dropped; the former key objects are not cleared.
			FPGPPublicKey = null;
			FPGPSecretKey = null;
		}

		/// <summary>
		/// The key becomes private only if a secret key was imported earlier, so importing secret
		/// then public gives a private key, while public alone does not.
		/// </summary>
		public void Import(TElPGPPublicKey PubKey)
		{
			if (FPGPPublicKey == null)
				FPGPPublicKey = new TElPGPPublicKey();
			PubKey.AssignTo(FPGPPublicKey);
			if (FPGPPublicKey.PublicKeyAlgorithm == PGPAlgorithmDSA)
				FAlgorithm = SSHAlgorithmDSS;
			else
				FAlgorithm = SSHAlgorithmRSA;
			FKeyFormat = TSBSSHKeyFormat.kfPGP;
			FIsPrivate = FPGPPublicKey != null && FPGPSecretKey != null;
		}

		public void Import(TElPGPSecretKey SecKey)
		{
			if (FPGPSecretKey == null)
				FPGPSecretKey = new TElPGPSecretKey();
			SecKey.AssignTo(FPGPSecretKey);
			if (FPGPSecretKey.PublicKeyAlgorithm == PGPAlgorithmDSA)
				FAlgorithm = SSHAlgorithmDSS;
			else
				FAlgorithm = SSHAlgorithmRSA;
			FKeyFormat = TSBSSHKeyFormat.kfPGP;
			// FPGPSecretKey was allocated above if missing, so this is always true at this point.
			FIsPrivate = FPGPSecretKey != null;
		}

		public TElPGPPublicKey PGPPublicKey
		{
			get
			{
				return FPGPPublicKey;
			}
		}

		public TElPGPSecretKey PGPSecretKey
		{
			get
			{
				return FPGPSecretKey;
			}
		}
	}


	public class TElSSHPGPAuthHandler : TElSSHAuthHandler
	{
		private const int PGPSignAlgorithmRSA = 5;
		private const int PGPSignAlgorithmDSS = 6;
		private const int HostKeyAlgorithmPGPRSA = 6;
		private const int HostKeyAlgorithmPGPDSS = 7;
		private const int ErrorInvalidPacket = 6;
		private const int ErrorNotVerified = 109;
		private const int HashAlgorithmSHA1 = 28929;
		private const int SignatureType = 255;

		/// <summary>
		/// Accepts the name only when it agrees with the host-key algorithm already chosen in the
		/// SSH2 parameters (6 for RSA, 7 for DSS); any other combination yields -1.
		/// </summary>
		public override int GetAlgorithmFromClientKexDHReply(byte[] HostAlg)
		{
			int result = -1;
			if ((CompareContent(HostAlg, C_PGP_SIGN_RSA)) && (GetSSH2Params().ServerHostKeyAlgorithm == HostKeyAlgorithmPGPRSA))
				result = PGPSignAlgorithmRSA;
			else
				if ((CompareContent(HostAlg, C_PGP_SIGN_DSS)) && (GetSSH2Params().ServerHostKeyAlgorithm == HostKeyAlgorithmPGPDSS))
					result = PGPSignAlgorithmDSS;
			return result;
		}

		/// <summary>
		/// Returns true whenever Algorithm is one of the two PGP codes, even if parsing or
		/// verification fails. In that case the result is reported through ErrCode and ErrMessage,
		/// so callers must check those fields as well.
		/// </summary>
		public override bool ValidateServerSignature(
			int Algorithm, 
			byte[] PubKeyStr,
			byte[] Signature,
			byte[] Hash,
			int HashAlg,
			ref int ErrCode,
			ref string ErrMessage)
		{
			bool result = false;
			switch (Algorithm)
			{
				case PGPSignAlgorithmRSA:
				case PGPSignAlgorithmDSS:
				{
					result = true;
					TElPGPPublicKey PGPKey = new TElPGPPublicKey();
					TElPGPSignature PGPSig = new TElPGPSignature();
					MemoryStream MemStream = new MemoryStream();
					try
					{
						#region Load host key.
						// The first 16 bytes of the blob are skipped, and the remainder is parsed
						// as a PGP public key.
						int pos = 16;
						try
						{
							MemStream.Write(PubKeyStr, pos, PubKeyStr == null ? 0 : PubKeyStr.Length - 16);
							MemStream.Seek(0, SeekOrigin.Begin);
							PGPKey.LoadFromStream(MemStream);
						}
						catch (Exception E)
						{
							if (DefaultExceptionHandler(E))
								throw;
							ErrCode = ErrorInvalidPacket;
							ErrMessage = "Invalid packet";
							return result;
						}
						#endregion

						#region Load signature.
						// The same stream is reused, so it is truncated and rewound before the
						// signature bytes are written.
						MemStream.SetLength(0);
						MemStream.Position = 0;
						pos = 16;
						try
						{
							MemStream.Write(Signature, pos, Signature == null ? 0 : Signature.Length - 16);
							MemStream.Seek(0, SeekOrigin.Begin);
							PGPSig.LoadFromStream(MemStream);
						}
						catch (Exception E)
						{
							if (DefaultExceptionHandler(E))
								throw;
							ErrCode = ErrorInvalidPacket;
							ErrMessage = "Invalid packet";
							return result;
						}

						#endregion
					}
					finally
					{
						object Stream = MemStream;
						FreeAndNil(ref Stream);
						MemStream = null;
					}
					// The exchange hash is fed to a hash object of the negotiated algorithm, and
					// PGP verification then completes the digest over the signature's own data.
					TElHashFunction H = new TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
					H.Update(Hash, 0, Hash == null ? 0 : Hash.Length);
					bool Valid = PGPKey.Verify(H, PGPSig);
					if (!Valid)
					{
						ErrCode = ErrorNotVerified;
						ErrMessage = "Host key not verifiable";
					}

					// DoKeyValidate runs even after a failed signature check, and its rejection
					// overwrites the same error fields.
					TElSSHPGPKey K = new TElSSHPGPKey();
					K.Import(PGPKey);

					if (Algorithm == PGPSignAlgorithmDSS)
					{
						// The as-casts assume that the key material matches the negotiated
						// algorithm. A DSS negotiation with an RSA key would leave dsakey null.
						TElDSAKeyMaterial dsakey = PGPKey.ExportKeyMaterial() as TElDSAKeyMaterial;
						K.Algorithm = TElSSHPGPKey.SSHAlgorithmDSS;
						K.DSSP = dsakey.P;
						K.DSSQ = dsakey.Q;
						K.DSSG = dsakey.G;
						K.DSSY = dsakey.Y;
					}
					else
					{
						TElRSAKeyMaterial rsakey = PGPKey.ExportKeyMaterial() as TElRSAKeyMaterial;
						K.Algorithm = TElSSHPGPKey.SSHAlgorithmRSA;
						K.RSAPublicExponent = rsakey.PublicExponent;
						K.RSAPublicModulus = rsakey.PublicModulus;
					}
					Valid = true;
					DoKeyValidate(K, ref Valid);
					if (!Valid)
					{
						ErrCode = ErrorNotVerified;
						ErrMessage = "Host key not verifiable";
					}

				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns the index of the first PGP-format key whose PGP algorithm fits the requested
		/// host-key algorithm, or -1. For example, with Algorithm 6 a key with PGP id 3 matches,
		/// while id 17 is skipped.
		/// </summary>
		public override int FindKeyByAlgorithm(TElSSHCustomKeyStorage Storage, int Algorithm)
		{
			int result = -1;
			if ((Storage != null) && ((Algorithm == HostKeyAlgorithmPGPRSA) || (Algorithm == HostKeyAlgorithmPGPDSS)))
			{
				for (int i = 0; i != Storage.Count; i++)
				{
					if (Storage.get_Keys(i) is TElSSHPGPKey)
					{
						TElSSHPGPKey K = Storage.get_Keys(i) as TElSSHPGPKey;
						// Reading PGPPublicKey only for kfPGP keys; a key whose public part was
						// never imported gets 0 and is skipped.
						int PKAlg = (K.KeyFormat == TSBSSHKeyFormat.kfPGP) && (K.PGPPublicKey != null) ? K.PGPPublicKey.PublicKeyAlgorithm : 0;
						if ((K.KeyFormat == TSBSSHKeyFormat.kfPGP) && (
							(((PKAlg == TElSSHPGPKey.PGPAlgorithmRSA) ||
							(PKAlg == TElSSHPGPKey.PGPAlgorithmRSAEncryptOnly) ||
							(PKAlg == TElSSHPGPKey.PGPAlgorithmRSASignOnly)) &&
							(Algorithm == HostKeyAlgorithmPGPRSA)) || 
							((PKAlg == TElSSHPGPKey.PGPAlgorithmDSA) &&
							(Algorithm == HostKeyAlgorithmPGPDSS))))
						{
							result = i; 
							break;
						}
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Returns an empty array for non-PGP keys. Otherwise the result is the algorithm's
		/// prefixed name followed by the serialized public key, and a key whose public part is
		/// missing would fail here.
		/// </summary>
		public override byte[] GetKeyBlob(TElSSHKey Key)
		{
			byte[] result = EmptyArray();
			if (Key.KeyFormat == TSBSSHKeyFormat.kfPGP)
			{
				byte[] pfx;
				if (Key.Algorithm == TElSSHPGPKey.SSHAlgorithmRSA)
					pfx = C_PGP_SIGN_RSA_PREFIXED;
				else
					pfx = C_PGP_SIGN_DSS_PREFIXED;
				MemoryStream MemStream = new MemoryStream();
				MemStream.Write(pfx, 0, pfx == null ? 0 : pfx.Length);
				(Key as TElSSHPGPKey).PGPPublicKey.SaveToStream(MemStream, false);
				SetLength(ref result, (int)MemStream.Length);
				MemStream.Seek(0, SeekOrigin.Begin);
				MemStream.Read(result, 0, (int)MemStream.Length);
			}
			return result;
		}

		/// <summary>
		/// Unlike the validators, the whole blob is parsed with no bytes skipped. Any exception
		/// that DefaultExceptionHandler does not rethrow produces null.
		/// </summary>
		public override TElSSHKey KeyBlobToKey(string AlgName, 
			byte[] Blob)
		{
			TElSSHKey result = null;
			try
			{
				if ((CompareStr(AlgName, StringOfBytes(C_PGP_SIGN_RSA)) == 0) || 
					(CompareStr(AlgName, StringOfBytes(C_PGP_SIGN_DSS)) == 0))
				{
					TElPGPPublicKey K = new TElPGPPublicKey();
					MemoryStream MemStream = new MemoryStream();
					MemStream.Write(Blob, 0, Blob == null ? 0 : Blob.Length);
					MemStream.Seek(0, SeekOrigin.Begin);
					K.LoadFromStream(MemStream);
					result = new TElSSHPGPKey();
					try
					{
						(result as TElSSHPGPKey).Import(K);
					}
					catch (Exception E)
					{
						if (DefaultExceptionHandler(E))
							throw;
						// FreeAndNil is used to dispose the partly built key and null the
						// variable, so null is returned.
						object Key = result;
						FreeAndNil(ref Key);
						result = (TElSSHKey)Key;
					}
				}
			}
			catch (Exception E)
			{
				if (DefaultExceptionHandler(E))
					throw;
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Only DSA-based PGP keys get the SHA-1 hash code; RSA-based keys and other key types
		/// return -1, which leaves the choice to the caller.
		/// </summary>
		public override int HashAlgFromKey(TElSSHKey Key)
		{
			int result = -1;
			if (Key is TElSSHPGPKey)
				if ((Key as TElSSHPGPKey).KeyFormat == TSBSSHKeyFormat.kfPGP && 
					(Key as TElSSHPGPKey).PGPPublicKey.PublicKeyAlgorithm == 
					TElSSHPGPKey.PGPAlgorithmDSA)
					result = HashAlgorithmSHA1;					
			return result;
		}

		/// <summary>
		/// The exchange hash is always processed with SHA-1 here, whatever the key's algorithm. It
		/// is signed with the secret key, and the output is the algorithm name written by
		/// WriteString followed by the serialized PGP signature.
		/// </summary>
		public override byte[] CalculateServerSignature(TElSSHKey Key, byte[] aHash)
		{
			byte[] result = EmptyArray();
			if (Key.KeyFormat == TSBSSHKeyFormat.kfPGP)
			{
				TElHashFunction H = new TElHashFunction(HashAlgorithmSHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
				H.Update(aHash, 0, aHash == null ? 0 : aHash.Length);

				TElPGPSignature PGPSig = new TElPGPSignature();
				MemoryStream MemStream = new MemoryStream();
				(Key as TElSSHPGPKey).PGPSecretKey.Sign(H, PGPSig, SignatureType);
				PGPSig.SaveToStream(MemStream);
				SetLength(ref result, (int)MemStream.Length);
				MemStream.Seek(0, SeekOrigin.Begin);
				MemStream.Read(result, 0, (int)MemStream.Length);

				byte[] pfx;
				if ((Key as TElSSHPGPKey).Algorithm == TElSSHPGPKey.SSHAlgorithmDSS)
					pfx = C_PGP_SIGN_DSS;
				else
					pfx = C_PGP_SIGN_RSA;
				result = SBConcatArrays(SBSSHUtils.__Global.WriteString(pfx, false), result);
			}
			return result;
		}

		/// <summary>
		/// The return value says only that the algorithm name was recognized, while Valid carries
		/// the verification result. Load failures return true with Valid still false.
		/// </summary>
		public override bool ServerValidateClientSignature(byte[] AlgName, byte[] KeyBlob, byte[] Signature, byte[] Hash, ref bool Valid)
		{
			bool result = false;
			Valid = false;
			if (CompareContent(AlgName, C_PGP_SIGN_DSS) || CompareContent(AlgName, C_PGP_SIGN_RSA))
			{
				result = true;
				TElPGPPublicKey PGPKey = new TElPGPPublicKey();
				TElPGPSignature PGPSig = new TElPGPSignature();
				MemoryStream MemStream = new MemoryStream();

				#region Load public key.
				// As on the client side, 16 leading bytes of both the key blob and the signature
				// are skipped before parsing.
				int pos = 16;
				try
				{
					MemStream.Write(KeyBlob, pos, KeyBlob == null ? 0 : KeyBlob.Length - 16);
					MemStream.Seek(0, SeekOrigin.Begin);
					PGPKey.LoadFromStream(MemStream);
				}
				catch (Exception E)
				{
					if (DefaultExceptionHandler(E))
						throw;
					return result;
				}
				#endregion

				#region Load signature.
				MemStream.SetLength(0);
				MemStream.Position = 0;
				pos = 16;
				try
				{
					MemStream.Write(Signature, pos, Signature == null ? 0 : Signature.Length - 16);
					MemStream.Seek(0, SeekOrigin.Begin);
					PGPSig.LoadFromStream(MemStream);
				}
				catch (Exception E)
				{
					if (DefaultExceptionHandler(E))
						throw;
					return result;
				}
				#endregion
	
				// SHA-1 is used regardless of whether the client key is RSA or DSS, matching
				// CalculateServerSignature.
				TElHashFunction H = new TElHashFunction(HashAlgorithmSHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
				H.Update(Hash, 0, Hash == null ? 0 : Hash.Length);
				if (PGPKey != null && PGPSig != null && PGPKey.Verify(H, PGPSig))
				{
					Valid = true;
				}
			}

			return result;
		}
	}

}
