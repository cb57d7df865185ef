/*
 * Holds one mutable string that the whole process shares through a static field.
 */
using System.Security;

namespace SBChSConv
{
	internal static class PWideString
	{
        /// <summary>
        /// Null until assigned; any code in the assembly can overwrite it.
        /// </summary>
        public static string bs;
    }
}
