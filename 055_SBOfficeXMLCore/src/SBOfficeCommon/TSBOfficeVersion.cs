namespace SBOfficeCommon
{
	/// <summary>
	/// An encryption-info version: major and minor numbers as the EncryptionInfo stream stores
	/// them.
	/// </summary>
	public struct TSBOfficeVersion
	{
		public ushort Major;
		public ushort Minor;
	}
}
