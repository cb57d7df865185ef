/*
 * Copies a file on the server from Source to Destination through the connection object's
 * RemoteCopyFile. Property values are expanded lazily and cached for one run, and OnBeforeExecute
 * clears the caches so the next run expands them again.
 */
using CAI = RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
  public class SFTPCopyRemoteFile : FBSFTPBase
  {
    /// <summary>
    /// Null means "not yet read this run"; each getter fills its field on first use.
    /// </summary>
    private string _source;
    private string _destination;
    private bool? _overwrite;

    private string Source
    {
      get { return _source ?? (_source = ExpandProperty("Source")); }
    }

    private string Destination
    {
      get { return _destination ?? (_destination = ExpandProperty("Destination")); }
    }

    private bool AllowOverwrite
    {
      get { return _overwrite ?? (_overwrite = (bool) GetProperty("AllowOverwrite")).Value; }
    }

    /// <summary>
    /// Without this reset, a second Execute on the same instance would reuse values expanded in the
    /// first.
    /// </summary>
    protected override void OnBeforeExecute()
    {
      _source = null;
      _destination = null;
      _overwrite = null;
    }

    protected override bool OnExecute(FBSFTPObject connectionObject)
    {
      // Checks the expanded values, which can be empty even when Validate passed on the raw
      // property text.
      if (string.IsNullOrEmpty(Source))
      {
        SendMessage("Source is blank", CAI.MessageType.Failure);
        return false;
      }

      if (string.IsNullOrEmpty(Destination))
      {
        SendMessage("Destination is blank", CAI.MessageType.Failure);
        return false;
      }

      SendMessage("Copying remote file '" + Source + "' to '" + Destination + "'.", CAI.MessageType.Detail);

      try
      {
        connectionObject.RemoteCopyFile(Source, Destination, AllowOverwrite);
      }
      catch (FBSFTPOperationException e)
      {
        SendMessage(e.Message, CAI.MessageType.Failure);
        return false;
      }

      // This message is suppressed if a stop arrived during the copy.
      SendCompleteMessage("File successfully copied.");
      return true;
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(GetString("Source")))
        SendValidationError("Source", "No source filename has been provided.");

      if (string.IsNullOrEmpty(GetString("Destination")))
        SendValidationError("Destination", "No destination filename has been provided.");
    }
  }
}
