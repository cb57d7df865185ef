/*
 * Disposal adds nothing for this class and only runs the base class's Dispose with the same flag.
 */
using SBPublicKeyCrypto;
using SBCustomCrypto;
using SBCryptoProv;
using SBUtils;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBPublicKeyCrypto
{
	using SBCryptoProv;

    public partial class TElDHKeyMaterial
    {
        protected override void Dispose(bool Disposing)
        {
			base.Dispose(Disposing);
        }
    }
}
