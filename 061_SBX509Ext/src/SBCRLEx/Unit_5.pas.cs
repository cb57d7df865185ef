/*
 * Declares an empty Unit class that only inherits the members of __Global.
 */
using System.Security.Cryptography;
using SBUtils;
using SBX509Ext;
using SBX509;
using SBRDN;

namespace SBCRLEx
{
    public class Unit : __Global
    {
    }
}
