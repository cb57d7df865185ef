/*
 * Empty subclass inheriting every static helper and constant from __Global.
 */
namespace SBWebDAVServer
{
	public class Unit : __Global
	{
	}
}
