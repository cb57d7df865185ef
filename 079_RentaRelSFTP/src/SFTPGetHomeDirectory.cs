/*
 * Queries the server for a user's home directory, reports it, and stores it in a project variable
 * when HomeDirPath names one.
 */
using CAI = RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
  public class SFTPGetHomeDirectory : FBSFTPBase
  {
    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      string username = ExpandProperty("Username");

      if (string.IsNullOrEmpty(username))
      {
        SendMessage("Username is blank", CAI.MessageType.Failure);
        return false;
      }

      // The UseLongPath flag is passed to QueryHomeDir unchanged.
      bool useLongPath = (bool) GetProperty("UseLongPath");

      SendMessage("Querying home directory for " + username, CAI.MessageType.Detail);
      try
      {
        string homeDir = connectionObject.QueryHomeDir(username, useLongPath);
        // This is sent with SendMessage rather than SendCompleteMessage, so it appears even after
        // a stop request.
        SendMessage("Home directory: " + homeDir, CAI.MessageType.Complete);
        var variableName = GetString("HomeDirPath");
        // With no variable name set, the directory is only reported.
        if (!string.IsNullOrEmpty(variableName))
        {
          Context.SetVariable(variableName, homeDir);
        }
      }
      catch (FBSFTPOperationException e)
      {
        SendMessage(e.Message, CAI.MessageType.Failure);
        return false;
      }

      return true;
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(GetString("Username")))
        SendValidationError("Username", "No username has been provided.");
    }
  }
}
