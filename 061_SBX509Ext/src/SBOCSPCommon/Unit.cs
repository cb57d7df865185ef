/*
 * Empty class that inherits __Global, so that class's accessible static members can also be
 * reached through the name Unit.
 */
using SBUtils;
using SBCryptoProv;
using SBHashFunction;
using SBConstants;
using SBASN1Tree;
using SBRandom;
using SBMath;
using SBRSA;
using SBDSA;
using SBPublicKeyCrypto;
using SBX509;
using SBX509Ext;
using SBPKCS7;
using SBOCSPCommon;

namespace SBOCSPCommon
{
    public  class Unit : __Global
    {
    }
}
