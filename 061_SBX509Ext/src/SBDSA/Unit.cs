using SBUtils;
using SBConstants;
using SBTypes;
using SBSharedResource;
using SBSHA;
using SBHMAC;
using SBMath;
using SBStrUtils;
using SBASN1;
using SBASN1Tree;
using SBRandom;
using SBPublicKeyCrypto;

namespace SBDSA
{
    /// <summary>
    /// The class implements Unit
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]	
    public class Unit : SBDSA.__Global
    {
    }
}
