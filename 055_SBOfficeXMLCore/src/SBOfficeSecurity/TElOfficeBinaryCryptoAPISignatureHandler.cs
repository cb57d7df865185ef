/*
 * Signs and checks binary compound-file Office documents with an RSA PKCS#1 signature over a
 * digest of the file's storage tree. GenerateSignatureHash walks storages and streams in a fixed
 * sorted order. Sign and ValidateLicensed both hash that digest again together with the 8-byte
 * sign time, so both must build the same input. Between BeginAsyncOperation and EndAsyncOperation,
 * Sign only records a deferred signing request, and CompleteAsyncSign later stores its result as
 * the signature. The certificate, signature bytes, FILETIME time fields and the inherited
 * calculated flag are shared state; once the flag is set, the sign properties can no longer be
 * changed.
 */
using System;
using System.Text;
using System.Collections;
using System.ComponentModel;
using SBUtils;
using SBX509;
using SBCustomCertStorage;
using SBOfficeCommon;
using SBOffice;
using SBHashFunction;
using SBPublicKeyCrypto;
using SBDC;
using SBDCSec;
using SBOfficeBinaryCore;
using SBCompoundFile;

namespace SBOfficeSecurity
{
	/// <summary>
	/// Each handler holds one signature's certificate, signature bytes and times, and keeps its own
	/// clone of any certificate it is given.
	/// </summary>
	[ToolboxItem(true)]
	public class TElOfficeBinaryCryptoAPISignatureHandler : TElOfficeBinaryCustomSignatureHandler
	{
		/// <summary>
		/// Treats a null array as empty, so callers can test for "no data" with a single length
		/// check.
		/// </summary>
		private static int ArrayLength(byte[] Data)
		{
			return Data != null ? Data.Length : 0;
		}

		/// <summary>
		/// Wraps FreeAndNil so that fields and locals of any reference type can be freed through
		/// one typed ref; Obj receives whatever FreeAndNil leaves in the untyped copy.
		/// </summary>
		private static void FreeObject<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			Obj = Temp as T;
		}

		/// <summary>
		/// The time fields hold UTC FILETIME values because that is how they are written into and
		/// read from the certificate info; the properties convert them to and from DateTime.
		/// </summary>
		private DateTime GetExpireTime()
		{
			return DateTime.FromFileTimeUtc(FExpireTime);
		}
		
		private DateTime GetSignTime()
		{
			return DateTime.FromFileTimeUtc(FSignTime);
		}
		
		/// <summary>
		/// Refused after signing because the times are part of the signed data: the sign time is
		/// hashed into the digest, so changing it would invalidate the signature.
		/// </summary>
		private void SetExpireTime(DateTime Value)
		{
			if (IsCalculated)
				throw new EElOfficeSecurityError(733464, "Cannot modify signature properties (signature already calculated)");

            FExpireTime = Value.ToFileTimeUtc();
		}
		
		private void SetSignTime(DateTime Value)
		{
			if (IsCalculated)
				throw new EElOfficeSecurityError(733464, "Cannot modify signature properties (signature already calculated)");

            FSignTime = Value.ToFileTimeUtc();
		}
		
		/// <summary>
		/// Returning early on the same instance avoids freeing the certificate and then cloning
		/// from the freed object. Otherwise the old copy is freed and a fresh clone is stored, so
		/// the caller keeps ownership of Value.
		/// </summary>
		private void SetCertificate(TElX509Certificate Value)
		{
			if (FCertificate == Value)
				return;
				
			FreeObject(ref FCertificate);
			if (Value != null)
			{
				FCertificate = new TElX509Certificate(null);
				Value.Clone(FCertificate, true);
			}
		}
		
		/// <summary>
		/// Owned clone of the signing certificate; Sign needs its key, and Validate needs its
		/// public key.
		/// </summary>
		private TElX509Certificate FCertificate;
		/// <summary>
		/// An empty array means "not signed yet". Sign returns at once when this is non-empty, and
		/// CompleteAsyncSign fills it in async mode.
		/// </summary>
		private byte[] FSignature;
		private long FExpireTime;
		private long FSignTime;
		
		/// <summary>
		/// Request state produced by Sign in async mode; BeginAsyncOperation sets it to null, so a
		/// Sign that returns early yields null.
		/// </summary>
		private TElDCAsyncState FAsyncState;
		
