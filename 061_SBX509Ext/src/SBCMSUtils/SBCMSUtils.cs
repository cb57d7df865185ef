/*
 * Declares two empty classes with default constructors only, where Unit derives from __Global.
 */
using System.Runtime.InteropServices;
namespace SBCMSUtils
{
	[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public __Global()
		{
		}
	}

	[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
