using System;
using SBUtils;

namespace SBPDFSecurity {
	/// <summary>
	/// Holds one group of recipient certificates together with its enveloped message, the decrypted
	/// seed and the permissions granted to the group.
	/// </summary>
	public class TElPDFPublicKeyRecipientGroup : TSBDisposableBase {
        internal ArrayList FRecipientCerts;
		internal SBPKCS7.TElPKCS7Message FMessage;
        internal Byte[] FDecryptionSeed;
		internal SBPDFUtils.TElPDFPermissions FPermissions;
		internal TElPDFPublicKeySecurityHandler FParent;
		internal Byte[] FRecipientBlob;
		internal Int32 FKeyEncryptionAlgorithm;

        /// <summary>
        /// Accepts only a 20- or 24-byte payload: the first 20 bytes are the seed, and bytes 20..23
        /// of a 24-byte payload hold the permission flags.
        /// </summary>
        internal Boolean ProcessDecryptedSessionKey(Byte[] Buffer, Int32 StartIndex, Int32 Size) {
		    UInt32 flags;
		    Int32 flaggedAPI;
		    Boolean result;
			// Any other length is rejected and leaves the seed and permissions untouched.
			if (Size != 24 && Size != 20) {
				result = false;
			} else {
				if (Size == 24) {
					flags = BitConverter.ToUInt32(Buffer, StartIndex + 20);
				} else if (Size == 20) {
					// With no flags present, all permission bits are set, so the group is granted
					// everything.
					flags = UInt32.MaxValue;
				} else {
					flags = 0;
				}
				// The s4 and s5 subfilters load permissions in mode 3; every other subfilter uses
				// mode 2.
				if (FParent.FSubfilter == "adbe.pkcs7.s4" || FParent.FSubfilter == "adbe.pkcs7.s5") {
					flaggedAPI = 3;
				} else {
					flaggedAPI = 2;
				}
				FPermissions.Load(flags, flaggedAPI);
				// Only the first 20 bytes are copied, so for a 24-byte payload the flags are
				// excluded from the seed.
				SBUtils.__Global.SetLength(ref FDecryptionSeed, 20);
				SBUtils.__Global.SBMove(Buffer, StartIndex, FDecryptionSeed, 0, 20);
				result = true;
			}

		    return result;
		}

		internal void SetRecipientBlob(byte[] Value) {
			FRecipientBlob = SBUtils.__Global.CloneArray(Value);
		}
		
		protected internal void GenerateSeed() {

		}


		/// <summary>
		/// Returns <c>true</c> if the group contains at least one recipient with certificate that has corresponding private
		/// key.
		/// </summary>
		/// <param name="Storage">
		///    The certificate storage to search for private keys.
        /// </param>
		protected internal Boolean RecipientCertificatePresent(SBCustomCertStorage.TElCustomCertStorage Storage) {
		    // Returns false on a null storage; the break exits only the inner loop, so scanning
		    // goes on with later recipient infos even after a match.
		    Boolean result = false;
		    Int32 ri;
		    Int32 ci;
		    if (Storage == null) {
		        return result;
		    }
		    for (ri = 0; ri <= RecipientInfoCount - 1; ri++) {
		        var r = get_RecipientInfos(ri);
		        for (ci = 0; ci <= Storage.Count - 1; ci++) {
		            var c = Storage.get_Certificates(ci);
		            // A certificate matches a recipient info only when both the issuer and the
		            // serial number correspond.
		            if (__Global.CompareRDNARBug(r.Issuer, c.IssuerRDN)
		                && SBX509.__Global.SerialNumberCorresponds(c, r.SerialNumber)) {
		                if (c.PrivateKeyExists) {
		                    result = true;
		                    break;
		                }
		            }
		        }
		    }
		    return result;
		}
		