		/// <summary>
		/// While true, Sign builds a signing request instead of using the certificate's private
		/// key.
		/// </summary>
		private bool FAsyncMode;
		private TElDCParameters FAsyncPars;
		/// <summary>
		/// Additional data passed to the signing request; it is copied so later edits by the caller
		/// do not affect the request.
		/// </summary>
		private byte[] FAsyncData;
		
		private void BeginAsyncOperation(TElDCParameters Pars, byte[] AdditionalData)
		{
			FAsyncMode = true;
			FAsyncPars = Pars;
			FAsyncState = null;
			FAsyncData = SBUtils.__Global.CloneArray(AdditionalData);
		}
		
		/// <summary>
		/// Clearing the parameters while returning the state means a failed Sign still yields
		/// whatever state was produced. Async mode ends here too, so a later Sign signs locally.
		/// </summary>
		private TElDCAsyncState EndAsyncOperation()
		{
			FAsyncMode = false;
			FAsyncPars = null;
			return FAsyncState;
		}

        /// <summary>
        /// Signs first when needed, so building the info for an unsigned handler can raise any of
        /// Sign's errors. The hash algorithm ID written here is the only one that
        /// LoadFromCertificateInfo accepts.
        /// </summary>
        protected internal override TElOfficeCertificateInfo CreateCertificateInfo()
        {
			if (!IsCalculated)
			    Sign();

            TElOfficeCertificateInfo Result = new TElOfficeCertificateInfo();
            Result.ExpireTime = FExpireTime;
            Result.SignTime = FSignTime;
            Result.AlgIDHash = 32771;
            Result.EncodedCertificate = SBUtils.__Global.CloneArray(FCertificate.CertificateBinary);
            Result.Signature = FSignature;
            Result.SerialNumber = FCertificate.SerialNumber;
            Result.IssuerBlob = FCertificate.WriteIssuer();
            Result.SignerName = FCertificate.SubjectName.CommonName;
            Result.IssuerName = FCertificate.IssuerName.CommonName;

            return Result;
        }
		
        /// <summary>
        /// A certificate is created only when encoded bytes are present, so FCertificate can stay
        /// null and Validate then reports NoCertificate. The times are assigned before the
        /// algorithm check, so a rejected info still overwrites them.
        /// </summary>
        protected internal override void LoadFromCertificateInfo(TElOfficeCertificateInfo CertInfo, TElCompoundFileStreamEntry StreamEntry)
        {
            base.LoadFromCertificateInfo(CertInfo, StreamEntry);
			
			if (ArrayLength(CertInfo.EncodedCertificate) > 0)
			{
				FCertificate = new TElX509Certificate(null);
				FCertificate.LoadFromBuffer(CertInfo.EncodedCertificate, 0, ArrayLength(CertInfo.EncodedCertificate));
			}
			
            FExpireTime = CertInfo.ExpireTime;
            FSignTime = CertInfo.SignTime;
			
            if (CertInfo.AlgIDHash != 32771)
                throw new EElOfficeSecurityError(733448, "Invalid hash algorithm");
				
            FSignature = CertInfo.Signature;
        }
		
