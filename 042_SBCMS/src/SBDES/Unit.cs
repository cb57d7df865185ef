/*
 * Declares an empty Unit class deriving from __Global, with no members.
 */
using System.Security.Cryptography;

namespace SBDES
{
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}

}
