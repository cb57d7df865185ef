/*
 * Exposes the namespace's __Global members through an empty Unit class that adds nothing of its
 * own.
 */
using SBUtils;
using SBConstants;
using SBMath;
using SBRandom;
using SBASN1;
using SBASN1Tree;
using SBSHA;
using SBSHA2;
using SBPKCS5;
using SB3DES;
using SBRDN;
using SBX509Ext;
using SBRC2;
using SBRC4;
using SBAES;

namespace SBMSKeyBlob
{
public class Unit : __Global
{
}
}
