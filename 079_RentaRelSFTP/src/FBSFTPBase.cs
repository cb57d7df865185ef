/*
 * Serves as the base for SFTP actions that work on a named connection object, which is registered
 * by the connect action and shared through the project object service. Execute acquires the object
 * by name, runs the subclass's OnBeforeExecute hook, then checks or restores the connection. It
 * then attaches its error, message, progress and file handlers and calls OnExecute. Nested finally
 * blocks detach those handlers and always release the object. A terminate flag, set by the
 * OnTerminate event or read from the context's stop signal, turns the result into false and makes
 * the progress and file handlers cancel running transfers.
 */
using System;
using CAI = RentaRel.CustomActionApi;
using CAII = RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
  public abstract class FBSFTPBase : CAI.StandardAction
  {
    /// <summary>
    /// Set by FBSFTPBase_OnTerminate and cleared at the start of each Execute; it is always read
    /// together with Context.IsStopSignalled.
    /// </summary>
    private bool _setTerminate;

    protected FBSFTPBase()
    { 
      // Subscribing in the constructor means a terminate request is recorded whenever it arrives,
      // even before Execute starts.
      OnTerminate += FBSFTPBase_OnTerminate;
    }

    /// <summary>
    /// Holds a value only between the acquire and release inside Execute; outside a run it is null.
    /// </summary>
    private FBSFTPObject ConnectionObject { get; set; }

    protected bool AsciiMode
    {
      // Yields false when the action has no AsciiMode property, because the IndexOf check runs
      // before GetProperty and the cast.
      get { return Properties.IndexOf("AsciiMode") != -1 && (bool) GetProperty("AsciiMode"); }
    }

    protected bool ActionStoppedByUser
    {
      get { return _setTerminate || Context.IsStopSignalled; }
    }

    protected string ConnectionName
    {
      get { return GetString("ConnectionName"); }
    }

    protected bool TryReconnect
    {
      get { return (bool) GetProperty("TryReconnect"); }
    }

    protected void SendCompleteMessage(string message)
    {
      // After a stop or terminate request the completion message is dropped, so a cancelled run
      // does not report success.
      if (!ActionStoppedByUser)
        SendMessage(message, CAI.MessageType.Complete);
    }
   
    private void FBSFTPBase_OnTerminate(object sender, EventArgs e)
    {
      _setTerminate = true;
    }

    public sealed override bool Execute()
    {
      // Clears a terminate from an earlier run so that it cannot cancel this one.
      _setTerminate = false;
      var connObjMgr = (CAII.IProjectObjectService) Context.ProjectObjectService;
      string objectName = ConnectionName;

      Context.SendLogMessage("Acquiring connection object", CAII.StatusType.None);
      // The "as" cast gives null for an object of another type, so a wrong type is reported the
      // same way as a missing name.
      ConnectionObject = connObjMgr.AquireProjectObject(objectName, "SFTP") as FBSFTPObject;

      // This returns before the try blocks, so nothing is released for an object that was never
      // acquired.
      if (ConnectionObject == null)
      {
        Context.SendLogMessage("SFTP Connection not found: " + ConnectionName, CAII.StatusType.Failed);
        return false;
      }

      try
      {
        // Runs inside the outer try, so the object is still released if the hook throws; any
        // exception it raises is not caught by the inner ActionException handler.
        OnBeforeExecute();
        try
        {
          // A false return here still passes through both finally blocks.
          if (!CheckConnection(ConnectionObject))
            return false;

          // Handlers are attached only after CheckConnection, so messages raised during a
          // reconnect there are not forwarded through OnMessageSent.
          ConnectionObject.FileOperation += OnFileOperation;
          ConnectionObject.MessageSent += OnMessageSent;
          ConnectionObject.ProgressChanged += OnProgressChanged;
          ConnectionObject.Error += OnError;

          var result = OnExecute(ConnectionObject);

          // A stop during OnExecute makes the action fail even if OnExecute returned true.
          if (Context.IsStopSignalled || _setTerminate)
            return false;

          return result;
        }
        catch (CAI.ActionException e)
        {
          SendMessage("An error occured while executing action. " + e.Message);
          return false;
        }
        finally
        {
          // The object remains with the project object service after release, so the handlers are
          // detached to keep it from calling back into this action.
          ConnectionObject.FileOperation -= OnFileOperation;
          ConnectionObject.MessageSent -= OnMessageSent;
          ConnectionObject.ProgressChanged -= OnProgressChanged;
          ConnectionObject.Error -= OnError;
        }
      }
      finally
      {
        Context.SendLogMessage("Releasing connection object", CAII.StatusType.None);
        connObjMgr.ReleaseObject(ConnectionObject);
        ConnectionObject = null;
      }
    }

    protected virtual void OnError(object sender, ConnectionErrorEventArgs e)
    {
      // For example, error code 10 produces "Error: FTP Error Code [10] : [Authentication failed.
      // ...]".
      string s = $"Error: FTP Error Code [{e.ErrorCode}] : [{ConnectionErrorCodeToEnglish(e.ErrorCode)}].";
        
      SendMessage(s, CAI.MessageType.Failure);
      // A second failure message is sent only when the server supplied a close reason.
      if (!string.IsNullOrEmpty(e.ServerCloseReason))
        SendMessage("Error: Connection close. " + e.ServerCloseReason, CAI.MessageType.Failure);
    }

    private string ConnectionErrorCodeToEnglish(int errorCode)
    {
      // Codes not listed, such as 104, fall through to the default text.
      switch (errorCode)
      {
        case 1: return "Invalid identification string of SSH - protocol.";
        case 2: return "Invalid or unsupported version. The server might not support the SSH version your attempting to use.";
        case 3: return "Unsupported message code.";
        case 4: return "Message CRC is invalid. Failed its security validation.";
        case 5: return "Invalid (unknown) packet type.";
        case 6: return "Packet composed incorrectly.";
        case 7: return "There is no cipher supported by both client and server.";
        case 8: return "Authentication type is unsupported.";
        case 9: return "The wrong signature during public key-authentication.";
        case 10: return "Authentication failed. There could be wrong password or something else.";
        case 11: return "The packet is too large.";
        case 101: return "Connection was rejected by remote host.";
        case 102: return "Another protocol error.";
        case 103: return "Key exchange failed.";
        case 105: return "Received packet has invalid MAC.";
        case 106: return "Compression or decompression error.";
        case 107: return "Service (sftp, shell, etc.) is not available.";
        case 108: return "Version is not supported.";
        case 109: return "Server key can not be verified.";
        case 110: return "Connection was lost by some reason.";
        case 111: return "User on the other side of connection closed application that led to disconnection.";
        case 112: return "he server is overladen.";
        case 113: return "User tired of invalid password entering.";
        case 114: return "There are no more methods for user authentication.";
        case 115: return "There is no user with specified username on the server.";
        case 200: return "Internal error of implementation.";
        case 222: return "There is no connection but user tries to send data.";
        case 501: return "The connection was cancelled by user.";
        case 502: return "SSH forward disallowed.";
        case 503: return "The event handler for OnKeyValidate event, has not been specified by the application.";
        case 601: return "GSS KEX server error.";
        case 603: return "GSS API server error.";
        case 24577: return "TCP connection failed.This error code defined in SBSSHForwarding unit.";
        case 24578: return "TCP bind failed.This error code defined in SBSSHForwarding unit.";
        default: return "There is no error text for this error code.";
      }
    }

    protected virtual void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Setting e.Cancel lets the raising connection object stop the transfer once a stop or
      // terminate request has arrived.
      if (Context.IsStopSignalled || _setTerminate)
        e.Cancel = true;
    }

    protected virtual void OnFileOperation(object sender, FileOperationEventArgs e)
    {
      // Both flags are set, so the current file operation is cancelled and also skipped.
      if (Context.IsStopSignalled || _setTerminate)
      {
        e.Cancel = true;
        e.Skip = true;
      }
    }

    /// <summary>
    /// Returns true when the object is connected. Otherwise it either reconnects, when TryReconnect
    /// is set, or sends a failure and returns false; only FBSFTPOperationException from the
    /// reconnect is caught.
    /// </summary>
    protected virtual bool CheckConnection(FBSFTPObject connectionObject)
    {
      if (!ConnectionObject.IsConnected())
      {
        if (TryReconnect)
        {
          SendMessage("Connection was lost: attempting to reconnect", CAI.MessageType.Warning);
          try
          {
            ConnectionObject.Connect(true);
            SendMessage("Reconnection successful", CAI.MessageType.Complete);
          }
          catch (FBSFTPOperationException e)
          {
            SendMessage("Connection to the SFTP server has been lost and cannot be re-established. " + e.Message, CAI.MessageType.Failure);
            return false;
          }
        }
        else
        {
          SendMessage("Connection to the SFTP server has been lost.", CAI.MessageType.Failure);
          return false;
        }
      }
      return true;
    }

    private void OnMessageSent(object sender, SendMessageEventArgs e)
    {
      // Forwards connection messages to the action output with their original message type.
      SendMessage(e.Message, e.Type);
    }

    /// <summary>
    /// Runs on every Execute before the connection check; subclasses use it to clear values cached
    /// from a previous run.
    /// </summary>
    protected virtual void OnBeforeExecute()
    {
    }

    /// <summary>
    /// Receives the acquired connection object after the connection check has passed and returns
    /// the action's success.
    /// </summary>
    protected abstract bool OnExecute(FBSFTPObject connectionObject);
    
    public override void Validate()
    {
      // Validation checks only that a connection name is set.
      if (string.IsNullOrEmpty(ConnectionName))
        SendValidationError("ConnectionName", "No SFTP connection has been selected.");
    }
  }
}
