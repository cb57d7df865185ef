/*
 * Closes the named connection's session and logs "Disconnected"; the base class still releases the
 * object.
 */
using CAI = RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
  public class SFTPDisconnect : FBSFTPBase
  {
    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      connectionObject.Disconnect();
      Context.SendLogMessage("Disconnected", CustomActionApi.Interop.StatusType.Ok);
      return true;
    }
  }
}
