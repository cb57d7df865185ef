using System.Collections;

namespace SBCustomCertStorage
{
	public partial class TElMemoryCertStorage
	{
		/// <summary>The certificates held, in order.</summary>
		public ArrayList CertificateList
		{
			get { return FCertificateList; }
		}
	}
}
