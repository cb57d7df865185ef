using System.Runtime.InteropServices;

namespace SBCRL
{
	/// <summary>
	/// Creates the revocation-list objects that lists of encoded CRLs parse into.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLObjectFactory
	{
		public TElAbstractCRL CreateDefaultCRLObject()
		{
			return new TElCertificateRevocationList();
		}
	}
}
