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
    /// <summary>
    /// Chooses when the banner is sent: before authentication or after it succeeds.
    /// </summary>
    public enum TSBSSHBannerSendStage
    {
        bssBeforeAuth,
        bssAfterSuccess
    }

    /// <summary>
    /// Hostbased authentication check; the handler sets Accept to let the client in.
    /// </summary>
    public delegate void TSSHAuthHostbasedEvent(System.Object Sender, string Username, string ClientUsername, string ClientHostname, TElSSHKey Key, ref bool Accept);

    public delegate void TSSHAuthAttemptEvent(System.Object Sender, string Username, int AuthType, ref bool Accept);

    /// <summary>
    /// Lets the handler supply the banner text and its language tag for a user and auth type.
    /// </summary>
    public delegate void TSSHAuthBannerEvent(System.Object Sender, string Username, int AuthType, ref string Banner, ref byte[] LanguageTag);

    /// <summary>
    /// Fills in the keyboard-interactive prompts. Echoes holds one bit per request saying whether
    /// that input is shown.
    /// </summary>
    public delegate void TSSHAuthKeyboardEvent(System.Object Sender, string Username, TElStringList Submethods, ref string Name, ref string Instruction,
        TElStringList Requests, TElBits Echoes);

    /// <summary>
    /// Checks the responses; it may set NewRequests to start another round, or set Accept.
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
}
