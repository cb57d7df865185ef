/*
 * Declares an empty Unit class deriving from __Global.
 */
namespace SBRevokedKeys
{
	public class Unit : __Global
	{
		public Unit()
		{

		}
	}

}
