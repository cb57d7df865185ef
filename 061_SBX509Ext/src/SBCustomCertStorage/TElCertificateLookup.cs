using System;
using System.ComponentModel;
using SBUtils;
using SBStringList;
using SBRDN;
using SBX509;
using SBX509Ext;

namespace SBCustomCertStorage
{
	/// <summary>
	/// Search criteria for TElCustomCertStorage.FindFirst/FindNext. Criteria is a set of lc* bits
	/// (SBCustomCertStorage.__Global); Options a set of lo* bits: loExactMatch compares names
	/// whole (otherwise the certificate's name need only contain the given pairs), loMatchAll asks
	/// every criterion to hold (otherwise one is enough), loCompareRDNAsStrings compares values as
	/// text. FLastIndex is where the last search stopped.
	/// </summary>
	public class TElCertificateLookup : TSBDisposableBase
	{
		public const short loCompareRDNAsStrings = 4;

		protected internal int FLastIndex;
		protected int FCriteria;
		protected int FOptions;
		protected TElRelativeDistinguishedName FIssuerRDN;
		protected TElRelativeDistinguishedName FSubjectRDN;
		protected DateTime FValidFrom;
		protected DateTime FValidTo;
		protected int FDateLookupOptions;
		protected int FPublicKeyAlgorithm;
		protected int FSignatureAlgorithm;
		protected int FPublicKeySizeMin;
		protected int FPublicKeySizeMax;
		protected byte[] FAuthorityKeyIdentifier;
		protected byte[] FSubjectKeyIdentifier;
		protected int FKeyUsage;
		protected int FKeyUsageLookupOptions;
		protected TElStringList FEmailAddresses;
		protected byte[] FSerialNumber;
		protected byte[] FPublicKeyHash;
		protected int FPublicKeyHashAlgorithm;
		protected byte[] FCertificateHash;
		protected int FCertificateHashAlgorithm;

		public TElCertificateLookup(Component AOwner)
		{
			FLastIndex = -1;
			FIssuerRDN = new TElRelativeDistinguishedName();
			FSubjectRDN = new TElRelativeDistinguishedName();
			FEmailAddresses = new TElStringList();
			FPublicKeyAlgorithm = SBConstants.__Global.SB_CERT_ALGORITHM_UNKNOWN;
			FSignatureAlgorithm = SBConstants.__Global.SB_CERT_ALGORITHM_UNKNOWN;
			FPublicKeyHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			FCertificateHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			FOptions = __Global.loExactMatch | __Global.loMatchAll;
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				FreeAndNil(ref FIssuerRDN);
				FreeAndNil(ref FSubjectRDN);
				FreeAndNil(ref FEmailAddresses);
			}
			base.Dispose(Disposing);
		}

