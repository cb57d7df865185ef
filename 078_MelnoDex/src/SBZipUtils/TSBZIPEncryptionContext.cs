namespace SBZipUtils
{
	/// <summary>The three keys of the traditional (PKWARE) ZIP stream cipher.</summary>
	public struct TSBZIPEncryptionContext
	{
		public uint Key0;
		public uint Key1;
		public uint Key2;
	}
}
