/*
 * Declares the enums and delegate types for SSH server events: authentication by password, public
 * key, host, keyboard prompts and banners, then session, shell, command and subsystem opening,
 * forwarding, terminal and environment requests. Most delegates return the handler's decision
 * through a ref Accept flag, and several also hand back extra values by ref.
 */
using System;
using SBSimpleSSH;
using SBTypes;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBSSHPubKeyServer;
using SBCustomCertStorage;
using SBX509;
using SBASN1;
using SBRDN;
using SBPKCS12;
using SBSSHUtils;
using SBStringList;

namespace SBSSHServer
{
    public enum TSBSSHBannerSendStage
    {
        bssBeforeAuth,
        bssAfterSuccess,
        bssOnFirstAuthAttempt
    }

    public delegate void TSSHAuthHostbasedEvent(System.Object Sender, string Username, string ClientUsername, string ClientHostname, TElSSHKey Key, ref bool Accept);

    public delegate void TSSHAuthAttemptEvent(System.Object Sender, string Username, int AuthType, ref bool Accept);

    /// <summary>
    /// Banner and LanguageTag are both ref results; the language tag comes back as raw bytes rather
    /// than a string.
    /// </summary>
    public delegate void TSSHAuthBannerEvent(System.Object Sender, string Username, int AuthType, ref string Banner, ref byte[] LanguageTag);

    /// <summary>
    /// Name and Instruction return by ref, while Requests and Echoes are objects passed in for the
    /// handler to fill.
    /// </summary>
    public delegate void TSSHAuthKeyboardEvent(System.Object Sender, string Username, TElStringList Submethods, ref string Name, ref string Instruction,
        TElStringList Requests, TElBits Echoes);

    /// <summary>
    /// The handler sees the earlier Requests and the Responses, sets Accept, and can fill
    /// NewRequests, Echoes, Name and Instruction.
    /// </summary>
    public delegate void TSSHAuthKeyboardResponseEvent(System.Object Sender, TElStringList Requests,
        TElStringList Responses, ref string Name, ref string Instruction,
        TElStringList NewRequests, TElBits Echoes, ref bool Accept);

    internal enum TChannelType
    {
        ctShell,
        ctCommand,
        ctSubsystem,
        ctNone
    }

    /// <summary>
    /// ForceChangePassword is a second ref result returned alongside Accept.
    /// </summary>
    public delegate void TSSHAuthPasswordEvent(System.Object Sender, string Username, string Password, ref bool Accept, ref bool ForceChangePassword);
    public delegate void TSSHAuthPasswordChangeEvent(System.Object Sender, string Username, string OldPassword, string NewPassword, ref bool Accept);
    public delegate void TSSHAuthPublicKeyEvent(System.Object Sender, string Username, TElSSHKey Key, ref bool Accept);
    /// <summary>
    /// Needed is the handler's ref answer for the named user.
    /// </summary>
    public delegate void TSSHFurtherAuthNeededEvent(System.Object Sender, string Username, ref bool Needed);
    public delegate void TSSHBeforeOpenSessionEvent(System.Object Sender, ref bool Accept);
    public delegate void TSSHBeforeOpenShellEvent(System.Object Sender, TElSSHTunnelConnection Connection, ref bool Accept);
    public delegate void TSSHBeforeOpenCommandEvent(System.Object Sender, TElSSHTunnelConnection Connection, string Command, ref bool Accept);
    public delegate void TSSHBeforeOpenSubsystemEvent(System.Object Sender, string Subsystem, TElSSHTunnelConnection Connection, ref bool Accept);
    public delegate void TSSHBeforeOpenClientForwardingEvent(System.Object Sender, string DestHost, int DestPort, string SrcHost, int SrcPort, ref bool Accept);
    public delegate void TSSHBeforeOpenX11ForwardingEvent(System.Object Sender, string OrigIP, int OrigPort, ref bool Accept);
    public delegate void TSSHOpenSessionEvent(System.Object Sender, TElSSHTunnelConnection Connection);
    public delegate void TSSHOpenShellEvent(System.Object Sender, TElSSHTunnelConnection Connection);
    public delegate void TSSHOpenCommandEvent(System.Object Sender, TElSSHTunnelConnection Connection, string Command);
    public delegate void TSSHOpenSubsystemEvent(System.Object Sender, TElSSHTunnelConnection Connection, string Subsystem);
    public delegate void TSSHOpenClientForwardingEvent(System.Object Sender, TElSSHTunnelConnection Connection, string DestHost, int DestPort, string SrcHost, int SrcPort);
    public delegate void TSSHOpenServerForwardingEvent(System.Object Sender, TElSSHTunnelConnection Connection);
    public delegate void TSSHOpenX11ForwardingEvent(System.Object Sender, TElSSHTunnelConnection Connection, string OrigHost, int OrigPort);
    public delegate void TSSHServerForwardingFailedEvent(System.Object Sender, object Data);
    /// <summary>
    /// RealPort is a ref value the handler can set in addition to Accept.
    /// </summary>
    public delegate void TSSHServerForwardingRequestEvent(System.Object Sender, string Address, int Port, ref bool Accept, ref int RealPort);
    public delegate void TSSHServerForwardingCancelEvent(System.Object Sender, string Address, int Port);
    /// <summary>
    /// The handler receives the single-connection flag, authentication protocol, cookie and screen
    /// number, and answers only through Accept.
    /// </summary>
    public delegate void TSSHX11ForwardingRequestEvent(System.Object Sender, bool SingleConnection, string AuthProtocol, string AuthCookie, int ScreenNumber, ref bool Accept);
    public delegate void TSSHTerminalRequestEvent(System.Object Sender, TElSSHTunnelConnection Connection, SBSSHTerm.TElTerminalInfo TerminalInfo, ref bool Accept);
    public delegate void TSSHSpecialMessageEvent(System.Object Sender, int Code, byte[] Buffer, int Size);
    public delegate void TSSHEnvironmentVariableReceivedEvent(System.Object Sender, TElSSHTunnelConnection Connection, string VarName, string VarValue);
}