		/// <summary>
		/// Tries recipient infos in order and stops at the first one that decrypts with a matching
		/// certificate holding a private key; returns false when none succeeds.
		/// </summary>
		protected internal Boolean DecryptSessionKey(SBCustomCertStorage.TElCustomCertStorage Storage) {
			SBMessages.TElMessageDecryptor decr = null;
			Byte[] msg = null;
			Byte[] output = null;
			Boolean found;
			Boolean result = false;
		    Int32 i;
		    Int32 ri;
		    Int32 ci;
		    if (Storage == null) {
		        return result;
		    }
			try {
				for (ri = 0; ri <= RecipientInfoCount - 1; ri++) {
					var r = get_RecipientInfos(ri);
					found = false;
					for (ci = 0; ci <= Storage.Count - 1; ci++) {
						var c = Storage.get_Certificates(ci);
                        if (__Global.CompareRDNARBug(r.Issuer, c.IssuerRDN)
                            && SBX509.__Global.SerialNumberCorresponds(c, r.SerialNumber) 
						        && c.PrivateKeyExists) {
						    // Only RSA certificates whose recipient uses RSA key encryption take
						    // this path; other combinations are skipped.
						    if (c.PublicKeyAlgorithm == 0 
						            && SBUtils.__Global.CompareContent(FMessage.EnvelopedData[ri].KeyEncryptionAlgorithm, SBConstants.__Global.SB_OID_RSAENCRYPTION)) {
								// RSAES-PKCS1-v1_5
								i = 0;
								// The first call with a zero size only reports the needed size,
								// and the second call, after the buffer is resized, does the
								// actual serialization.
								FMessage.SaveToBuffer(ref msg, ref i);
								SBUtils.__Global.SetLength(ref msg, i);
								FMessage.SaveToBuffer(ref msg, ref i);
								SBUtils.__Global.SetLength(ref msg, i);
								decr = new SBMessages.TElMessageDecryptor(null);
								try {
									decr.CryptoProviderManager = FParent.FCryptoProviderManager;
									FKeyEncryptionAlgorithm = decr.Algorithm;
									decr.CertStorage = Storage;
									i = 0;
									// Same size-query-then-fill pattern: the first call measures
									// the output, and the second decrypts into the sized buffer.
									decr.DecryptChecked(msg, ref output, ref i);
									SBUtils.__Global.SetLength(ref output, i);
									Int32 res = decr.DecryptChecked(msg, ref output, ref i);
									// Only a zero result counts as success; otherwise the next
									// certificate is tried.
									if (res == 0) {
										SBUtils.__Global.SetLength(ref output, i);
										result = ProcessDecryptedSessionKey(output, 0, i);
										found = true;
										break;
									}
								} finally {
								    // The decryptor is released even if decryption throws.
								    Object _decr = decr;
									SBUtils.__Global.FreeAndNil(ref _decr);
								    decr = (SBMessages.TElMessageDecryptor) _decr;
								}
							}
						}
					}
					if (found) {
						break;
					}
				}
			} finally {
				// Intermediate buffers are released on every exit path, including exceptions.
				SBUtils.__Global.ReleaseArray(ref msg);
				SBUtils.__Global.ReleaseArray(ref output);
			}
		    return result;
		}


		/// <summary>
		/// Gets recipient count.
		/// </summary>
		protected internal Int32 GetRecipientCount() {
			// Counts the certificates added through AddRecipient, which can differ from the
			// recipient infos in the message.
			return FRecipientCerts.Count;
		}
		
		protected internal Int32 GetRecipientInfoCount() {
			// Requires FMessage to be set; the parameterless constructor leaves it null.
			return FMessage.EnvelopedData.RecipientCount;
		}

		/// <summary>
		/// Returns the recipient certificate with the given index.
		/// </summary>
		public SBX509.TElX509Certificate GetRecipient(Int32 Index) {
			return FRecipientCerts[Index] as SBX509.TElX509Certificate;
		}

		/// <summary>
		/// Returns the issuer information of the recipient info with the given index.
		/// </summary>
		public SBPKCS7Utils.TElPKCS7Issuer GetRecipientInfo(Int32 Index) {
			return FMessage.EnvelopedData[Index].Issuer;
		}


		/// <summary>
		/// Constructs a new PublicKeyRecipientGroup instance. Automatically called by the component,
		/// no need to call manually.
		/// </summary>
		public TElPDFPublicKeyRecipientGroup() {
			FMessage = null;
			FParent = null;
			FRecipientCerts = new ArrayList();
			FPermissions = new SBPDFUtils.TElPDFPermissions();
			// The default key encryption algorithm is replaced by the decryptor's algorithm once
			// decryption is attempted.
			FKeyEncryptionAlgorithm = 28675;
			SBUtils.__Global.SetLength(ref FDecryptionSeed, 0);
			SBUtils.__Global.SetLength(ref FRecipientBlob, 0);
			// The seed and blob start empty; the seed is filled only after a successful session
			// key decryption.
			GenerateSeed();
		}
		
