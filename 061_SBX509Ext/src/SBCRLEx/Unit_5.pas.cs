using System.Security.Cryptography;
using SBCRLBase;
using SBCRLBaseDc;
using SBCRLMan;
using SBCRLManDc;
using SBCRLTypes;
using SBUtils;
using SBX509Ext;
using SBX509;
using SBRDN;
using SBSettingObj;
using SBStorageSetting;
using SBCRLStorageTypes;
using SBDateLogicUtils;

namespace SBCRLEx
{
    /// <summary>
    /// Exposes the members of this namespace's __Global, including the CRL error message text,
    /// through a class named Unit.
    /// </summary>
    public class Unit : __Global
    {
    }
}
