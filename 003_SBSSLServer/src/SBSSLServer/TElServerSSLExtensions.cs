/*
 * Holds the server-only TLS extension settings, a strict certificate-request flag and a PSK
 * identity hint, on top of the shared extension set. Assign copies the base settings first and
 * then both fields. Destroy clears the hint before the base teardown.
 */
using System.Runtime.InteropServices;

namespace SBSSLServer
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElServerSSLExtensions : SBSSLCommon.TElCustomSSLExtensions
	{
		internal bool FStrictCertRequest;
		internal string FPSKIdentityHint;
		
		public override void Destroy()
		{
			FPSKIdentityHint = "";
			base.Destroy();
		}
		
		public override void Assign(SBSSLCommon.TElCustomSSLExtensions Source)
		{
			// A null Source also fails this check, so Assign throws before any field is copied.
			if (!(Source is TElServerSSLExtensions))
				throw new SBUtils.EConvertError("Invalid object type");
			base.Assign(Source);
			this.FStrictCertRequest = (Source as TElServerSSLExtensions).FStrictCertRequest;
			this.FPSKIdentityHint = (Source as TElServerSSLExtensions).FPSKIdentityHint;
		}
		
		public bool StrictCertRequest
		{
			get
			{
				return FStrictCertRequest;
			}
			set
			{
				FStrictCertRequest = value;
			}
		}
		
		public string PSKIdentityHint
		{
			get
			{
				return this.FPSKIdentityHint;
			}
			set
			{
				this.FPSKIdentityHint = value;
			}
		}
	}
}
