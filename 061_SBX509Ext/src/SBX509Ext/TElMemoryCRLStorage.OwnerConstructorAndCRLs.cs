using System.ComponentModel;
using SBCRL;

namespace SBCRLStorage
{
	public partial class TElMemoryCRLStorage
	{
		public TElMemoryCRLStorage(Component Owner) : this()
		{
		}

		/// <summary>The revocation list at Index, as the indexer gives it.</summary>
		public TElCertificateRevocationList get_CRLs(int Index)
		{
			return GetCRL(Index);
		}
	}
}
