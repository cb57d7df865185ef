using SecureBlackbox.System;

namespace SBSSHConstants
{
	public partial class Unit
	{
		/// <summary>
		/// Empty method; it holds no state and calling it has no effect.
		/// </summary>
		public static void SBSSHConstants()
		{
		}
	}
}
