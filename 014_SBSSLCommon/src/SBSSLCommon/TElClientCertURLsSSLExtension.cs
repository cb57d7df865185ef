using System;
using SBUtils;
using SBStringList;

namespace SBSSLCommon
{
	/// <summary>
	/// client_certificate_url (RFC 6066 5, type 2): the client may send URLs of its certificates
	/// (a CertificateURL message) in place of the certificates; URLs holds them.
	/// </summary>
	public class TElClientCertURLsSSLExtension : TElCustomSSLExtension
	{
		protected internal TElStringList FURLs = new TElStringList();

		protected override int GetExtensionType()
		{
			return 2;
		}

		protected override void SetExtensionType(int Value)
		{
		}

		public override void Clear()
		{
			base.Clear();
			FURLs.Clear();
		}

		public TElStringList URLs
		{
			get { return FURLs; }
		}
	}
}
