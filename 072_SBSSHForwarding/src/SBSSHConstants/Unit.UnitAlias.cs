using SecureBlackbox.System;

namespace SBSSHConstants
{
	public partial class __Global
	{
		/// <summary>
		/// Empty method; it holds no state and calling it has no effect.
		/// </summary>
		public static void SBSSHConstants()
		{
		}
	}

	/// <summary>
	/// The unit's older name; its members are those of __Global.
	/// </summary>
	public class Unit : __Global
	{
	}
}
