/*
 * Encrypts and decrypts SAML XML elements using a freshly generated symmetric key that is wrapped
 * with the configured X.509 certificate. Protect configures a TElXMLEncryptor, lets
 * OnXMLEncryptorPrepared swap in another encryptor, encrypts the element and returns the saved
 * encrypted node. Unprotect loads the encrypted element, attaches the certificate, lets
 * OnXMLDecryptorPrepared swap the decryptor, and replaces the input in its parent with the
 * decrypted node. FLicensed selects the licensed variant of each call. Nested try/finally blocks
 * free the key objects and detach them from the encryptor before the encryptor itself is freed.
 */
using System;
using SBX509;
using System.Collections.Generic;
using SBXMLCore;
using SBXMLSec;
using SBXMLEnc;

namespace SBXMLSAMLCore
{
	public class TElSAMLEncryptionHandler : TElSAMLSecurityHandler
	{
		protected TElX509Certificate FCertificate;
		protected Int32 FDecryptionResult;

		protected TSBSAMLXMLEncryptorPreparedEvent FOnXMLEncryptorPrepared;
		protected TSBSAMLXMLDecryptorPreparedEvent FOnXMLDecryptorPrepared;
		
		public TElSAMLEncryptionHandler() : base()
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Bridges a typed reference to SBUtils FreeAndNil, which takes an object reference, and
		/// writes the result back into the caller's variable.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			Obj = (T)Temp;
		}

		public override TElXMLDOMElement Protect(TElXMLDOMDocument Document, TElXMLDOMElement Elem)
		{
		  TElXMLEncryptor Encryptor, NewEncryptor;
		  TElXMLKeyInfoX509Data KeyInfo;
			TElXMLKeyInfoSymmetricData Key;
			Boolean IsEncryptorFreeNeeded = true;
			
			Encryptor = new TElXMLEncryptor();
			try
			{
				Encryptor.EncryptedDataType = 0;
				Encryptor.EncryptKey = true;
				Encryptor.EncryptionMethod = 1;
				Encryptor.KeyTransportMethod = 1;
				Encryptor.KeyEncryptionType = 0;

				Key = new TElXMLKeyInfoSymmetricData(true);
				try
				{
					// A 256-bit key and a 128-bit IV are generated on every call, so each
					// protected element gets its own key.
					Key.Key.Generate(256);
					Key.Key.GenerateIV(128);
					Encryptor.KeyData = Key;

					KeyInfo = new TElXMLKeyInfoX509Data(false);
					try
					{
						// FCertificate supplies the key-encryption key data that wraps the
						// generated key.
						KeyInfo.Certificate = FCertificate;
						Encryptor.KeyEncryptionKeyData = KeyInfo;
						NewEncryptor = Encryptor;
						
						if (FOnXMLEncryptorPrepared != null)
						{
							FOnXMLEncryptorPrepared(this, ref NewEncryptor);
							// When a handler returns a different encryptor, the original is freed
							// at once. IsEncryptorFreeNeeded becomes false, so the outer finally
							// leaves the replacement alone.
							if (NewEncryptor != Encryptor)
							{
								FreeAndNil(ref Encryptor);
								Encryptor = NewEncryptor;
								IsEncryptorFreeNeeded = false;
							}
						}
						
						if (FLicensed) Encryptor.EncryptLicensed(Elem); else Encryptor.Encrypt(Elem);
						return Encryptor.Save(Document);
					}
					finally
					{
						// Each key object is freed in its own finally, and the encryptor's
						// reference to it is cleared right after.
						FreeAndNil(ref KeyInfo);
						Encryptor.KeyEncryptionKeyData = null;
					}
				}
				finally
				{
					FreeAndNil(ref Key);
					Encryptor.KeyData = null;
				}

			}
			finally
			{
				if (IsEncryptorFreeNeeded)
					FreeAndNil(ref Encryptor);
			}
		}
		
