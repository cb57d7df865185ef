namespace SBUniversalCertStorage
{
	/// <summary>
	/// The certificate view of a universal key storage: the certificates of a crypto provider's
	/// key container.
	/// </summary>
	public partial class TElUniversalCertStorage : SBUniversalKeyStorage.TElUniversalKeyStorage
	{
	}
}
