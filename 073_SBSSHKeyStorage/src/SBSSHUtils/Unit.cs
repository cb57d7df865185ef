/*
 * Exposes the SSH helper methods of __Global through an empty Unit subclass.
 */
namespace SBSSHUtils
{
    using SBConstants;
    using SBMath;
    using SBSSHConstants;
    using SBStrUtils;
    using SBUtils;

    public class Unit : SBSSHUtils.__Global
    {
    }
}
