/*
 * Exposes the members of __Global under the name Unit by inheriting from it.
 */
using System.Runtime.CompilerServices;
namespace SBPGPMIME
{
	public class Unit: __Global{}
}
