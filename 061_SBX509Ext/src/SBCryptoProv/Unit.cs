/*
 * Lets the SBCryptoProv __Global members be reached through the name Unit.
 */
namespace SBCryptoProv {
using SBUtils;
using SBCryptoProvUtils;
public class Unit : __Global {
    public Unit() {
    }
}
}