		/// <summary>
		/// Feeds one storage into HashFunc and recurses into its child storages: CLSID first, then
		/// every stream's UTF-16 name and content, then every child storage's name followed by its
		/// subtree. Both lists are sorted by printable name, so the digest does not depend on the
		/// directory order.
		/// </summary>
		protected internal void GenerateSignatureHash(TElCompoundFileStorageEntry StorageEntry, TElHashFunction HashFunc)
        {
			byte[] _data = null;
			
			ArrayList StorageEntries = new ArrayList(), StreamEntries = new ArrayList();
			try
			{
                for (TElCompoundFileCustomEntry Child = StorageEntry.GetFirstChild(); Child != null; Child = StorageEntry.GetNextEntry(Child))
				{
					if (Child is TElCompoundFileStorageEntry)
					{
						bool Found = false;
						// Exclusion applies only to direct children of the root, so an entry with
						// an excluded name deeper in the tree is still hashed.
						if (Child.Parent == FStorage.RootEntry && __Global.EXCLUDE_CRYPTOAPI_SIG_STORAGE_ENTRIES != null)
						{
							for (int i = 0; i < __Global.EXCLUDE_CRYPTOAPI_SIG_STORAGE_ENTRIES.Length; i++)
								if (SBCompoundFile.__Global.CompareDirectoryEntryNames(__Global.EXCLUDE_CRYPTOAPI_SIG_STORAGE_ENTRIES[i], Child.Name) == 0)
								{
									Found = true;
									break;
								}
						}

						if (!Found)
							StorageEntries.Add(Child);
					}
					else
					{
						bool Found = false;
						if (Child.Parent == FStorage.RootEntry && __Global.EXCLUDE_CRYPTOAPI_SIG_STREAM_ENTRIES != null)
						{
							for (int i = 0; i < __Global.EXCLUDE_CRYPTOAPI_SIG_STREAM_ENTRIES.Length; i++)
								if (SBCompoundFile.__Global.CompareDirectoryEntryNames(__Global.EXCLUDE_CRYPTOAPI_SIG_STREAM_ENTRIES[i], Child.Name) == 0)
								{
									Found = true;
									break;
								}
						}

						if (!Found)
							StreamEntries.Add(Child);
					}
				}
				
				TEntriesSortByPrintableName Comparer = new TEntriesSortByPrintableName();
				StreamEntries.Sort(Comparer);
				StorageEntries.Sort(Comparer);
				
				_data = StorageEntry.CLSID.ToByteArray();
				HashFunc.Update(_data, 0, _data.Length);
				
				int c = StreamEntries.Count - 1;
				for (int i = 0; i <= c; i++)
				{
					TElCompoundFileStreamEntry StreamEntry = StreamEntries[i] as TElCompoundFileStreamEntry;
					
					_data = Encoding.Unicode.GetBytes(StreamEntry.Name);
					HashFunc.Update(_data, 0, _data.Length);
					
					// The root Workbook stream goes through a dedicated digest routine instead of
					// being hashed raw.
					if (StreamEntry.Parent == FStorage.RootEntry && StreamEntry.Name == "Workbook")
					{
						TElCompoundFileVirtualStream Stream = StreamEntry.Stream;
						try
						{
                            Stream.Position = 0;
                            __Global.UpdateDigestForWorkbookStream(Stream, HashFunc);
                        }
						finally
						{
							Stream.Close();
						}
					}
					else if (!(StreamEntry.Parent == FStorage.RootEntry && StreamEntry.Name == "Current User" &&
						FStorage.RootEntry.StreamExists("PowerPoint Document")))
					{
						TElCompoundFileVirtualStream Stream = StreamEntry.Stream;
						try
						{
                            Stream.Position = 0;
                            HashFunc.UpdateStream(Stream, 0);
                        }
						finally
						{
							Stream.Close();
						}
					}
				}
				
				c = StorageEntries.Count - 1;
				for (int i = 0; i <= c; i++)
				{
					// Reusing the parameter is harmless here because the CLSID of the original
					// storage has already been hashed.
					StorageEntry = StorageEntries[i] as TElCompoundFileStorageEntry;
					
					_data = Encoding.Unicode.GetBytes(StorageEntry.Name);
					HashFunc.Update(_data, 0, _data.Length);
					
					GenerateSignatureHash(StorageEntry, HashFunc);
				}
			}
			finally
			{
				FreeObject(ref StreamEntries);
				FreeObject(ref StorageEntries);
				
				SBUtils.__Global.ReleaseArray(ref _data);
			}
		}
		
		protected internal override bool IsSignatureTypeSupported(string SigType, TSBOfficeDocumentFormat DocumentFormat)
		{
			// Both conditions must hold: the document must be in binary format and the type string
			// must match exactly.
			return DocumentFormat == TSBOfficeDocumentFormat.Binary && SigType == "urn:schemas-mivazo-com:signatures";
		}
		
		protected internal override TElOfficeCustomSecurityHandler NewInstance()
		{
			return new TElOfficeBinaryCryptoAPISignatureHandler();
		}
		
		/// <summary>
		/// Both times start as OLE Automation date zero, converted to FILETIME, and the signature
		/// starts empty, so the handler counts as unsigned.
		/// </summary>
		public TElOfficeBinaryCryptoAPISignatureHandler(TSBComponentBase Owner) : base(Owner)
		{
			FExpireTime = DateTime.FromOADate(0).ToFileTimeUtc();
			FSignTime = FExpireTime;
			FCertificate = null;
			SBUtils.__Global.SetLength(ref FSignature, 0);
			FAsyncMode = false;
			FAsyncState = null;
			FAsyncPars = null;
			FAsyncData = SBUtils.__Global.EmptyArray();
		}

