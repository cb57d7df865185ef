/*
 * Lets an SSL/TLS layer use OpenPGP keys in place of X.509 certificates. A handler holds a keyring
 * and a current key index. GetDataForRemote picks the first public key whose algorithm class fits
 * the key exchange, stores its position in that index, and returns either the whole key or its
 * fingerprint. GetKeyMaterial, GetPublicKeySize and GetPublicKeyAlgorithm then read the key at
 * that index. For the peer's key, ValidateRemoteCert and GetRemoteKeyMaterial take either a
 * fingerprint, looked up in the keyring, or a serialized key, parsed from a memory stream.
 */
using System;
using SBPGPKeys;
using SBConstants;
using SBPGPStreams;
using System.IO;
using SBSSLCommon;
using SBSSLConstants;
using SBCustomCrypto;
using SBUtils;

namespace SBPGPTLS
{

	public enum TSBPGPKeyDescriptorType { kdtFingerprint, kdtKey }
	public enum TSBPGPKeyAlgorithmType { katRSA, katDHE_DSS, katDHE_RSA }

	public delegate void TElPGPSSLKeyFindEvent(Object Sender, byte[] KeyFP, ref TElPGPPublicKey Key);
	public delegate void TElPGPSSLKeyValidateEvent(Object Sender, TElPGPPublicKey Key, ref TSBPGPSignatureValidity Validity);

	public class TElSSLPGPCertificateTypeHandler : TElSSLCertificateTypeHandler
	{
		/// <summary>
		/// Called by ValidateRemoteCert only when the keyring has no key with the received
		/// fingerprint; a handler may supply the key through the ref argument.
		/// </summary>
		protected internal TElPGPSSLKeyFindEvent FOnKeyFind;

		protected internal TElPGPSSLKeyValidateEvent FOnKeyValidate;

		protected internal TElPGPKeyring FKeyring;

		/// <summary>
		/// -1 means no key is selected. GetDataForRemote writes it, and the key-reading methods
		/// fall back to null or 0 when it is outside the key list.
		/// </summary>
		protected internal int FKeyIndex;

		/// <summary>
		/// Out-of-range values, or having no keyring, leave the current index unchanged instead of
		/// failing.
		/// </summary>
		protected internal void FSetKeyIndex(int KeyIndex)
		{
			if (FKeyring != null && KeyIndex < FKeyring.PublicCount && KeyIndex >= 0)
			{
				FKeyIndex = KeyIndex;
			}
		}

		protected internal override int GetKeyCount()
		{
			return FKeyring != null ? FKeyring.PublicCount : 0;
		}

		protected internal void SetKeyring(TElPGPKeyring Value)
		{
			if (FKeyring != Value)
			{
				FKeyring = Value;
				// The index is set only for a keyring that holds public keys. An empty keyring
				// keeps the previous index; no keyring leaves no index.
				if (FKeyring == null)
				{
					FKeyIndex = -1;
				}
				else if (FKeyring.PublicCount != 0)
				{
					FKeyIndex = 0;
				}
			}
		}

		public TElSSLPGPCertificateTypeHandler()
		{
			FKeyIndex = -1;
		}

		public override TElSSLCertificateType GetCertificateType()
		{
			return TElSSLCertificateType.ctOpenPGPCertificate;
		}

		/// <summary>
		/// With Optional 0, Data is a fingerprint; otherwise it is a serialized public key. The
		/// result is true only if an OnKeyValidate handler sets svValid, so without a handler every
		/// key is rejected.
		/// </summary>
		public override bool ValidateRemoteCert(byte[] Data, int Optional)
		{
			TElPGPPublicKey key;
			byte[] keyfp = null;
			MemoryStream stream = new MemoryStream();
			TSBPGPSignatureValidity validity;
			try
			{
				validity = TSBPGPSignatureValidity.svNoKey;
				if (Optional == 0)
				{
					// A null Data gives an empty fingerprint, which the lookup receives like any
					// other.
					SBUtils.__Global.SetLength(ref keyfp, ((Data != null)?(Data).Length:0));
					SBUtils.__Global.SBMove(Data, 0, keyfp, 0, ((Data != null)?(Data).Length:0));
					// The as cast yields null for a found key that is not a TElPGPPublicKey, which
					// then goes to OnKeyFind.
					key = FKeyring != null ? FKeyring.FindPublicKeyByFP(keyfp) as TElPGPPublicKey : null;
					if (key == null && FOnKeyFind != null)
					{
						FOnKeyFind(this, keyfp, ref key);
					}
					if (key != null)
					{
						if (FOnKeyValidate != null)
						{
							FOnKeyValidate(this, key, ref validity);
						}
						else
						{
							validity = TSBPGPSignatureValidity.svNoKey;
						}
					}
				}
				else
				{
					stream.Write(Data, 0, ((Data != null)?(Data).Length:0));
					key = new TElPGPPublicKey();
					stream.Seek(0, SeekOrigin.Begin);
					try
					{
						key.LoadFromStream(stream);
						if (FOnKeyValidate != null)
						{
							FOnKeyValidate(this, key, ref validity);
						}
						else
						{
							validity = TSBPGPSignatureValidity.svNoKey;
						}
					}
					catch (Exception E)
					{
						// If the default handler declines to rethrow, the parse error is dropped,
						// validity stays svNoKey and the method returns false.
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
					}
				}
			}
			finally
			{
				stream.Close();
			}
			return validity == TSBPGPSignatureValidity.svValid;
		}

