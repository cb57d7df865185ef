using System;
using System.Collections;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCRL;
using SBCustomCertStorage;
using SBCRLStorage;
using SBOCSPClient;

namespace SBCertValidator
{
	/// <summary>
	/// Validates a certificate's chain at a moment: builds it from the certificates it is given
	/// (and the system stores when asked), checks each signature and validity period, the trust
	/// of the root and, when asked, revocation through known or retrieved CRLs and known OCSP
	/// responses. The certificates, CRLs and responses it used are collected for long-term
	/// validation data.
	/// </summary>
	public class TElX509CertificateValidator : TSBDisposableBase
	{
		/// <summary>Reason flags that Validate sets beside the vr* flags of SBX509.</summary>
		public const int vrCAUnauthorized = 64;
		public const int vrCRLNotVerified = 128;
		public const int vrOCSPNotVerified = 256;

		private const int MaxChainLength = 32;

		protected ArrayList FKnownCertificates = new ArrayList();
		protected TElMemoryCRLStorage FKnownCRLs = new TElMemoryCRLStorage();
		protected ArrayList FKnownOCSPResponses = new ArrayList();
		protected TElMemoryCertStorage FUsedCertificates = new TElMemoryCertStorage();
		protected TElMemoryCRLStorage FUsedCRLs = new TElMemoryCRLStorage();
		protected ArrayList FUsedOCSPResponses = new ArrayList();
		protected TElMemoryCertStorage FSystemCertificates;
		protected Hashtable FResults = new Hashtable();
		protected TSBBeforeCRLRetrieverUseEvent FOnBeforeCRLRetrieverUse;

		public bool UseSystemStorages { get; set; }
		public bool IgnoreSystemTrust { get; set; }
		public bool CheckCRL { get; set; } = true;
		public bool CheckOCSP { get; set; } = true;
		public bool OfflineMode { get; set; }
		/// <summary>A known OCSP response answers for its certificate beyond its NextUpdate.</summary>
		public bool PromoteLongOCSPResponses { get; set; }
		public bool CacheValidationResults { get; set; } = true;
		public bool ImplicitlyTrustSelfSignedCertificates { get; set; }

		public override void Destroy()
		{
			FKnownCRLs.Dispose();
			FUsedCertificates.CertificateList.Clear();
			FUsedCertificates.Dispose();
			FUsedCRLs.Dispose();
			if (FSystemCertificates != null)
				FSystemCertificates.Dispose();
			base.Destroy();
		}

		public void AddKnownCertificates(TElCustomCertStorage Storage)
		{
			if (Storage != null)
				for (int i = 0; i < Storage.Count; i++)
					if (IndexOf(FKnownCertificates, Storage[i]) < 0)
						FKnownCertificates.Add(Storage[i]);
		}

		public void AddKnownCRLs(TElMemoryCRLStorage Storage)
		{
			if (Storage != null)
				for (int i = 0; i < Storage.Count; i++)
					FKnownCRLs.Add(Storage[i]);
		}

		public void AddKnownOCSPResponses(TElOCSPResponse Response)
		{
			if (Response != null)
				FKnownOCSPResponses.Add(Response);
		}

