/*
 * Carries an SFTP connection error code and the server's close reason, which may be empty, to
 * error handlers.
 */
namespace RentaRel.SFTP
{
  public sealed class ConnectionErrorEventArgs : System.EventArgs
  {
    public int ErrorCode { get; }

    public string ServerCloseReason { get; }

    public ConnectionErrorEventArgs(int errorCode, string closeReason)
    {
      ErrorCode = errorCode;
      ServerCloseReason = closeReason;
    }
  }
}