		/// <summary>
		/// Resets every output first, so an unknown fingerprint, an unparsable key or an unmapped
		/// algorithm leaves -1 and null. Unlike ValidateRemoteCert, the fingerprint path never
		/// raises OnKeyFind.
		/// </summary>
		public override void GetRemoteKeyMaterial(byte[] Data, int KeyType, ref int PKType, ref int KeyAlgorithm, ref TElKeyMaterial KeyMaterial)
		{
			TElPGPPublicKey key;
			MemoryStream stream;
			byte[] fingerprint = null;
			KeyAlgorithm = -1;
			PKType = -1;
			KeyMaterial = null;
			if (KeyType == 0)
			{
				SBUtils.__Global.SetLength(ref fingerprint, ((Data != null)?(Data).Length:0));
				SBUtils.__Global.SBMove(Data, 0, fingerprint, 0, ((Data != null)?(Data).Length:0));
				key = FKeyring != null ? FKeyring.FindPublicKeyByFP(fingerprint) as TElPGPPublicKey : null;
				if (key != null)
				{
					KeyAlgorithm = key.PublicKeyAlgorithm;
					KeyMaterial = key.ExportKeyMaterial();
					// OpenPGP algorithms 1 to 3 (RSA) and 17 (DSA) map to the two PKType codes;
					// any other algorithm keeps PKType at -1, although KeyAlgorithm and
					// KeyMaterial are still set.
					switch (key.PublicKeyAlgorithm)
					{
						case 1:
						case 2:
						case 3:
							PKType = 29697;
							break;
						case 17:
							PKType = 29698;
							break;
					}
				}
			}
			else
			{
				stream = new MemoryStream();
				try
				{
					key = new TElPGPPublicKey();
					try
					{
						stream.Write(Data, 0, ((Data != null)?(Data).Length:0));
						stream.Seek(0, SeekOrigin.Begin);
						key.LoadFromStream(stream);
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						// Returning here keeps the -1 and null outputs set above.
						return;
					}
					KeyAlgorithm = key.PublicKeyAlgorithm;
					KeyMaterial = key.ExportKeyMaterial();
					switch (key.PublicKeyAlgorithm)
					{
						case 1:
						case 2:
						case 3:
							PKType = 29697;
							break;
						case 17:
							PKType = 29698;
							break;
					}
				}
				finally
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// The index chosen among public keys is bounded by SecretCount and used to index
		/// SecretKeys.
		/// </summary>
		public override TElKeyMaterial GetKeyMaterial()
		{
			TElKeyMaterial result = null;
			if (FKeyring == null)
			{
				return result;
			}
			if (FKeyIndex < 0 || FKeyIndex >= FKeyring.SecretCount)
			{
				return result;
			}
			return FKeyring.SecretKeys[FKeyIndex].ExportKeyMaterial(false);
		}

		public override int GetPublicKeySize()
		{
			int result = 0;
			if (FKeyring == null)
			{
				return result;
			}
			if (FKeyIndex < 0 || FKeyIndex >= FKeyring.PublicCount)
			{
				return result;
			}
			// Converts bits to whole bytes by truncation: 2048 bits give 256 and 1023 give 127.
			return FKeyring.PublicKeys[FKeyIndex].BitsInKey >> 3;
		}

		/// <summary>
		/// Returns the chosen key's index or -1, and leaves FKeyIndex set accordingly; Data is
		/// emptied first, so a failure returns no bytes.
		/// </summary>
		public override int GetDataForRemote(int CipherSuite, TSBKeyExchangeAlgorithm KeyExchange, ref byte[] Data, int Optional)
		{
			int result;
			int len;
			MemoryStream stream;
			byte[] keyfp = SBUtils.__Global.EmptyArray();
			SBUtils.__Global.SetLength(ref Data, 0);
			if (FKeyring == null)
			{
				result = -1;
				return result;
			}
			FKeyIndex = 0;
			// 65535 matches no class code (0, 4 or 6), so any other exchange finds no key. RSA and
			// DHE_RSA both need an RSA key.
			int keyAlg = 65535;
			switch (KeyExchange)
			{
				case TSBKeyExchangeAlgorithm.RSA:
					{
						keyAlg = 0;
						break;
					}

				case TSBKeyExchangeAlgorithm.DHE_DSS:
					{
						keyAlg = 4;
						break;
					}

				case TSBKeyExchangeAlgorithm.DHE_RSA:
					{
						keyAlg = 0;
						break;
					}
			}
			// The scan starts from 0 each time, so the first matching key wins.
			while (FKeyIndex < FKeyring.PublicCount && !(GetPublicKeyAlgorithm() == keyAlg))
			{
				FKeyIndex++;
			}
			if (FKeyIndex == FKeyring.PublicCount)
			{
				// Clearing the index makes GetKeyMaterial and GetPublicKeySize return null and 0
				// afterwards.
				FKeyIndex = -1;
				result = -1;
			}
			else
			{
				stream = new MemoryStream();
				try
				{
					// Optional 0 sends the full serialized key; any other value sends only the
					// fingerprint.
					if (Optional == 0)
					{
						FKeyring.PublicKeys[FKeyIndex].SaveToStream(stream, false);
						len = (int)(stream.Length);
						stream.Seek(0, SeekOrigin.Begin);
						SBUtils.__Global.SetLength(ref Data, len);
						stream.Read(Data, 0, len);
					}
					else
					{
						keyfp = ((TElPGPCustomPublicKey)FKeyring.PublicKeys[FKeyIndex]).KeyFP();
						len = ((keyfp != null)?(keyfp).Length:0);
						SBUtils.__Global.SetLength(ref Data, len);
						SBUtils.__Global.SBMove(keyfp, 0, Data, 0, len);
					}
					result = FKeyIndex;
				}
				finally
				{
					stream.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the current key's OpenPGP algorithm to a class code: RSA (1 to 3) becomes 0, DSA
		/// (17) becomes 4, and every other algorithm becomes 6. An index outside the keys also gives 0.
		/// </summary>
		public override int GetPublicKeyAlgorithm()
		{
			int result = 0;
			if (FKeyIndex < 0 || FKeyIndex >= FKeyring.PublicCount)
			{
				return result;
			}
			result = FKeyring.PublicKeys[FKeyIndex].PublicKeyAlgorithm;
			if (result == 1 || result == 2 || result == 3)
			{
				result = 0;
			}
			else
			{
				if (result == 17)
				{
					result = 4;
				}
				else
				{
					result = 6;
				}
			}
			return result;
		}

		/// <summary>
		/// The setter goes through SetKeyring, so the index is reset only when the keyring object
		/// changes.
		/// </summary>
		public TElPGPKeyring Keyring
		{
			get
			{
				return FKeyring;
			}
			set
			{
				SetKeyring(value);
			}
		}

		public event TElPGPSSLKeyFindEvent OnKeyFind
		{
			add
			{
				// Handlers are combined, so several may be attached. With the ref argument, each
				// handler sees the value left by the one before, and the last one's value is what
				// the caller gets.
				FOnKeyFind = System.Delegate.Combine(FOnKeyFind, value) as TElPGPSSLKeyFindEvent;
			}
			remove
			{
				FOnKeyFind = System.Delegate.Remove(FOnKeyFind, value) as TElPGPSSLKeyFindEvent;
			}
		}

		public event TElPGPSSLKeyValidateEvent OnKeyValidate
		{
			add
			{
				FOnKeyValidate = System.Delegate.Combine(FOnKeyValidate, value) as TElPGPSSLKeyValidateEvent;
			}
			remove
			{
				FOnKeyValidate = System.Delegate.Remove(FOnKeyValidate, value) as TElPGPSSLKeyValidateEvent;
			}
		}
	}

	public class TElSSLClientPGPCertificateTypeHandler : TElSSLPGPCertificateTypeHandler
	{
	}

	public class TElSSLServerPGPCertificateTypeHandler : TElSSLPGPCertificateTypeHandler
	{
		protected TSBPGPKeyDescriptorType FKeyDescriptorType;

		/// <summary>
		/// Defaults to sending whole keys instead of fingerprints.
		/// </summary>
		public TElSSLServerPGPCertificateTypeHandler()
		{
			FKeyDescriptorType = TSBPGPKeyDescriptorType.kdtKey;
		}

		public TSBPGPKeyDescriptorType KeyDescriptorType
		{
			get
			{
				return FKeyDescriptorType;
			}
			set
			{
				FKeyDescriptorType = value;
			}
		}
	}

}
