using SBCustomFSAdapter;

namespace SBSimpleSFTPServer
{
	/// <summary>
	/// A listing a session serves between FindFirst and FindClose: the folder's entries and the
	/// index of the next one to hand out.
	/// </summary>
	public class TElSimpleSSHsftpSearchRec : SBUtils.TSBDisposableBase
	{
		public TElVFSEntryInformationList InfoList;
		public int Current;
	}
}
