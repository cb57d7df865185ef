/*
 * Declares an empty Unit class that only inherits the members of this namespace's __Global.
 */
using SBCryptoProvPKCS11;
using SBUtils;

namespace SBCryptoProvPKCS11
{
    public class Unit : __Global
    {
    }
}