		public override Boolean Unprotect(TElXMLDOMDocument Document, TElXMLDOMElement Input, out TElXMLDOMElement Output)
		{
			TElXMLDecryptor Decryptor, NewDecryptor;
			TElXMLKeyInfoX509Data KeyInfo;
			Boolean Result;
			
			Boolean IsDecryptorFreeNeeded;

			Output = null;
			Result = false;

			IsDecryptorFreeNeeded = true;
			Decryptor = new TElXMLDecryptor();
			try
			{
				Decryptor.Load(Input);
				// Decryption runs only when the input carries an encrypted key of type 0.
				// Otherwise the method returns false and Output stays null.
				if (Decryptor.EncryptKey && (Decryptor.KeyEncryptionType == 0))
				{
					KeyInfo = new TElXMLKeyInfoX509Data(false);
					try
					{
						KeyInfo.Certificate = FCertificate;
						Decryptor.KeyEncryptionKeyData = KeyInfo;
						NewDecryptor = Decryptor;
						
						if (FOnXMLDecryptorPrepared != null)
						{
							FOnXMLDecryptorPrepared(this, ref NewDecryptor);
							if (NewDecryptor != Decryptor)
							{
								FreeAndNil(ref Decryptor);
								Decryptor = NewDecryptor;
								IsDecryptorFreeNeeded = false;
							}
						}
						
						// The status is kept in FDecryptionResult, exposed as DecryptionResult,
						// even when no node is produced.
						FDecryptionResult = FLicensed ? Decryptor.DecryptLicensed(Document) : Decryptor.Decrypt(Document);
						if (Decryptor.DecryptedNode != null)
						{
							Output = Decryptor.DecryptedNode as TElXMLDOMElement;
							// The decrypted node takes Input's place under Input's parent, so
							// Input is detached afterwards. Clearing DecryptedNode drops the
							// decryptor's reference to the node now in the document.
							Input.ParentNode.ReplaceChild(Decryptor.DecryptedNode, Input);
							Decryptor.DecryptedNode = null;
							// Success needs both a decrypted node and a zero status. A node with a
							// non-zero status still replaces the input, but the method returns
							// false.
							Result = FDecryptionResult == 0;
						}

					}
					finally
					{
						FreeAndNil(ref KeyInfo);
						Decryptor.KeyEncryptionKeyData = null;
					}
				}
			}
			finally
			{
				if (IsDecryptorFreeNeeded)
					FreeAndNil(ref Decryptor);
			}

			return Result;
		}

		/// <summary>
		/// The certificate to be used to encrypt and/or decrypt XML messages and elements.
		/// </summary>
		public TElX509Certificate Certificate { get { return FCertificate; } set { FCertificate = value; } }
		/// <summary>
		/// Contains the decryption result, if any.
		/// </summary>
		public Int32 DecryptionResult { get { return FDecryptionResult; } set { FDecryptionResult = value; } }

		/// <summary>
		/// This event is fired after the XML encryptor object is created and configured, but right before
		/// the actual encryption occurs. This event may be helpful for additional configuration, 
		/// such as specifying a custom encryption method.
		/// </summary>
		public event TSBSAMLXMLEncryptorPreparedEvent OnXMLEncryptorPrepared
		{
			add
			{
				FOnXMLEncryptorPrepared = (TSBSAMLXMLEncryptorPreparedEvent)Delegate.Combine(FOnXMLEncryptorPrepared, value); 
			}
			remove
			{
				FOnXMLEncryptorPrepared = (TSBSAMLXMLEncryptorPreparedEvent)Delegate.Remove(FOnXMLEncryptorPrepared, value);
			} 
		}
		
		/// <summary>
		/// This event is fired after the XML decryptor is created and configured to decrypt an
		/// incoming XML/SAML element but before the XML is decrypted. This event may be helpful when 
		/// overriding the decryption process, such as using a symmetric key instead of certificate.
		/// </summary>
		public event TSBSAMLXMLDecryptorPreparedEvent OnXMLDecryptorPrepared
		{
			add
			{
				FOnXMLDecryptorPrepared = (TSBSAMLXMLDecryptorPreparedEvent)Delegate.Combine(FOnXMLDecryptorPrepared, value); 
			}
			remove
			{
				FOnXMLDecryptorPrepared = (TSBSAMLXMLDecryptorPreparedEvent)Delegate.Remove(FOnXMLDecryptorPrepared, value);
			} 
		}
	}
}