		/// <summary>
		/// Validates Certificate at ValidityMoment with AdditionalCertificates as further chain
		/// candidates. With CompleteChainValidation the chain must reach a trusted root and every
		/// certificate in it is checked for revocation; otherwise only the end certificate is.
		/// </summary>
		public void Validate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, DateTime ValidityMoment, ref TSBCertificateValidity Validity, ref int Reason)
		{
			string Key = null;
			if (CacheValidationResults)
			{
				Key = Convert.ToBase64String(Certificate.CertificateBinary) + "/" + CompleteChainValidation + "/" + ValidityMoment.Ticks;
				if (FResults.ContainsKey(Key))
				{
					int[] Cached = (int[])FResults[Key];
					Validity = (TSBCertificateValidity)Cached[0];
					Reason = Cached[1];
					return;
				}
			}
			Reason = 0;
			ArrayList Chain = BuildChain(Certificate, AdditionalCertificates);
			TElX509Certificate Top = (TElX509Certificate)Chain[Chain.Count - 1];
			bool Complete = Top.SelfSigned;

			for (int i = 0; i < Chain.Count; i++)
			{
				TElX509Certificate Cert = (TElX509Certificate)Chain[i];
				TElX509Certificate Issuer = (i + 1 < Chain.Count) ? (TElX509Certificate)Chain[i + 1] : (Cert.SelfSigned ? Cert : null);
				if (ValidityMoment < Cert.ValidFrom)
					Reason |= SBX509.__Global.vrNotYetValid;
				if (ValidityMoment > Cert.ValidTo)
					Reason |= SBX509.__Global.vrExpired;
				if ((Issuer != null) && !Cert.ValidateWithCA(Issuer))
					Reason |= SBX509.__Global.vrInvalidSignature;
				if ((Issuer != null) && (Issuer != Cert) && !IsCA(Issuer))
					Reason |= vrCAUnauthorized;
				if ((Issuer != null) && (Issuer != Cert) && ((i == 0) || CompleteChainValidation))
					Reason |= CheckRevocation(Cert, Issuer, ValidityMoment);
				AddUsed(Cert);
			}

			if (!Complete)
				Reason |= SBX509.__Global.vrUnknownCA;
			if (Reason != 0)
				Validity = (!Complete && CompleteChainValidation && ((Reason & ~SBX509.__Global.vrUnknownCA) == 0)) ? TSBCertificateValidity.cvChainUnvalidated : TSBCertificateValidity.cvInvalid;
			else if (!IsTrusted(Top))
				Validity = (Chain.Count == 1) ? TSBCertificateValidity.cvSelfSigned : TSBCertificateValidity.cvInvalid;
			else
				Validity = TSBCertificateValidity.cvOk;
			if ((Validity == TSBCertificateValidity.cvInvalid) && (Reason == 0))
				Reason = SBX509.__Global.vrUnknownCA;
			if (Key != null)
				FResults[Key] = new int[] { (int)Validity, Reason };
		}

		/// <summary>The chain from Certificate up to a self-signed root, or as far as issuers are found.</summary>
		protected ArrayList BuildChain(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates)
		{
			ArrayList Chain = new ArrayList();
			Chain.Add(Certificate);
			TElX509Certificate Current = Certificate;
			while (!Current.SelfSigned && (Chain.Count < MaxChainLength))
			{
				TElX509Certificate Issuer = FindIssuer(Current, AdditionalCertificates);
				if (Issuer == null)
					Issuer = FindIssuer(Current, FKnownCertificates);
				if ((Issuer == null) && UseSystemStorages)
					Issuer = FindIssuer(Current, GetSystemCertificates());
				if ((Issuer == null) || Chain.Contains(Issuer))
					break;
				Chain.Add(Issuer);
				Current = Issuer;
			}
			return Chain;
		}

		protected TElX509Certificate FindIssuer(TElX509Certificate Cert, TElCustomCertStorage Storage)
		{
			ArrayList Candidates = new ArrayList();
			for (int i = 0; (Storage != null) && (i < Storage.Count); i++)
				Candidates.Add(Storage[i]);
			return FindIssuer(Cert, Candidates);
		}

		protected TElX509Certificate FindIssuer(TElX509Certificate Cert, ArrayList Candidates)
		{
			foreach (TElX509Certificate Candidate in Candidates)
				if (SBRDN.__Global.CompareRDN(Candidate.SubjectRDN, Cert.IssuerRDN) && Cert.ValidateWithCA(Candidate))
					return Candidate;
			return null;
		}

		/// <summary>The index of the certificate with the same encoding, or -1.</summary>
		protected static int IndexOf(IList Certificates, TElX509Certificate Cert)
		{
			for (int i = 0; i < Certificates.Count; i++)
				if (SBUtils.__Global.CompareContent(((TElX509Certificate)Certificates[i]).CertificateBinary, Cert.CertificateBinary))
					return i;
			return -1;
		}

		protected bool IsCA(TElX509Certificate Cert)
		{
			TElBasicConstraintsExtension BC = Cert.Extensions.BasicConstraints;
			// version 1 certificates carry no extensions and are taken as they stand
			return (Cert.Version < 3) || ((BC != null) && BC.CA);
		}

