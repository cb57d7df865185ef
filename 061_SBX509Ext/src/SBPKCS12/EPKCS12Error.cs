/*
 * Defines an exception class deriving from ESecureBlackboxError. Both constructors pass their
 * arguments unchanged to the matching base constructor, and the attribute records 0 as Fake's
 * default value.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBX509;
using SBPKCS7;
using SBCustomCertStorage;
using SBStrUtils;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBRandom;
using SBRDN;

namespace SBPKCS12
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class EPKCS12Error: ESecureBlackboxError
  {
    public EPKCS12Error(string Message)
          : base(Message)
    {
    }

	public EPKCS12Error(string Message, int Code, [DefaultParameterValue(0)] int Fake)
          : base(Message, Code, Fake)
    {
    }
}
}
