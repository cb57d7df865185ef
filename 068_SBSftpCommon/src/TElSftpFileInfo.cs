namespace SBSftpCommon
{
	/// <summary>
	/// One entry of a directory listing: its name, the long (ls -l style) name and attributes.
	/// </summary>
	public class TElSftpFileInfo : SBUtils.TSBDisposableBase
	{
		protected string FName = "";
		protected string FLongName = "";
		protected TElSftpFileAttributes FAttributes = new TElSftpFileAttributes();

		public void CopyTo(TElSftpFileInfo Dest)
		{
			Dest.FName = FName;
			Dest.FLongName = FLongName;
			FAttributes.CopyTo(Dest.FAttributes);
		}

		public string Name { get => FName; set => FName = value; }
		public string LongName { get => FLongName; set => FLongName = value; }
		public TElSftpFileAttributes Attributes => FAttributes;
	}
}
