/*
 * Downloads a single remote file to a local path, reporting percentage progress while the transfer
 * runs. A local path without an extension is treated as a folder, and the remote file name is
 * appended to it. Paths and the transfer mode are read lazily from properties.
 */
using CAI = RentaRel.CustomActionApi;


namespace RentaRel.SFTP
{
  public class SFTPDownloadFile : FBSFTPBase
  {
    private string _remoteFile;
    private string _localFile;
    private SBTypes.TSBFileTransferMode? _mode;

    private string RemoteFile
    {
      get { return _remoteFile ?? (_remoteFile = ExpandProperty("RemoteFile"));}
    }

    private string LocalFile
    {
      get { return _localFile ?? (_localFile = ExpandProperty("LocalFile"));}
      // The setter lets OnExecute replace the folder path with the full file path for the rest of
      // the run.
      set { _localFile = value;}
    }

    private SBTypes.TSBFileTransferMode Mode
    {
      // The integer DownloadMode property is cast straight to the transfer mode enum.
      get { return _mode ?? (_mode = (SBTypes.TSBFileTransferMode)(int)GetProperty("DownloadMode")).Value; }
    }

    protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      base.OnProgressChanged(sender, e);
      // Progress is reported only when the transfer was not cancelled and Total is positive, which
      // also avoids division by zero.
      if (!e.Cancel && e.Total > 0)
      {
        // For example, Current 512 of Total 2048 gives (512*100)/2048 = 25 percent.
        int percent = e.Current == 0
                        ? 0
                        : (int) ((e.Current*100)/e.Total);
        Context.SendProgressMessage("Downloading " + RemoteFile, percent);
      }
    }

    protected override void OnBeforeExecute()
    {
      _remoteFile = null;
      _localFile = null;
    }

    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      if (string.IsNullOrEmpty(LocalFile))
      {
        SendMessage("Local filename is blank", CAI.MessageType.Failure);
        return false;
      }

      if (string.IsNullOrEmpty(RemoteFile))
      {
        SendMessage("Remote filename is blank", CAI.MessageType.Failure);
        return false;
      }

      // For example, LocalFile "C:\in" with RemoteFile "/out/a.txt" becomes "C:\in\a.txt". A local
      // path whose last part contains a dot is used unchanged as the file name.
      if (string.IsNullOrEmpty(System.IO.Path.GetExtension(LocalFile)))
        LocalFile = System.IO.Path.Combine(LocalFile, System.IO.Path.GetFileName(RemoteFile));

      // The action's AsciiMode is copied onto the connection object before each download.
      connectionObject.AsciiMode = AsciiMode;


      SendMessage("Downloading Remote File : " + RemoteFile, CAI.MessageType.Detail);
      SendMessage("To Local File : " + LocalFile, CAI.MessageType.Detail);

      try
      {
        // The local path comes first, then the remote path and the mode.
        connectionObject.DownloadFile(LocalFile, RemoteFile, Mode);
      }
      catch (FBSFTPOperationException e)
      {
        SendMessage("Failed to download file '" + RemoteFile + "'. " + e.Message, CAI.MessageType.Failure);
        return false;
      }

      SendCompleteMessage("File downloaded: " + RemoteFile);
      return true;
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(GetString("RemoteFile")))
        SendValidationError("RemoteFile", "The remote file to download has not been provided.");

      if (string.IsNullOrEmpty(GetString("LocalFile")))
        SendValidationError("LocalFile", "The local path to save the file to has not been provided.");
    }
  }
}