		static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object o = Obj;
			SBUtils.__Global.FreeAndNil(ref o);
			Obj = null;
		}

		/// <summary>
		/// The index of the next certificate of Storage (after FLastIndex) that meets the
		/// criteria, or -1 when none is left.
		/// </summary>
		public int FindNext(TElCustomCertStorage Storage)
		{
			int i;
			int stop = Storage.Count - 1;
			for (i = FLastIndex + 1; i <= stop; i++)
			{
				if (Matches(Storage[i]))
				{
					FLastIndex = i;
					return i;
				}
			}
			FLastIndex = Storage.Count;
			return -1;
		}

		/// <summary>
		/// Whether Cert meets the criteria under the options. No criteria: every certificate does.
		/// </summary>
		public virtual bool Matches(TElX509Certificate Cert)
		{
			if (Cert == null)
				return false;
			bool all = (FOptions & __Global.loMatchAll) != 0;
			bool any = false;
			int bit;
			for (bit = 1; bit <= __Global.lcCertificateHash; bit <<= 1)
			{
				if ((FCriteria & bit) == 0)
					continue;
				bool m = MatchCriterion(Cert, bit);
				if (all && !m)
					return false;
				if (m)
					any = true;
			}
			return all || any || FCriteria == 0;
		}

		protected bool MatchCriterion(TElX509Certificate Cert, int Criterion)
		{
			switch (Criterion)
			{
				case __Global.lcIssuer:
					return MatchRDN(Cert.IssuerRDN, FIssuerRDN);
				case __Global.lcSubject:
					return MatchRDN(Cert.SubjectRDN, FSubjectRDN);
				case __Global.lcValidity:
					return MatchValidity(Cert);
				case __Global.lcPublicKeyAlgorithm:
					return Cert.PublicKeyAlgorithm == FPublicKeyAlgorithm;
				case __Global.lcSignatureAlgorithm:
					return Cert.SignatureAlgorithm == FSignatureAlgorithm;
				case __Global.lcPublicKeySize:
				{
					int size = Cert.GetPublicKeySize();
					return (FPublicKeySizeMin <= 0 || size >= FPublicKeySizeMin) && (FPublicKeySizeMax <= 0 || size <= FPublicKeySizeMax);
				}
				case __Global.lcAuthorityKeyIdentifier:
					return (Cert.Extensions.Included & 1) != 0 && SBUtils.__Global.CompareContent(Cert.Extensions.AuthorityKeyIdentifier.KeyIdentifier, FAuthorityKeyIdentifier);
				case __Global.lcSubjectKeyIdentifier:
					return (Cert.Extensions.Included & 2) != 0 && SBUtils.__Global.CompareContent(Cert.Extensions.SubjectKeyIdentifier.KeyIdentifier, FSubjectKeyIdentifier);
				case __Global.lcKeyUsage:
					return MatchKeyUsage(Cert);
				case __Global.lcEmail:
					return MatchEmail(Cert);
				case __Global.lcSerialNumber:
					return SBUtils.__Global.CompareContent(TrimZeros(Cert.SerialNumber), TrimZeros(FSerialNumber));
				case __Global.lcPublicKeyHash:
					return SBUtils.__Global.CompareContent(PublicKeyHashOf(Cert, FPublicKeyHashAlgorithm), FPublicKeyHash);
				case __Global.lcCertificateHash:
					return SBUtils.__Global.CompareContent(HashOf(Cert.CertificateBinary, FCertificateHashAlgorithm), FCertificateHash);
			}
			return false;
		}

		protected bool MatchRDN(TElRelativeDistinguishedName CertName, TElRelativeDistinguishedName Wanted)
		{
			if ((FOptions & loCompareRDNAsStrings) != 0)
			{
				if ((FOptions & __Global.loExactMatch) != 0)
					return SBRDN.__Global.NonstrictCompareRDNAsStrings(CertName, Wanted) && CertName.Count == Wanted.Count;
				return CertName.Contains(Wanted, true);
			}
			if ((FOptions & __Global.loExactMatch) != 0)
				return SBRDN.__Global.CompareRDN(CertName, Wanted);
			return CertName.Contains(Wanted, SBRDN.__Global.IgnoreTagsWhenComparingRDNs);
		}

		protected bool MatchValidity(TElX509Certificate Cert)
		{
			// dloBefore: valid no later than ValidTo; dloAfter: valid from ValidFrom on;
			// dloBetween: the whole validity lies between the two.
			if ((FDateLookupOptions & __Global.dloBetween) != 0)
				return Cert.ValidFrom >= FValidFrom && Cert.ValidTo <= FValidTo;
			bool r = true;
			if ((FDateLookupOptions & __Global.dloAfter) != 0)
				r = r && Cert.ValidFrom >= FValidFrom;
			if ((FDateLookupOptions & __Global.dloBefore) != 0)
				r = r && Cert.ValidTo <= FValidTo;
			if (FDateLookupOptions == 0)
				r = Cert.ValidFrom <= FValidFrom && Cert.ValidTo >= FValidTo;
			return r;
		}

		/// <summary>
		/// KeyUsage bits, in the order of the key-usage extension: 1 digitalSignature,
		/// 2 nonRepudiation, 4 keyEncipherment, 8 dataEncipherment, 16 keyAgreement, 32 keyCertSign,
		/// 64 cRLSign, 128 encipherOnly, 256 decipherOnly. A certificate without the extension may
		/// be used for all.
		/// </summary>
		protected bool MatchKeyUsage(TElX509Certificate Cert)
		{
			if ((Cert.Extensions.Included & 4) == 0)
				return true;
			TElKeyUsageExtension ku = Cert.Extensions.KeyUsage;
			int have = (ku.DigitalSignature ? 1 : 0) | (ku.NonRepudiation ? 2 : 0) | (ku.KeyEncipherment ? 4 : 0)
				| (ku.DataEncipherment ? 8 : 0) | (ku.KeyAgreement ? 16 : 0) | (ku.KeyCertSign ? 32 : 0)
				| (ku.CRLSign ? 64 : 0) | (ku.EncipherOnly ? 128 : 0) | (ku.DecipherOnly ? 256 : 0);
			if ((FKeyUsageLookupOptions & __Global.kuloMatchAll) != 0)
				return (have & FKeyUsage) == FKeyUsage;
			return (have & FKeyUsage) != 0 || FKeyUsage == 0;
		}

		protected bool MatchEmail(TElX509Certificate Cert)
		{
			int i, j;
			for (i = 0; i < FEmailAddresses.Count; i++)
			{
				string wanted = FEmailAddresses[i];
				System.Collections.ArrayList found = new System.Collections.ArrayList();
				Cert.SubjectRDN.GetValuesByOID(SBConstants.__Global.SB_CERT_OID_EMAIL, found);
				for (j = 0; j < found.Count; j++)
					if (string.Equals(SBUtils.__Global.StringOfBytes((byte[])found[j]), wanted, StringComparison.OrdinalIgnoreCase))
						return true;
				if ((Cert.Extensions.Included & 256) != 0)
				{
					SBX509Ext.TElGeneralNames names = Cert.Extensions.SubjectAlternativeName.Content;
					for (j = 0; j < names.Count; j++)
						if (names[j].NameType == TSBGeneralName.gnRFC822Name && string.Equals(names[j].RFC822Name, wanted, StringComparison.OrdinalIgnoreCase))
							return true;
				}
			}
			return false;
		}

		static byte[] TrimZeros(byte[] V)
		{
			if (V == null)
				return new byte[0];
			int i = 0;
			while (i < V.Length - 1 && V[i] == 0)
				i++;
			return SBUtils.__Global.CloneBuffer(V, i, V.Length - i);
		}

		static byte[] HashOf(byte[] Data, int Algorithm)
		{
			if (Data == null)
				return null;
			SBHashFunction.TElHashFunction h = new SBHashFunction.TElHashFunction(Algorithm);
			try
			{
				h.Update(Data, 0, Data.Length);
				return h.Finish();
			}
			finally
			{
				h.Dispose();
			}
		}

		static byte[] PublicKeyHashOf(TElX509Certificate Cert, int Algorithm)
		{
			if (Algorithm == SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
				return SBUtils.__Global.DigestToBinary160(Cert.GetKeyHashSHA1());
			byte[] blob;
			Cert.GetPublicKeyBlob(out blob);
			return HashOf(blob, Algorithm);
		}

		public int Criteria
		{
			get { return FCriteria; }
			set { FCriteria = value; }
		}

		public int Options
		{
			get { return FOptions; }
			set { FOptions = value; }
		}

		public TElRelativeDistinguishedName IssuerRDN
		{
			get { return FIssuerRDN; }
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get { return FSubjectRDN; }
		}

		public DateTime ValidFrom
		{
			get { return FValidFrom; }
			set { FValidFrom = value; }
		}

		public DateTime ValidTo
		{
			get { return FValidTo; }
			set { FValidTo = value; }
		}

		public int DateLookupOptions
		{
			get { return FDateLookupOptions; }
			set { FDateLookupOptions = value; }
		}

		public int PublicKeyAlgorithm
		{
			get { return FPublicKeyAlgorithm; }
			set { FPublicKeyAlgorithm = value; }
		}

		public int SignatureAlgorithm
		{
			get { return FSignatureAlgorithm; }
			set { FSignatureAlgorithm = value; }
		}

		public int PublicKeySizeMin
		{
			get { return FPublicKeySizeMin; }
			set { FPublicKeySizeMin = value; }
		}

		public int PublicKeySizeMax
		{
			get { return FPublicKeySizeMax; }
			set { FPublicKeySizeMax = value; }
		}

		public byte[] AuthorityKeyIdentifier
		{
			get { return FAuthorityKeyIdentifier; }
			set { FAuthorityKeyIdentifier = SBUtils.__Global.CloneArray(value); }
		}

		public byte[] SubjectKeyIdentifier
		{
			get { return FSubjectKeyIdentifier; }
			set { FSubjectKeyIdentifier = SBUtils.__Global.CloneArray(value); }
		}

		public int KeyUsage
		{
			get { return FKeyUsage; }
			set { FKeyUsage = value; }
		}

		public int KeyUsageLookupOptions
		{
			get { return FKeyUsageLookupOptions; }
			set { FKeyUsageLookupOptions = value; }
		}

		public TElStringList EmailAddresses
		{
			get { return FEmailAddresses; }
		}

		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
			set { FSerialNumber = SBUtils.__Global.CloneArray(value); }
		}

		public byte[] PublicKeyHash
		{
			get { return FPublicKeyHash; }
			set { FPublicKeyHash = SBUtils.__Global.CloneArray(value); }
		}

		public int PublicKeyHashAlgorithm
		{
			get { return FPublicKeyHashAlgorithm; }
			set { FPublicKeyHashAlgorithm = value; }
		}

		public byte[] CertificateHash
		{
			get { return FCertificateHash; }
			set { FCertificateHash = SBUtils.__Global.CloneArray(value); }
		}

		public int CertificateHashAlgorithm
		{
			get { return FCertificateHashAlgorithm; }
			set { FCertificateHashAlgorithm = value; }
		}
	}
}
