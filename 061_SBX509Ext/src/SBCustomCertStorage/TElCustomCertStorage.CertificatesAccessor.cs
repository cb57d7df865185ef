namespace SBCustomCertStorage
{
	public partial class TElCustomCertStorage
	{
		/// <summary>The certificate at Index, as the indexer gives it.</summary>
		public SBX509.TElX509Certificate get_Certificates(int Index)
		{
			return GetCertificates(Index);
		}
	}
}