		/// <summary>
		/// Constructs a new PublicKeyRecipients instance. Automatically called by the component,
		/// no need to call manually.
		/// </summary>
		public TElPDFPublicKeyRecipientGroup(SBPKCS7.TElPKCS7Message Msg, TElPDFPublicKeySecurityHandler Owner) : this() {
			// The group takes ownership of Msg and frees it in Destroy.
			FMessage = Msg;
			FParent = Owner;
			SBUtils.__Global.SetLength(ref FDecryptionSeed, 0);
		}

		/// <summary>
		/// Used internally.
		/// </summary>
		public override void Destroy() {
			Object _FMessage;
			if (FMessage != null) {
				_FMessage = FMessage;
				SBUtils.__Global.FreeAndNil(ref _FMessage);
				FMessage = (SBPKCS7.TElPKCS7Message) _FMessage;
			}
			FParent = null;
			// The certificates are freed before the list that holds them.
			ClearRecipients();
			Object _FRecipientCerts = FRecipientCerts;
			SBUtils.__Global.FreeAndNil(ref _FRecipientCerts);
			FRecipientCerts = (ArrayList) _FRecipientCerts;
			Object _FPermissions = FPermissions;
			SBUtils.__Global.FreeAndNil(ref _FPermissions);
			FPermissions = (SBPDFUtils.TElPDFPermissions) _FPermissions;
			SBUtils.__Global.ReleaseArray(ref FDecryptionSeed);
			SBUtils.__Global.ReleaseArray(ref FRecipientBlob);
			base.Destroy();
		}


	    /// <summary>
	    /// Adds a recipient certificate to the group.
	    /// </summary>
	    /// <param name="Cert">Certificate to add.</param>
	    public Int32 AddRecipient(SBX509.TElX509Certificate Cert) {
		    // A copy of the certificate is stored, so the caller keeps ownership of Cert.
		    SBX509.TElX509Certificate TC = new SBX509.TElX509Certificate(null);
			Cert.Clone(TC, true);
		    return FRecipientCerts.Add(TC);
		}
		
		/// <summary>
		/// Removes a recipient certificate from the group.
		/// </summary>
		/// <param name="Index">Index of the recipient certificate to remove.</param>
		    public void RemoveRecipient(Int32 Index) {
			// An invalid index raises an error instead of being ignored.
			if (Index >= 0 && Index < FRecipientCerts.Count) {
				((FRecipientCerts[Index] as SBX509.TElX509Certificate)).Free();
				FRecipientCerts.RemoveAt(Index);
			} else {
				throw new EElPDFPublicKeySecurityHandlerError(720899, "Index out of bounds ({0})", Index);
			}
		}

		
		/// <summary>
		/// Removes all recipient certificates from the group.
		/// </summary>
		public void ClearRecipients() {
		    Int32 i;
			for (i = 0; i <= FRecipientCerts.Count - 1; i++) {
				(FRecipientCerts[i] as SBX509.TElX509Certificate).Free();
				FRecipientCerts[i] = null;
			}

			FRecipientCerts.Clear();
		}
		
		// Summary:
		//     Decryption seed list.
        protected internal Byte[] DecryptionSeed {
			get {
				return FDecryptionSeed;
			}
		}
        /// <summary>
        /// Exposes the certificates under the indexer name Recipients for other .NET languages.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Recipients")] 
		public SBX509.TElX509Certificate this[Int32 Index] {
			get {
				return GetRecipient(Index);
			}
		}
		[System.Runtime.CompilerServices.SpecialName] 
		public SBPKCS7Utils.TElPKCS7Issuer get_RecipientInfos(Int32 Index) {
			return GetRecipientInfo(Index);
		}
		
		// Summary:
		//     Returns a number of recipient certificates in this group.
		public Int32 RecipientCount {
			get {
				return GetRecipientCount();
			}
		}
		
		// Summary:
		//     Returns a number of recipient infos in this group.
		public Int32 RecipientInfoCount {
			get {
				return GetRecipientInfoCount();
			}
		}

		
		// Summary:
		//     Specifies the key encryption algorithm to use for initialization of the
		//     security handler object with this recipient group.
	    public Int32 KeyEncryptionAlgorithm {
			get {
				return FKeyEncryptionAlgorithm;
			}
			set {
				FKeyEncryptionAlgorithm = value;
			}
		}
        /// <summary>
        /// Valid only after a successful decryption; before that it holds the constructor defaults.
        /// </summary>
        public SBPDFUtils.TElPDFPermissions Permissions {
			get {
				return FPermissions;
			}
		}
	}
}