		protected bool IsTrusted(TElX509Certificate Root)
		{
			if (ImplicitlyTrustSelfSignedCertificates && Root.SelfSigned)
				return true;
			if (UseSystemStorages && !IgnoreSystemTrust)
			{
				TElMemoryCertStorage System = GetSystemCertificates();
				for (int i = 0; i < System.Count; i++)
					if (SBUtils.__Global.CompareContent(System[i].CertificateBinary, Root.CertificateBinary))
						return true;
			}
			return false;
		}

		/// <summary>The roots and intermediates of the system's stores, read once.</summary>
		protected TElMemoryCertStorage GetSystemCertificates()
		{
			if (FSystemCertificates == null)
			{
				FSystemCertificates = new TElMemoryCertStorage();
				foreach (System.Security.Cryptography.X509Certificates.StoreName Name in new[] { System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority })
				{
					System.Security.Cryptography.X509Certificates.X509Store Store = new System.Security.Cryptography.X509Certificates.X509Store(Name, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
					try
					{
						Store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
						foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 C in Store.Certificates)
						{
							TElX509Certificate Cert = new TElX509Certificate();
							byte[] Raw = C.RawData;
							Cert.LoadFromBuffer(Raw, 0, Raw.Length);
							FSystemCertificates.Add(Cert, false);
						}
					}
					catch (System.Security.Cryptography.CryptographicException)
					{
					}
					finally
					{
						Store.Close();
					}
				}
			}
			return FSystemCertificates;
		}

		/// <summary>
		/// The revocation reason flags of Cert: vrRevoked when a CRL or OCSP response from its issuer
		/// revokes it at Moment, the not-verified flags when checks were asked for and none answered.
		/// </summary>
		protected int CheckRevocation(TElX509Certificate Cert, TElX509Certificate Issuer, DateTime Moment)
		{
			if (CheckOCSP)
			{
				foreach (TElOCSPResponse Response in FKnownOCSPResponses)
				{
					int Index = Response.FindResponse(Cert, Issuer);
					if ((Index < 0) || !ResponseSignedBy(Response, Issuer))
						continue;
					TElOCSPSingleResponse Single = Response[Index];
					if ((Single.ThisUpdate > Moment) && !PromoteLongOCSPResponses)
						continue;
					if ((Single.NextUpdate != DateTime.FromOADate(0)) && (Single.NextUpdate < Moment) && !PromoteLongOCSPResponses)
						continue;
					if (!FUsedOCSPResponses.Contains(Response))
						FUsedOCSPResponses.Add(Response);
					if (Single.CertStatus == SBOCSPCommon.__Global.csRevoked)
						return (Single.RevocationTime <= Moment) ? SBX509.__Global.vrRevoked : 0;
					if (Single.CertStatus == SBOCSPCommon.__Global.csGood)
						return 0;
				}
			}
			if (CheckCRL)
			{
				TElCertificateRevocationList CRL = FindCRL(Cert, Issuer, FKnownCRLs);
				if ((CRL == null) && !OfflineMode)
					CRL = RetrieveCRL(Cert, Issuer);
				if (CRL != null)
				{
					AddUsed(CRL);
					TElRevocationItem Item = CRL.GetCertItem(Cert);
					return ((Item != null) && (Item.RevocationDate <= Moment)) ? SBX509.__Global.vrRevoked : 0;
				}
			}
			return (CheckCRL ? vrCRLNotVerified : 0) | (CheckOCSP ? vrOCSPNotVerified : 0);
		}

		/// <summary>
		/// True when the response's signature verifies with its responder certificate (from the
		/// response or the known certificates), and that is the issuer or a certificate it issued.
		/// </summary>
		protected bool ResponseSignedBy(TElOCSPResponse Response, TElX509Certificate Issuer)
		{
			TElX509Certificate Responder = null;
			SBCMSUtils.TSBCMSCertificateNeededEvent Saved = Response.OnCertificateNeeded;
			Response.OnCertificateNeeded = (object Sender, TElCertificateLookup Lookup, ref TElX509Certificate Cert) =>
			{
				ArrayList Candidates = new ArrayList(FKnownCertificates);
				Candidates.Add(Issuer);
				foreach (TElX509Certificate Candidate in Candidates)
					if (((Lookup.Criteria & 2) != 0) ? SBRDN.__Global.CompareRDN(Candidate.SubjectRDN, Lookup.SubjectRDN) : SBUtils.__Global.CompareContent(SBUtils.__Global.StructureToByteArray(Candidate.GetKeyHashSHA1()), Lookup.PublicKeyHash))
						Cert = Candidate;
				Responder = Cert;
			};
			try
			{
				if (Response.Validate() != SBPKICommon.TSBCMSSignatureValidity.csvValid)
					return false;
			}
			finally
			{
				Response.OnCertificateNeeded = Saved;
			}
			for (int i = 0; (Responder == null) && (i < Response.Certificates.Count); i++)
				if (SBRDN.__Global.CompareRDN(Response.Certificates[i].SubjectRDN, Response.ResponderID.Name) ||
					SBUtils.__Global.CompareContent(SBUtils.__Global.StructureToByteArray(Response.Certificates[i].GetKeyHashSHA1()), Response.ResponderID.SHA1KeyHash))
					Responder = Response.Certificates[i];
			return (Responder != null) && (SBUtils.__Global.CompareContent(Responder.CertificateBinary, Issuer.CertificateBinary) || Responder.ValidateWithCA(Issuer));
		}

