namespace SBSSHUtils
{
    using SBBinaryReader;
    using SBConstants;
    using SBMath;
    using SBRSA;
    using SBSSHConstants;
    using SBSSHKeyStorage;
    using SBSSHKeyUtils;
    using SBSSHTypes;
    using SBStrUtils;
    using SBUtils;
    using SBX509;
    using SysUtils;

    /// <summary>
    /// Carries the shared helpers under the unit name without adding members.
    /// </summary>
    public class Unit : SBSSHUtils.__Global
    {
    }
}
