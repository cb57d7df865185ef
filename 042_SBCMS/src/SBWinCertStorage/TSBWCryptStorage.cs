/*
 * Enumerates store access scopes, cryptographic provider kinds and store backends as fixed
 * integers starting at zero. The explicit values keep each member's number stable, so reordering
 * or inserting members does not shift numbers that were already stored or exchanged.
 */
using SBUtils;

namespace SBWinCertStorage
{
    public enum TSBStorageAccessType
    {
        atCurrentService = 0,
        atCurrentUser = 1,
        atCurrentUserGroupPolicy = 2,
        atLocalMachine = 3,
        atLocalMachineEnterprise = 4,
        atLocalMachineGroupPolicy = 5,
        atServices = 6,
        atUsers = 7
    }

    public enum TSBStorageProviderType
    {
        ptDefault = 0,
        ptBaseDSSDH = 1,
        ptBaseDSS = 2,
        ptBase = 3,
        ptRSASchannel = 4,
        ptRSASignature = 5,
        ptEnhancedDSSDH = 6,
        ptEnhancedRSAAES = 7,
        ptEnhanced = 8,
        ptBaseSmartCard = 9,
        ptStrong = 10,
        ptCryptoProGOST94 = 11,
        ptCryptoProGOST2001 = 12
    }

    public enum TSBStorageType
    {
        stSystem = 0,
        stRegistry = 1,
        stLDAP = 2,
        stMemory = 3
    }

}