		protected TElCertificateRevocationList FindCRL(TElX509Certificate Cert, TElX509Certificate Issuer, TElMemoryCRLStorage Storage)
		{
			for (int i = 0; i < Storage.Count; i++)
				if (SBRDN.__Global.CompareRDN(Storage[i].Issuer, Cert.IssuerRDN) && (Storage[i].Validate(Issuer) == 0))
					return Storage[i];
			return null;
		}

		/// <summary>The CRL of the first distribution point that a registered retriever can fetch.</summary>
		protected TElCertificateRevocationList RetrieveCRL(TElX509Certificate Cert, TElX509Certificate Issuer)
		{
			TElCRLDistributionPointsExtension Points = Cert.Extensions.CRLDistributionPoints;
			if (Points == null)
				return null;
			for (int i = 0; i < Points.Count; i++)
			{
				TElGeneralNames Names = Points[i].Name;
				for (int j = 0; (Names != null) && (j < Names.Count); j++)
				{
					TSBGeneralName NameType = Names[j].NameType;
					string Location = Names[j].UniformResourceIdentifier;
					TElCustomCRLRetriever Retriever = SBCRLStorage.__Global.CRLManagerAddRef().FindCRLRetriever(NameType, Location, this);
					if (FOnBeforeCRLRetrieverUse != null)
						FOnBeforeCRLRetrieverUse(this, Cert, Issuer, NameType, Location, ref Retriever);
					if (Retriever == null)
						continue;
					TElCertificateRevocationList CRL = Retriever.GetCRL(Cert, Issuer, NameType, Location) as TElCertificateRevocationList;
					if ((CRL != null) && (CRL.Validate(Issuer) == 0))
					{
						FKnownCRLs.Add(CRL);
						return CRL;
					}
				}
			}
			return null;
		}

		/// <summary>The used certificates are the ones validated, held as they are (not copied).</summary>
		protected void AddUsed(TElX509Certificate Cert)
		{
			if (IndexOf(FUsedCertificates.CertificateList, Cert) < 0)
				FUsedCertificates.CertificateList.Add(Cert);
		}

		protected void AddUsed(TElCertificateRevocationList CRL)
		{
			for (int i = 0; i < FUsedCRLs.Count; i++)
				if (FUsedCRLs[i].SameCRL(CRL, true))
					return;
			FUsedCRLs.Add(CRL);
		}

		/// <summary>The certificates of the chains validated so far.</summary>
		public TElMemoryCertStorage UsedCertificates
		{
			get { return FUsedCertificates; }
		}

		/// <summary>The revocation lists that answered for a certificate.</summary>
		public TElMemoryCRLStorage UsedCRLs
		{
			get { return FUsedCRLs; }
		}

		/// <summary>The OCSP responses (TElOCSPResponse) that answered for a certificate.</summary>
		public ArrayList UsedOCSPResponses
		{
			get { return FUsedOCSPResponses; }
		}

		public event TSBBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse
		{
			add { FOnBeforeCRLRetrieverUse = (TSBBeforeCRLRetrieverUseEvent)Delegate.Combine(FOnBeforeCRLRetrieverUse, value); }
			remove { FOnBeforeCRLRetrieverUse = (TSBBeforeCRLRetrieverUseEvent)Delegate.Remove(FOnBeforeCRLRetrieverUse, value); }
		}
	}
}
