/*
 * Reports whether the named connection is live and, when ReconnectIfNotConnected is set, tries
 * Reconnect and logs the outcome.
 */
namespace RentaRel.SFTP
{
  public class SFTPCheckIfConnected : FBSFTPBase
  {
    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      if (connectionObject.IsConnected())
      {
        Context.SendLogMessage("Connected", CustomActionApi.Interop.StatusType.Ok);
        return true;
      }

      // When this option is off, a lost connection ends in a Failed log entry and false.
      if ((bool)GetProperty("ReconnectIfNotConnected"))
      {
        Context.SendLogMessage("Not connected.", CustomActionApi.Interop.StatusType.None);
        try
        {
          connectionObject.Reconnect();
        }
        catch (FBSFTPOperationException e)
        {
          Context.SendLogMessage("Reconnection failed: " + e.Message,CustomActionApi.Interop.StatusType.Failed);
          return false;
        }

        Context.SendLogMessage("Successfully reconnected", CustomActionApi.Interop.StatusType.Ok);
        return true;
      }

      Context.SendLogMessage("Not connected.", CustomActionApi.Interop.StatusType.Failed);
      return false;
    }

    /// <summary>
    /// Always passes, so the base class neither fails nor reconnects before OnExecute can report
    /// the actual state.
    /// </summary>
    protected override bool CheckConnection(FBSFTPObject connectionObject)
    {
      return true;
    }
  }
}
