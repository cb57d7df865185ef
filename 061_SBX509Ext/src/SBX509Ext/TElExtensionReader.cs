using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBX509Ext
{
	/// <summary>
	/// Puts parsed extensions into a TElCertificateExtensions: a known OID fills its extension
	/// object and sets its bit in Included, any other is kept among the other extensions. In
	/// strict mode a malformed value of a known extension is an error; otherwise it is kept as an
	/// other extension with its raw value.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElExtensionReader
	{
		private TElCertificateExtensions FCertificateExtensions;
		private bool FStrictMode;

		public TElExtensionReader(TElCertificateExtensions Exts, bool StrictMode)
		{
			FCertificateExtensions = Exts;
			FStrictMode = StrictMode;
		}

		/// <summary>
		/// The known extensions with their Included bits, in the order of TElExtensionWriter.
		/// </summary>
		private TElCustomExtension[] KnownExtensions(out int[] Bits)
		{
			TElCertificateExtensions E = FCertificateExtensions;
			Bits = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768, 65536, 131072, 262144, 524288, 1048576, 2097152, 4194304, 8388608 };
			return new TElCustomExtension[] { E.AuthorityKeyIdentifier, E.SubjectKeyIdentifier, E.KeyUsage, E.PrivateKeyUsagePeriod,
				E.CertificatePolicies, E.PolicyMappings, E.SubjectAlternativeName, E.IssuerAlternativeName, E.BasicConstraints,
				E.NameConstraints, E.PolicyConstraints, E.ExtendedKeyUsage, E.CRLDistributionPoints, E.AuthorityInformationAccess,
				E.NetscapeCertType, E.NetscapeBaseURL, E.NetscapeRevokeURL, E.NetscapeCARevokeURL, E.NetscapeRenewalURL,
				E.NetscapeCAPolicy, E.NetscapeServerName, E.NetscapeComment, E.CommonName, E.SubjectDirectoryAttributes };
		}

		public void ParseExtension(byte[] OID, bool Critical, byte[] Value)
		{
			int[] Bits;
			TElCustomExtension[] Known = KnownExtensions(out Bits);
			for (int i = 0; i < Known.Length; i++)
			{
				if (SBUtils.__Global.CompareContent(Known[i].OID, OID))
				{
					try
					{
						Known[i].Critical = Critical;
						Known[i].Value = Value;
						FCertificateExtensions.Included = FCertificateExtensions.Included | Bits[i];
						return;
					}
					catch (Exception)
					{
						if (FStrictMode)
							throw;
						Known[i].Clear();
						break;
					}
				}
			}
			int Index = FCertificateExtensions.OtherCount;
			FCertificateExtensions.OtherCount = Index + 1;
			TElCustomExtension Other = FCertificateExtensions[Index];
			Other.OID = OID;
			Other.Critical = Critical;
			Other.Value = Value;
		}
	}
}
