/*
 * Opens the SFTP connection that the other actions later acquire by its ConnectionName. This class
 * owns one FBSFTPObject for its lifetime. At design time, PropertiesChanged registers that object
 * with the project object service under a unique name, and Cleanup unregisters it. Execute drops
 * any open session and copies host, credentials, key, timeout, compression, protocol and
 * keep-alive settings from the properties onto the object. It then connects with temporary
 * handlers and finally validates, caches or warns about the server public key.
 */
using System;
using CAI = RentaRel.CustomActionApi;
using CAII = RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
  public class SFTPConnect : CAI.StandardAction, CAII.ICustomActionDesignTimeCleanup
  {
    /// <summary>
    /// The same instance is reused by every run and stays registered under its Name, which is how
    /// the other actions find it.
    /// </summary>
    private readonly FBSFTPObject _connectObject;

    public SFTPConnect()
    {
      // This name is replaced in PropertiesChanged whenever it differs from the ConnectionName
      // property.
      _connectObject = new FBSFTPObject("No Name");
    }

    public override bool Execute()
    {
      // An open session is closed first so that the settings below take effect on a new
      // connection.
      if (_connectObject.IsConnected())
      {
        _connectObject.Disconnect();
      }

      _connectObject.ServerName = ExpandProperty("Hostname");
      _connectObject.Port = (int)GetProperty("Port");

      Context.SendLogMessage($"Connecting to '{_connectObject.ServerName}' on port {_connectObject.Port}.",
                             CustomActionApi.Interop.StatusType.None);
      // Only the username is trimmed; the hostname and other strings are used as expanded.
      _connectObject.UserName = ExpandProperty("Username").Trim();
      // The stored value is decrypted first and then expanded, so any expressions inside the
      // decrypted text are evaluated.
      string token = Context.DecryptString(GetString("Token"));
      token = Context.ExpandExpression(token, false);
      _connectObject.Password = token;
      _connectObject.PrivateKeyFile = ExpandProperty("PrivateKeyFile");
      string privateKeyPassword = Context.DecryptString(GetString("PrivateToken"));
      privateKeyPassword = Context.ExpandExpression(privateKeyPassword, false);
      _connectObject.PrivateKeyPassword = privateKeyPassword;
      _connectObject.ExpectedServerKey = ExpandProperty("ServerPublicKey");
      _connectObject.SocketTimeout = (int)GetProperty("SocketTimeout");
      _connectObject.MaintainTimestamps = (bool)GetProperty("MaintainTimestamp");
      _connectObject.AutoAdjustCiphers = (bool)GetProperty("AutoAdjustCiphers");
      int value = (int)GetProperty("CompressionLevel");
      // Values outside 0 to 9 leave the object's current level unchanged; for example, 12 or -1
      // are ignored.
      if (value >= 0 && value <= 9)
        _connectObject.CompressionLevel = value;
      _connectObject.ForceCompression = (bool)GetProperty("ForceCompression");
      _connectObject.DisableCompression = (bool)GetProperty("DisableCompression");

      var protocols = new SFTPProtocols(false);
      // Forcing version 4 or higher enables versions four, five and six and ignores all six
      // AllowSFTPProtocol properties.
      if ((bool)GetProperty("ForceSFTP4OrHigher"))
      {
        protocols.VersionFour = true;
        protocols.VersionFive = true;
        protocols.VersionSix = true;
      }
      else
      {
        var allowSFTPVersion1 = (bool)GetProperty("AllowSFTPProtocol1");
        var allowSFTPVersion2 = (bool)GetProperty("AllowSFTPProtocol2");
        var allowSFTPVersion3 = (bool)GetProperty("AllowSFTPProtocol3");
        var allowSFTPVersion4 = (bool)GetProperty("AllowSFTPProtocol4");
        var allowSFTPVersion5 = (bool)GetProperty("AllowSFTPProtocol5");
        var allowSFTPVersion6 = (bool)GetProperty("AllowSFTPProtocol6");

        // If no version is ticked, SFTPProtocols(true) is used in place of the set built from the
        // flags.
        if (!allowSFTPVersion1 && !allowSFTPVersion2 && !allowSFTPVersion3 && !allowSFTPVersion4 && !allowSFTPVersion5 &&
            !allowSFTPVersion6)
          protocols = new SFTPProtocols(true);
        else
        {
          if (allowSFTPVersion1)
            protocols.VersionOne = true;
          if (allowSFTPVersion2)
            protocols.VersionTwo = true;
          if (allowSFTPVersion3)
            protocols.VersionThree = true;
          if (allowSFTPVersion4)
            protocols.VersionFour = true;
          if (allowSFTPVersion5)
            protocols.VersionFive = true;
          if (allowSFTPVersion6)
            protocols.VersionSix = true;
        }
      }

      _connectObject.AllowedProtocols = protocols;

      if ((bool)GetProperty("KeepAlive"))
      {
        // Keep-alive is configured only when KeepAlive is set, using KeepAlivePeriod as its
        // argument.
        _connectObject.KeepConnectionAlive((int)GetProperty("KeepAlivePeriod"));
        Context.SendLogMessage("Set KeepAlive to " + GetProperty("KeepAlivePeriod"), CustomActionApi.Interop.StatusType.None);
      }

      Context.SendLogMessage("Connecting...", CustomActionApi.Interop.StatusType.None);
      // Handlers are attached just for Connect and detached in the finally block, so later actions
      // using this object are not routed through this action.
      _connectObject.Error += OnError;
      _connectObject.MessageSent += ConnectObject_MessageSent;
      try
      {
        _connectObject.Connect(true);
      }
      catch (FBSFTPOperationException e)
      {
        // On failure the server software name the object holds is still logged.
        SendMessage(e.Message, CustomActionApi.MessageType.Failure);
        Context.SendLogMessage("Server Software : " + _connectObject.ServerSoftwareName, CustomActionApi.Interop.StatusType.None);
        return false;
      }
      finally
      {
        _connectObject.Error -= OnError;
        _connectObject.MessageSent -= ConnectObject_MessageSent;
      }
      

      // A configured key is logged as validated. Otherwise the received key is either cached or
      // logged with a warning.
      if (!string.IsNullOrEmpty(_connectObject.ExpectedServerKey))
        Context.SendLogMessage("Server Public Key validated: " + _connectObject.ExpectedServerKey, CustomActionApi.Interop.StatusType.None);
      else
      {
        if ((bool)GetProperty("CachePublicKey"))
        {
          // The received key is written to ServerPublicKey, so the next Execute sets it as
          // ExpectedServerKey and takes the validated branch.
          SetProperty("ServerPublicKey", _connectObject.ReceivedServerKey);
          Context.SendLogMessage("Server public key cached: " + _connectObject.ReceivedServerKey, CustomActionApi.Interop.StatusType.None);
        }
        else
        {
          Context.SendLogMessage("WARNING: Server Public Key not validated - no key configured", CustomActionApi.Interop.StatusType.Warning);
          Context.SendLogMessage("Server public key: " + _connectObject.ReceivedServerKey, CustomActionApi.Interop.StatusType.Warning);
        }
      }

      Context.SendLogMessage("Connected to " + _connectObject.ServerName, CustomActionApi.Interop.StatusType.Ok);
      Context.SendLogMessage("Server Software : " + _connectObject.ServerSoftwareName, CustomActionApi.Interop.StatusType.None);


      Context.SendLogMessage($"Server SFTP Protocol Version : {_connectObject.ServerSFTPVersion}",
                             CustomActionApi.Interop.StatusType.None);
      return true;
    }


    private void ConnectObject_MessageSent(object sender, SendMessageEventArgs e)
    {
      // Connection messages go to the log here, not to the action message output as in FBSFTPBase.
      Context.SendLogMessage(e.Message, CAII.StatusType.None);
    }

    protected virtual void OnError(object sender, ConnectionErrorEventArgs e)
    {
      // Only the numeric code is reported; no text lookup is done here.
      SendMessage($"Error: FTP Error Code {e.ErrorCode}.", CustomActionApi.MessageType.Failure);
      if (!string.IsNullOrEmpty(e.ServerCloseReason))
        SendMessage("Error: Connection close. " + e.ServerCloseReason, CustomActionApi.MessageType.Failure);
    }

    /// <summary>
    /// No design-time checks are made; missing values show up only when Execute runs.
    /// </summary>
    public override void Validate()
    {
    }

    public bool SupportsAbort()
    {
      return true;
    }

    public override void Loaded()
    {
      // Loading runs the same naming and registration as a property change.
      PropertiesChanged();
    }

    public override void PropertiesChanged()
    {
      // The object is re-registered only when the name changed, and it is unregistered under the
      // old name first.
      if (_connectObject.Name != GetProperty("ConnectionName").ToString())
      {
        DesignTimeContext.ProjectObjectService.UnRegisterObject(_connectObject);
        _connectObject.Name = GetProperty("ConnectionName").ToString();
        if (string.IsNullOrEmpty(_connectObject.Name))
          _connectObject.Name = "Unamed Connection";

        // Each clash adds a prefix; for example, if "Main" and "Copy of Main" are both taken, the
        // result is "Copy of Copy of Main".
        while (DesignTimeContext.ProjectObjectService.IsDuplicateObject(_connectObject.Name, _connectObject.Category))
          _connectObject.Name = "Copy of " + _connectObject.Name;
          
        // The final name is written back so that the property matches the name under which the
        // object is registered.
        SetProperty("ConnectionName", _connectObject.Name);
        DesignTimeContext.ProjectObjectService.RegisterObject(_connectObject);
      }
    }

    public void Cleanup(CustomActionApi.Interop.ICustomActionDesignTimeContext context)
    {
      // Unregistering is skipped when the context has no ProjectObjectService.
      if (_connectObject != null)
        context.ProjectObjectService?.UnRegisterObject(_connectObject);
    }
  }
}
