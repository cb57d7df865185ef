/*
 * Creates a directory on the server with permissions taken from nine boolean properties. An
 * existing directory is reported instead of created, with FailIfDirectoryExists choosing between
 * failure and success. The directory name and flag are cached per run and cleared in
 * OnBeforeExecute.
 */
using System.IO;
using CAI = RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
  public class SFTPCreateDirectory : FBSFTPBase
  {
    private string _directoryName;
    private bool? _failIfDirectoryExists;

    private string DirectoryName
    {
      get { return _directoryName ?? (_directoryName = ExpandProperty("NewDirectoryName", true)); }
    }

    private bool FailIfDirectoryExists
    {
      get { return _failIfDirectoryExists ?? (_failIfDirectoryExists = (bool) GetProperty("FailIfDirectoryExists")).Value; }
    }

    protected override void OnBeforeExecute()
    {
      _directoryName = null;
      _failIfDirectoryExists = null;
    }

    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      // The attributes are read from the properties before the existence check, so they are built
      // even when no directory is created.
      var attributes = CreateAttributes();

      // With FailIfDirectoryExists false, an existing directory gives a Detail message and true;
      // with it true, it gives a Failure message and false.
      if (connectionObject.DirectoryExists(DirectoryName))
      {
        CAI.MessageType msgType = FailIfDirectoryExists ? CAI.MessageType.Failure : CAI.MessageType.Detail;
        SendMessage("Directory already exists: " + DirectoryName, msgType);
        return !FailIfDirectoryExists;
      }
      
      try
      {
        // Only FBSFTPOperationException is turned into a failure message and false.
        connectionObject.CreateDirectory(DirectoryName, attributes);
      }
      catch (FBSFTPOperationException e)
      {
        SendMessage(e.Message, CAI.MessageType.Failure);
        return false;
      }

      SendCompleteMessage("Directory created: " + DirectoryName);
      return true;
    }

    private SBSftpCommon.TElSftpFileAttributes CreateAttributes()
    {
      // Each permission flag comes from its own property; the getter casts to bool, so each
      // property must hold a bool.
      return new SBSftpCommon.TElSftpFileAttributes
      {
        UserRead = (bool) GetProperty("UserReadPermission"),
        UserWrite = (bool) GetProperty("UserWritePermission"),
        UserExecute = (bool) GetProperty("UserExecutePermission"),
        GroupRead = (bool) GetProperty("GroupReadPermission"),
        GroupWrite = (bool) GetProperty("GroupWritePermission"),
        GroupExecute = (bool) GetProperty("GroupExecutePermission"),
        OtherRead = (bool) GetProperty("OtherReadPermission"),
        OtherWrite = (bool) GetProperty("OtherWritePermission"),
        OtherExecute = (bool) GetProperty("OtherExecutePermission"),
        IncludedAttributes = 32
      };
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(GetString("NewDirectoryName")))
        SendValidationError("NewDirectoryName", "No new directory name has been provided.");
    }
  }
}
