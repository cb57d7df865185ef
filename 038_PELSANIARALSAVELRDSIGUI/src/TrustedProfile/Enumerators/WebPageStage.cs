using System.ComponentModel;
using PELSANIA.RALSAVEL.RD.SIG.UI.Attributes;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Enumerators
{
  /// <summary>
  /// The pages of the trusted-profile signing service that the embedded browser passes through,
  /// each told by its address (scheme, host, port and path).
  /// </summary>
  public enum WebPageStage
  {
    Unknown,

    /// <summary>The service's start page: the document is uploaded here.</summary>
    [Description("Dodaj dokument")]
    [StageUrl("https://moj.gov.pl/nforms/signer/upload")]
    Upload,

    /// <summary>The sign-in to the trusted profile.</summary>
    [Description("Logowanie do profilu zaufanego")]
    [StageUrl("https://login.gov.pl/login/login")]
    [StageUrl("https://pz.gov.pl/dt/login/login")]
    Login,

    /// <summary>The signing of the uploaded document with the profile.</summary>
    [Description("Podpisywanie dokumentu")]
    [StageUrl("https://pz.gov.pl/pz/documentSigning")]
    Sign
  }
}
