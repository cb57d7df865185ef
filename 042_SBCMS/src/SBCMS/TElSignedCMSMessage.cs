/*
 * Wraps a PKCS#7 signed-data structure held in FMessage and keeps a list of TElCMSSignature
 * wrappers, content settings and certificate, CRL and OCSP stores alongside it. AfterLoad builds
 * one wrapper per signer after a message is read. BeforeSave rebuilds the signer list and content
 * parts from the wrappers before writing, so edits made through the wrappers reach FMessage only
 * on save. Reset empties the wrappers and restores signed-data defaults. ExtractAllCertificates
 * gathers the message's certificates, plus those carried by signatures, countersignatures and
 * timestamps at any depth, into one memory store.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBConstants;
using SBPKCS7;
using SBPKCS7Utils;
using SBX509;
using SBRDN;
using SBASN1Tree;
using SBPGPKeys;
using SBPGPUtils;
using SBSHA;
using SBCustomCertStorage;
using SBCRL;
using SBCRLStorage;
using SBTSPCommon;
using SBTSPClient;
using SBPGPKeys;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBSharedResource;
using SBHashFunction;
using static SBUtils.__Global;
using static SBConstants.__Global;




namespace SBCMS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElSignedCMSMessage : TElCMSMessage
	{
		protected internal byte[] FContentType;
		
		protected internal TElMemoryCRLStorage FCRLs;
		protected internal SBOCSPStorage.TElOCSPResponseStorage FOCSPResponses = new SBOCSPStorage.TElOCSPResponseStorage();
		

		protected internal ArrayList FSignatures;
		
		protected internal bool FDetached;
		
		protected internal TElCustomCertStorage FCertStorage;
		
		protected internal TElCMSContentHash FContentHash;
		
		protected internal int FContentVersion;
		
		
		
		protected internal bool GetUseImplicitContent()
		{
			if (FMessage != null)
				return FMessage.UseImplicitContent;
			else
				return false;
		}
		
		protected internal void SetUseImplicitContent(bool Value)
		{
			if (FMessage != null)
				FMessage.UseImplicitContent = Value;
		}
		
		protected internal virtual TElMemoryCertStorage GetCertificates()
		{
			TElMemoryCertStorage Result = null;
			// Null unless the message, its signed data and its certificate store all exist.
			if ( (FMessage != null) && (FMessage.SignedData != null) && (FMessage.SignedData.Certificates != null) )
				Result = FMessage.SignedData.Certificates;
			return Result;
		}
		
		protected internal int GetSignatureCount()
		{
			return FSignatures.Count;
		}
		
		protected internal override void AfterLoad()
		{
			// Rejects any loaded content type other than signed data before SignedData is touched.
			if (FMessage.ContentType != TSBPKCS7ContentType.ctSignedData)
  				throw new EElCMSError("No signed data found");

			// SetupSignatureRefs appends to FSignatures without clearing it, so wrappers already
			// in the list stay there.
			SetupSignatureRefs();

			// An existing content object is kept, and otherwise content is read from the signed
			// data. A zero-sized content marks the message detached.
			if (FContent == null)
				FContent = new TElCMSContent(FMessage.SignedData);
			FDetached = FContent.Size == 0;
			FContentType = FMessage.SignedData.ContentType;
			FContentVersion = FMessage.SignedData.Version;
		}
		
		protected internal override void BeforeSave()
		{
			int SigIdx;
			FMessage.ContentType = TSBPKCS7ContentType.ctSignedData;
			
			// All existing signers are removed first, so the saved message holds exactly one
			// signer per wrapper, in wrapper order.
			while (FMessage.SignedData.SignerCount > 0)
			{
				FMessage.SignedData.RemoveSigner(0);
			}
			int stop__2 = SignatureCount - 1;
            SigIdx = 0;
			if (SigIdx <= stop__2)
			{
                stop__2++;
				do
				{
					// Each wrapper's own BeforeSave runs before its FPKCS7Signer is copied, so the
					// copy reflects the wrapper's latest state.
					this[SigIdx].BeforeSave();

					int SignerIdx = FMessage.SignedData.AddSigner();
					FMessage.SignedData[SignerIdx].Assign(this[SigIdx].FPKCS7Signer);
					SigIdx++;
				} while(SigIdx != stop__2);
			}



			FMessage.SignedData.Version = FContentVersion;
			FMessage.SignedData.ContentType = FContentType;
			FMessage.SignedData.ClearContentParts();
			// A detached message saves with no content parts, since ClearContentParts has already
			// emptied them. Otherwise each content source is cloned into a fresh part, in source
			// order.
			if (!Detached)
			{
				int stop__5 = Content.GetSourceCount() - 1;
                SigIdx = 0;
				if (SigIdx <= stop__5)
				{
                    stop__5++;
					do
					{
						int PartIdx = FMessage.SignedData.AddContentPart();
						
						Content.GetSource(SigIdx).Clone(FMessage.SignedData.get_ContentParts(PartIdx));
						SigIdx++;
					} while(SigIdx != stop__5);
				}
			}
			
		}
		
		protected internal override void Reset()
		{
			// Skips clearing when the signature list has not been created.
			if (FSignatures != null)
				ClearSignatures();

			base.Reset();

			FMessage.ContentType = TSBPKCS7ContentType.ctSignedData;
			FMessage.SignedData.Version = FContentVersion;
			// The signed data returns to the data OID, but FContentType is left as it was, so the
			// next BeforeSave writes FContentType back over it.
			FMessage.SignedData.ContentType = SB_OID_PKCS7_DATA;
		}	
		
		protected internal virtual void SetupSignatureRefs()
		{
			int SigIdx;
			TElCMSSignature Sig;
			int stop__2 = FMessage.SignedData.SignerCount - 1;
            SigIdx = 0;
			if (SigIdx <= stop__2)
			{
                stop__2++;
				do
				{
					// Each wrapper is bound to the existing signer at the same index instead of a
					// new one.
					Sig = new TElCMSSignature(this, FMessage.SignedData[SigIdx]);
					FSignatures.Add(Sig);
					SigIdx++;
				} while(SigIdx != stop__2);
			}
		}
		
		protected internal void SetCertStorage(TElCustomCertStorage Value)
		{
			if (FCertStorage != Value)
				FCertStorage = Value;
		}
		
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
  			{
				try
  				{
					if (Disposing)
					{
						ClearSignatures();
						object _T1;
						 _T1 = FSignatures;
						FreeAndNil(ref _T1);
						FSignatures  = _T1 as ArrayList;
						
						
						 _T1 = FCRLs;
						FreeAndNil(ref _T1);
						FCRLs  = _T1 as TElMemoryCRLStorage;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElCMSSignature GetSignature(int Index)
		{
			return FSignatures[Index] as TElCMSSignature;
		}
		
		public TElSignedCMSMessage() : base()
		{
			// Defaults are attached content, the data content type and version 3. BeforeSave
			// writes these unless Detached, ContentType or ContentVersion change them.
			FSignatures = new ArrayList();
			FDetached = false;
			FContentType = SB_OID_PKCS7_DATA;
			FContentVersion = 3;
			FCRLs = new TElMemoryCRLStorage();




			FContentHash = new TElCMSContentHash();
		}

		public int AddSignature()
		{
			// Unlike SetupSignatureRefs, the wrapper is built from this message alone. It joins
			// the signed data's signer list only when BeforeSave runs.
			TElCMSSignature Sig = new TElCMSSignature(this);
			return FSignatures.Add(Sig);
		}
		
		public void RemoveSignature(int Index)
		{
			FSignatures.RemoveAt(Index);
		}
		
		public void ClearSignatures()
		{
			FSignatures.Clear();
		}
		
		public void ExtractAllCertificates(TElMemoryCertStorage Storage)
		{
			ExtractAllCertificates(Storage, false);
		}

		/// <summary>
		/// ExtractAllCertificates for a reader past the licence check of its own (Checked: each
		/// ExportTo is what follows its check).
		/// </summary>
		internal void ExtractAllCertificates(TElMemoryCertStorage Storage, bool Checked)
		{
			if (Certificates != null)
				Export(Certificates, Storage, Checked);
			int SigIdx;
			int stop__2 = SignatureCount - 1;
            SigIdx = 0;
			if (SigIdx <= stop__2)
			{
                stop__2++;
				do
				{
					ExtractCertsFromSignature(this[SigIdx], Storage, Checked);
					SigIdx++;
				} while(SigIdx != stop__2);
			}
		}
		
		
		public byte[] ContentType
		{
			get
			{
				return FContentType;
			}
			
			set
			{
				FContentType  = value;
			}
		}
		
		public int ContentVersion
		{
			get
			{
				return FContentVersion;
			}
			
			set
			{
				FContentVersion  = value;
			}
		}
		
		public TElMemoryCertStorage Certificates
		{
			get
			{
				return GetCertificates();
			}
		}
		
		protected internal virtual TElMemoryCRLStorage GetCRLs()
		{
			// CRLs are read from the signed data itself, while OCSP responses come from
			// FOCSPResponses held by this object.
			return FMessage.SignedData.CRLs;
		}

		protected internal virtual SBOCSPStorage.TElOCSPResponseStorage GetOCSPResponses()
		{
			return FOCSPResponses;
		}

		/// <summary>
		/// OCSP responses kept with the message as revocation data.
		/// </summary>
		public SBOCSPStorage.TElOCSPResponseStorage OCSPResponses
		{
			get { return GetOCSPResponses(); }
		}

		public TElMemoryCRLStorage CRLs
		{
			get
			{
				return GetCRLs();
			}
		}
		
		public TElCMSSignature this[int Index]
		{
			get
			{
				return GetSignature(Index);
			}
		}
		
		public TElCMSSignature get_Signatures(int Index)
		{
			return GetSignature(Index);
		}
		
		public int SignatureCount
		{
			get
			{
				return GetSignatureCount();
			}
		}
		
		public override bool Detached
		{
			get
			{
				return FDetached;
			}
			
			set
			{
				FDetached  = value;
			}
		}
		
		public bool UseImplicitContent
		{
			get
			{
				return GetUseImplicitContent();
			}
			
			set
			{
				SetUseImplicitContent(value);
			}
		}

		public TElCustomCertStorage CertStorage
		{
			get
			{
				return FCertStorage;
			}
			
			set
			{
				SetCertStorage(value);
			}
		}
		
		/// <summary>
		/// Checked selects ExportToChecked over ExportTo, and the same flag is passed through every
		/// recursive call below.
		/// </summary>
		static void Export(TElCustomCertStorage From, TElMemoryCertStorage Storage, bool Checked)
		{
			if (Checked)
				From.ExportToChecked(Storage);
			else
				From.ExportTo(Storage);
		}

		/// <summary>
		/// Countersignatures are handled by calling this method again. Each timestamp and
		/// validation timestamp goes through ExtractCertsFromTimestamp, which calls back here for
		/// the timestamp's own signatures, so certificates at any nesting depth land in Storage.
		/// </summary>
		void ExtractCertsFromSignature(TElCMSSignature Sig, TElMemoryCertStorage Storage, bool Checked)
		{
			Export(Sig.CertificateValues, Storage, Checked);
			int AttrIdx;
			int stop__1 = Sig.CountersignatureCount - 1;
            AttrIdx = 0;
			if (AttrIdx <= stop__1)
			{
                stop__1++;
				do
				{
					ExtractCertsFromSignature(Sig[AttrIdx], Storage, Checked);
					AttrIdx++;
				} while(AttrIdx != stop__1);
			}
			stop__1 = Sig.TimestampCount - 1;
            AttrIdx = 0;
			if (AttrIdx <= stop__1)
			{
                stop__1++;
				do
				{
					ExtractCertsFromTimestamp(Sig.get_Timestamps(AttrIdx), Storage, Checked);
					AttrIdx++;
				} while(AttrIdx != stop__1);
			}
			stop__1 = Sig.ValidationTimestampCount - 1;
            AttrIdx = 0;
			if (AttrIdx <= stop__1)
			{
                stop__1++;
				do
				{
					ExtractCertsFromTimestamp(Sig.get_ValidationTimestamps(AttrIdx), Storage, Checked);
					AttrIdx++;
				} while(AttrIdx != stop__1);
			}
		}
		
		void ExtractCertsFromTimestamp(TElCMSTimestamp Tsp, TElMemoryCertStorage Storage, bool Checked)
		{
			Export(Tsp.FCertificates, Storage, Checked);
			int SigIdx;
			int stop__2 = Tsp.SignatureCount - 1;
            SigIdx = 0;
			if (SigIdx <= stop__2)
			{
                stop__2++;
				do
				{
					ExtractCertsFromSignature(Tsp[SigIdx], Storage, Checked);
					SigIdx++;
				} while(SigIdx != stop__2);
			}
		}
	}
}
