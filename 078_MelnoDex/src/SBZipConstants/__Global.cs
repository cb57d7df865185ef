namespace SBZipConstants
{
	public static class __Global
	{
		/// <summary>General purpose flag: the central directory is encrypted and local headers are masked.</summary>
		public const uint SB_ZIP_GBF_CENTRAL_DIRECTORY_ENCRYPTED = 0x2000;
		/// <summary>Format versions needed for Zip64 records, and for the version 2 record of an encrypted or compressed central directory.</summary>
		public const uint SB_ZIP_SPECIFICATION_VERSION_ZIP64 = 45;
		public const uint SB_ZIP_SPECIFICATION_VERSION_ZIP64_SECURITY = 62;
	}
}
