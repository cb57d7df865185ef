/*
 * Two static holders each expose one shared byte array, which stays null until some code assigns
 * it.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SecureBlackbox;

namespace SBPGPUtils
{
	static class TSBMPInt
	{
		public static byte[] Value;
	}

	static class TSBSalt
	{
		public static byte[] Value;
	}
}
