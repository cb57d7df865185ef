/*
 * Declares seven static holder classes, each with a single static field: _Value of type uint, int
 * or short, or in TCKAttributes the array _Values. None has an initializer, so each number starts
 * at zero and the array at null until assigned.
 */
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBHashFunction;
using SBPKCS11;
using SBSHA2;
using SBStrUtils;
using SBUtils;
using SBPublicKeyCrypto;
using SBX509;

namespace SBPKCS11Base
{
	#region declare internal class TElPKCS11NotificationFlag
	internal static class TElPKCS11NotificationFlag
	{
		public static uint _Value;
	}
	#endregion

	#region declare internal class TElPKCS11UserType
	internal static class TElPKCS11UserType
	{
		public static int _Value;
	}
	#endregion

	#region declare internal class TElPKCS11KeyType
	internal static class TElPKCS11KeyType
	{
		public static uint _Value;
	}
	#endregion

	#region declare internal class TElPKCS11SessionState
	internal static class TElPKCS11SessionState
	{
		public static short _Value;
	}
	#endregion

	#region declare internal class TSBPKCS11StorageOption
	internal static class TSBPKCS11StorageOption
	{
		public static int _Value;
	}
	#endregion

	#region declare internal class TSBPKCS11StorageOptions
	internal static class TSBPKCS11StorageOptions
	{
		public static int _Value;
	}
	#endregion

	#region declare internal class TCKAttributes
	internal static class TCKAttributes
	{
		/// <summary>
		/// SBPKCS11Common is not among this file's using directives, so the attribute type is named
		/// in full.
		/// </summary>
		public static SBPKCS11Common.TPKCS11Attribute[] _Values;
	}
	#endregion
}