		public TElOfficeBinaryCryptoAPISignatureHandler()
			: this(null)
		{
		}

		/// <summary>
		/// Reset frees the certificate and clears the async state before the signature buffer is
		/// released.
		/// </summary>
		public override void Destroy()
		{
			Reset();
			SBUtils.__Global.ReleaseArray(ref FSignature);
			base.Destroy();
		}

        public override String GetName()
        {
            return "Binary CryptoAPI Digital Signature";
        }
		
		public override void Reset()
		{
			base.Reset();
			
			FreeObject(ref FCertificate);
			FExpireTime = DateTime.FromOADate(0).ToFileTimeUtc();
			FSignTime = FExpireTime;

			SBUtils.__Global.SetLength(ref FSignature, 0);
			FAsyncMode = false;
			FAsyncState = null;
			FAsyncPars = null;
			FAsyncData = SBUtils.__Global.EmptyArray();
		}
		
		/// <summary>
		/// An existing signature makes this a no-op, so a second call returns without error. All
		/// other checks run before any hashing, so a refused document leaves the handler unchanged.
		/// </summary>
		public void Sign()
		{
			if (ArrayLength(FSignature) > 0)
				return;
			if (FStorage == null)
				throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			if (IsCalculated)
				throw new EElOfficeSecurityError(733473, "Cannot sign (signature already calculated)");
			if (FCertificate == null)
				throw new EElOfficeSecurityError(733471, "No certificate");
			if ((FCertificate.PublicKeyAlgorithm != 0) && (FCertificate.PublicKeyAlgorithm != 12) &&
				(FCertificate.PublicKeyAlgorithm == 11))
				throw new EElOfficeSecurityError(733471, "No certificate");
			if (FStorage.RootEntry.StreamExists("\tDRMContent"))
                throw new EElOfficeSecurityError(733474, "Cannot sign protected document");
			if (SBOffice.__Global.IsSharedWorkbook(FStorage))
				throw new EElOfficeSecurityError(733208, "Cannot sign shared workbook");
			
			byte[] Hash = null;
			byte[] Hash2 = null;
			byte[] SingleHash = null;
			string OperationId = null;
			
			try
			{
                // The sign time must be fixed before hashing, because its 8 bytes are part of the
                // final digest. An unset time becomes the current UTC time.
                if (SBUtils.__Global.DateTimeEquals(SignTime, SBUtils.__Global.EmptyDateTime()))
                    SignTime = SBUtils.__Global.UTCNow();

				TElHashFunction HashFunc = new TElHashFunction(28930, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
				try
				{
					GenerateSignatureHash(FStorage.RootEntry, HashFunc);
					Hash = HashFunc.Finish();
					
					// Second pass: the final digest is computed over the tree digest followed by
					// FSignTime as 8 bytes. Validate repeats exactly this sequence.
					HashFunc.Reset();

					HashFunc.Update(Hash,0 , ArrayLength(Hash));
					
					SBUtils.__Global.SetLength(ref SingleHash, 8);
					SBOfficeBinaryCore.__Global.Int64ToBuffer(ref SingleHash, 0, FSignTime);
					HashFunc.Update(SingleHash, 0, ArrayLength(SingleHash));
					Hash = HashFunc.Finish();
				}
				finally
				{
					FreeObject(ref HashFunc);
				}
				
                if (FAsyncMode)
                {
					// In async mode no key is used. The request carries the digest, and FSignature
					// stays empty until CompleteAsyncSign supplies the result, although the
					// handler is already marked calculated.
					FAsyncState = SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("MainOperation", Hash, 28930, false, FAsyncData, FAsyncPars, ref OperationId);
					FSignature = SBUtils.__Global.EmptyArray();
				}
				else
				{
					TElRSAPublicKeyCrypto RSA = new TElRSAPublicKeyCrypto(SBConstants.__Global.SB_OID_RSAENCRYPTION, FCryptoProviderManager, null);
					try
					{
						RSA.KeyMaterial = FCertificate.KeyMaterial;
						RSA.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
						RSA.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
						RSA.InputIsHash = true;
						RSA.HashAlgorithm = 28930;
						RSA.UseAlgorithmPrefix = true;
						RSA.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
						
						// The first call starts with no buffer and a length of zero, so the
						// required size comes back in l. The buffer is then sized to l, the call
						// is repeated, and the buffer is trimmed to the length actually written.
						int l = 0;
						RSA.SignDetached(Hash,0, ArrayLength(Hash),ref Hash2,0, ref l);
						SBUtils.__Global.SetLength(ref Hash2, l);
						
						RSA.SignDetached(Hash, 0, ArrayLength(Hash), ref Hash2, 0, ref l);
						SBUtils.__Global.SetLength(ref Hash2, l);

						FSignature = Hash2;
					}
					finally
					{
						FreeObject(ref RSA);
					}
				}
                
                // Set in both modes. From here on the property setters and a second Sign refuse to
                // run.
                FCalculated = true;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Hash);
				SBUtils.__Global.ReleaseArray(ref Hash2);
				SBUtils.__Global.ReleaseArray(ref SingleHash);
			}
		}
		
