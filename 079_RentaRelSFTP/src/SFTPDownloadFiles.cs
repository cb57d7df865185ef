/*
 * Downloads every file that matches RemoteMask under RemotePath into LocalPath, optionally
 * recursively, with case sensitivity, transfer mode and case conversion taken from properties. The
 * connection raises a file event per file, and OnFileOperation records that file in _currentFile.
 * OnProgressChanged then uses it to label percentage updates. All messages for the batch are
 * grouped, and every cached value is cleared in OnBeforeExecute.
 */
using CAI = RentaRel.CustomActionApi;


namespace RentaRel.SFTP
{
  public class SFTPDownloadFiles : FBSFTPBase
  {
    /// <summary>
    /// Filled by OnFileOperation and read by OnProgressChanged; it stays null until the first file
    /// starts.
    /// </summary>
    private string _currentFile;
    private string _localPath;
    private string _remotePath;
    private string _remoteMask;
    private bool? _caseSensitive;
    private bool? _recursive;
    private SBTypes.TSBFileTransferMode? _downloadMode;
    private SBTypes.TSBCaseConversion? _caseConversion;

    private string LocalPath
    {
      get { return _localPath ?? (_localPath = ExpandProperty("LocalPath")); }
    }

    private string RemotePath
    {
      get { return _remotePath ?? (_remotePath = ExpandProperty("RemotePath")); }
    }

    private string RemoteMask
    {
      get { return _remoteMask ?? (_remoteMask = ExpandProperty("RemoteMask")); }
    }

    private bool CaseSensitive
    {
      get { return _caseSensitive ?? (_caseSensitive = (bool)GetProperty("CaseSensitive")).Value; }
    }

    private bool Recursive
    {
      get { return _recursive ?? (_recursive = (bool)GetProperty("Recursive")).Value; }
    }

    private SBTypes.TSBFileTransferMode DownloadMode
    {
      get { return _downloadMode ?? (_downloadMode = (SBTypes.TSBFileTransferMode)(int)GetProperty("DownloadMode")).Value; }
    }

    private SBTypes.TSBCaseConversion CaseConversion
    {
      get
      {
        return _caseConversion ?? (_caseConversion = (SBTypes.TSBCaseConversion)(int)GetProperty("CaseConversion")).Value; 
      }
    }

    protected override void OnBeforeExecute()
    {
      _currentFile = null;
      _localPath = null;
      _remotePath = null;
      _remoteMask = null;
      _caseSensitive = null;
      _downloadMode = null;
      _caseConversion = null;
      _recursive = null;
    }

    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      StartMessageGroup("Downloading files from: " + RemotePath + RemoteMask);

      connectionObject.AsciiMode = AsciiMode;

      try
      {
				// The mask is passed before the remote path in this call.
				connectionObject.DownloadFiles(
					LocalPath
					, RemoteMask
					, RemotePath
					, CaseSensitive
					, Recursive
					, DownloadMode
					, CaseConversion);
			}
      catch (FBSFTPOperationException e)
      {
        SendMessage(e.Message, CAI.MessageType.Failure);
        return false;
      }
			finally
			{
				// The group is closed on success, on a caught failure and on any exception that
				// propagates.
				EndMessageGroup();
			}
      // The completion message is suppressed if a stop arrived during the download.
      SendCompleteMessage("Files downloaded from: " + RemotePath + RemoteMask + " to: " + LocalPath);
      return true;
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(GetString("RemoteMask")))
        SendValidationError("RemoteMask","The remote mask has not been provided.");

      if (string.IsNullOrEmpty(GetString("RemotePath")))
        SendValidationError("RemotePath", "The remote path to download the files from has not been provided.");
    }

    protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      base.OnProgressChanged(sender, e);
      // No progress is sent until a file has been announced, and none when Total is zero.
      if (!e.Cancel && !string.IsNullOrEmpty(_currentFile) && e.Total > 0)
      {
        // For example, Current 300 of Total 1200 gives 25 percent for the current file.
        int percent = e.Current == 0
                        ? 0
                        : (int) ((e.Current*100)/e.Total);
        Context.SendProgressMessage("Downloading " + _currentFile, percent);
      }
    }

    protected override void OnFileOperation(object sender, FileOperationEventArgs e)
    {
      base.OnFileOperation(sender, e);
      // If the base handler cancelled for a stop, the file is neither announced nor recorded.
      if (!e.Cancel)
      {
        // Progress starts at 0 for each new file before any progress events arrive for it.
        Context.SendProgressMessage("Downloading " + e.RemotePath, 0);
        SendMessage("Downloading file: " + e.RemotePath, CAI.MessageType.Detail);
        _currentFile = e.RemotePath;
      }
    }
  }
}
