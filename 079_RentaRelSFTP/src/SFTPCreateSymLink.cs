/*
 * Creates a symbolic link on the server at LinkPath that points to TargetPath.
 */
using CAI = RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
  public class SFTPCreateSymLink : FBSFTPBase
  {
    public override void Validate()
    {
      if (string.IsNullOrEmpty(GetString("LinkPath")))
        SendValidationError("Link Path", "The Link Path has not been provided.");
      if (string.IsNullOrEmpty(GetString("TargetPath")))
        SendValidationError("Target Path", "The Target Path has not been provided.");
    }

    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      // Both paths are expanded at run time, while Validate checks only the raw property text.
      string linkpath = ExpandProperty("LinkPath");
      string targetpath = ExpandProperty("TargetPath");

      SendMessage("Creating SymLink " + linkpath + " -> " + targetpath, CAI.MessageType.Detail);

      try
      {
        // The target is passed first and the link path second.
        connectionObject.CreateSymLink(targetpath, linkpath);
      }
      catch (FBSFTPOperationException e)
      {
        SendMessage(e.Message, CAI.MessageType.Failure);
        return false;
      }

      SendCompleteMessage("SymLink created.");
      return true;
    }
  }
}