		/// <summary>
		/// Like Sign() but replaces any current certificate with a clone of Cert. The early checks
		/// are repeated so that an already signed or detached handler keeps its certificate.
		/// </summary>
		public void Sign(TElX509Certificate Cert)
		{
			if (ArrayLength(FSignature) > 0)
				return;
			if (FStorage == null)
				throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
			if (IsCalculated)
				throw new EElOfficeSecurityError(733473, "Cannot sign (signature already calculated)");
			
			FreeObject(ref FCertificate);

            FCertificate = new TElX509Certificate(null);
		  	Cert.Clone(FCertificate, true);

			Sign();
		}

        /// <summary>
        /// The licence check runs on every call before any work is done.
        /// </summary>
        public TSBOfficeBinarySignatureValidationStatus Validate()
        {
			SBUtils.__Global.CheckLicenseKey(15);
			if (!SBUtils.__Global.SwSPackageIncluded(21))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			return ValidateLicensed();
		}

		/// <summary>What Validate does once the licence check has passed.</summary>
		internal TSBOfficeBinarySignatureValidationStatus ValidateLicensed()
		{
            if (FStorage == null)
                throw new EElOfficeSecurityError(733205, "The signature handler is not attached to a document");
            
			if (!IsCalculated)
                throw new EElOfficeSecurityError(733475, "Cannot validate (signature is not calculated)");
            
            byte[] Hash = null;
			byte[] SingleHash = null;

			try
			{
				// An async signature that has not been completed yet has an empty FSignature and
				// is reported here as invalid, not as an error.
				if (ArrayLength(FSignature) == 0)
				    return TSBOfficeBinarySignatureValidationStatus.InvalidSignature;
				if (FCertificate == null)
				    return TSBOfficeBinarySignatureValidationStatus.NoCertificate;
				
				TElHashFunction HashFunc = new TElHashFunction(28930, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
				TElRSAPublicKeyCrypto RSA = new TElRSAPublicKeyCrypto(2, FCryptoProviderManager, null);
				try
				{
					// The digest is rebuilt from the current document with the stored FSignTime,
					// so any change to a hashed stream or to the time makes verification fail.
					GenerateSignatureHash(FStorage.RootEntry, HashFunc);
					Hash = HashFunc.Finish();
					
					HashFunc.Reset();
					HashFunc.Update(Hash, 0, ArrayLength(Hash));
					SBUtils.__Global.SetLength(ref SingleHash, 8);
					SBOfficeBinaryCore.__Global.Int64ToBuffer(ref SingleHash, 0, FSignTime);
					HashFunc.Update(SingleHash, 0, ArrayLength(SingleHash));
					Hash = HashFunc.Finish();

					RSA.KeyMaterial = FCertificate.KeyMaterial;
					RSA.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
					RSA.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
					RSA.InputIsHash = true;
					RSA.HashAlgorithm = 28930;
					RSA.UseAlgorithmPrefix = true;
					RSA.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;

					TSBPublicKeyVerificationResult Res = RSA.VerifyDetached(Hash, 0, ArrayLength(Hash), FSignature, 0, ArrayLength(FSignature));
					// Only a key-not-found result maps to NoCertificate; every other non-success
					// result counts as an invalid signature.
					if (Res == TSBPublicKeyVerificationResult.pkvrSuccess)
						return TSBOfficeBinarySignatureValidationStatus.Valid;
					else if (Res == TSBPublicKeyVerificationResult.pkvrKeyNotFound)
						return TSBOfficeBinarySignatureValidationStatus.NoCertificate;
					else
						return TSBOfficeBinarySignatureValidationStatus.InvalidSignature;
				}
				finally
				{
					FreeObject(ref RSA);
					FreeObject(ref HashFunc);
				}
            }
			finally
			{
				SBUtils.__Global.ReleaseArray(ref SingleHash);
				SBUtils.__Global.ReleaseArray(ref Hash);
			}
        }
		
        /// <summary>
        /// Every InitiateAsyncSign overload follows the same pattern: it enters async mode with its
        /// parameters and data, signs, and always leaves async mode in the finally block. The state
        /// comes back even when Sign throws, and it is null when a signature already existed.
        /// </summary>
        public TElDCAsyncState InitiateAsyncSign()
        {
        	BeginAsyncOperation(null, SBUtils.__Global.EmptyArray());
			TElDCAsyncState Result;
			try
			{
				Sign();
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(TElX509Certificate Certificate)
        {
        	BeginAsyncOperation(null, SBUtils.__Global.EmptyArray());
			TElDCAsyncState Result;
			try
			{
				Sign(Certificate);
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars)
        {
        	BeginAsyncOperation(Pars, SBUtils.__Global.EmptyArray());
			TElDCAsyncState Result;
			try
			{
				Sign();
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, TElX509Certificate Certificate)
        {
        	BeginAsyncOperation(Pars, SBUtils.__Global.EmptyArray());
			TElDCAsyncState Result;
			try
			{
				Sign(Certificate);
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(byte[] AdditionalData)
        {
        	BeginAsyncOperation(null, AdditionalData);
			TElDCAsyncState Result;
			try
			{
				Sign();
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(TElX509Certificate Certificate, byte[] AdditionalData)
        {
        	BeginAsyncOperation(null, AdditionalData);
			TElDCAsyncState Result;
			try
			{
				Sign(Certificate);
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, byte[] AdditionalData)
        {
        	BeginAsyncOperation(Pars, AdditionalData);
			TElDCAsyncState Result;
			try
			{
				Sign();
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        public TElDCAsyncState InitiateAsyncSign(TElDCParameters Pars, TElX509Certificate Certificate, byte[] AdditionalData)
        {
        	BeginAsyncOperation(Pars, AdditionalData);
			TElDCAsyncState Result;
			try
			{
				Sign(Certificate);
			}
			finally
			{
				Result = EndAsyncOperation();
			}
			return Result;
        }
        
        /// <summary>
        /// Expects the state to contain an operation response message and takes its result as the
        /// signature. The digest is not recomputed here.
        /// </summary>
        public override void CompleteAsyncSign(TElDCAsyncState State)
        {
			TElDCBaseMessage Msg = State.FindMessageByType(TElDCOperationResponseMessage.MetaClass.Instance);
	    	if (Msg == null)
                throw new EElOfficeSecurityError(733512, "Bad asynchronous operation state");
                
			FSignature = (Msg as TElDCOperationResponseMessage).OperationResult;
        }
		
		public DateTime ExpireTime { get { return GetExpireTime(); } set { SetExpireTime(value); } }
		
		public DateTime SignTime { get { return GetSignTime(); } set { SetSignTime(value); } }
		
		/// <summary>
		/// The getter returns the handler's own instance, which Reset and Destroy free; the setter
		/// stores a clone.
		/// </summary>
		public TElX509Certificate Certificate { get { return FCertificate; } set { SetCertificate(value); } }
		
        public TElCustomCertStorage IntermediateCertificatesStorage { get { return FIntermediateCertificatesStorage; } }

		/// <summary>
		/// Hands out a single shared MetaClass instance, created in the static constructor, that
		/// can create handlers with or without an owner.
		/// </summary>
		public new class MetaClass : TElOfficeBinaryCustomSignatureHandler.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{
			}
			
			public new static MetaClass Instance { get { return fInstance; } }
			
			public new virtual Type ActualType { get { return typeof(TElOfficeBinaryCryptoAPISignatureHandler); } }

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override object @new(TSBComponentBase Owner)
			{
				return new TElOfficeBinaryCryptoAPISignatureHandler(Owner);
			}

			public override object @new()
			{
				return new TElOfficeBinaryCryptoAPISignatureHandler();
			}
		}

		/// <summary>
		/// Returns the shared instance, so every handler of this type reports the same MetaClass
		/// object.
		/// </summary>
		public virtual new MetaClass GetMetaClass()
        {
			return MetaClass.fInstance;
		}
	}
}
