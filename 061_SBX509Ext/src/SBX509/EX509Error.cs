/*
 * Exception type for X.509 errors that forwards its message and optional numeric code to
 * ESecureBlackboxError.
 */
namespace SBX509
{
  using System;
  using System.Runtime.InteropServices;
  using SBUtils;
  using SBRDN;
  using SBASN1;
  using SBASN1Tree;
  using SBPEM;
  using SBCustomCertStorage;
  using SBConstants;
  using SBX509Ext;
  using SBStrUtils;
  using SBSocket;
  using SBHashFunction;
  using SBPublicKeyCrypto;
  using SBCRLStorage;

  #pragma warning disable 1591

  #region Exception classes
  [StructLayout(LayoutKind.Auto)]
  public class EX509Error : ESecureBlackboxError
  {
    public EX509Error(string Message) : base(Message) {
    }
    
    /// <summary>
    /// Fake defaults to 0 and is passed to the base unchanged.
    /// </summary>
    public EX509Error(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) {
    }
  }

  #endregion
}
