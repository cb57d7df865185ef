using System.Collections;

namespace SBCustomCertStorage
{
	public partial class TElMemoryCertStorage
	{
		/// <summary>The certificates held, in order.</summary>
		internal ArrayList CertificateList
		{
			get { return FCertificateList; }
		}
	}
}
