/*
 * Declares PKCS#11-named holders for interop values: each static class wraps one public static
 * Value field typed as an integer, byte, pointer-sized nint, array or SecureBlackbox PKCS#11
 * record. The classes have no methods and never call each other; code elsewhere reads and writes
 * these fields directly. CK_MECHANISM is the one instantiable type and is embedded by
 * CK_MECHANISM_PTR.
 */
using System;

using SecureBlackbox;
  

namespace SBPKCS11Common
{
	/// <summary>
	/// Each holder has exactly one public static Value, so every caller in the process shares that
	/// single slot; nothing here locks it.
	/// </summary>
	internal static class CK_RV
	{
		public static uint Value;
	}
	
	internal static class CK_ULONG
	{
		public static uint Value;
	}


	internal static class CK_LONG
	{
		public static int Value;
	}

	internal static class CK_USHORT
	{
		public static ushort Value;
	}

	internal static class CK_FLAGS
	{
		public static uint Value = 0;
	}

	internal static class CK_SLOT_ID
	{
		public static uint Value;
	}
	
	internal static class CK_SLOT_ID_ARRAY
	{
		public static uint[] Value;
	}

	internal static class CK_SESSION_HANDLE
	{
		public static uint Value;
	}

	/// <summary>
	/// nint is pointer-sized, 4 bytes in a 32-bit process and 8 in a 64-bit one, unlike the fixed
	/// 32-bit uint holders.
	/// </summary>
	internal static class CK_VOID_PTR
	{
		public static nint Value;
	}

	internal static class CK_USER_TYPE
	{
		public static int Value;
	}

	internal static class CK_NOTIFICATION
	{
		public static uint Value;
	}

	internal static class CK_STATE
	{
		public static uint Value;
	}
		
	internal static class CK_ATTRIBUTE_TYPE
	{
		public static uint Value;
	}
	
	internal static class CK_KEY_TYPE
	{
		public static uint Value;
	}

	internal static class CK_UTF8CHAR_PTR
	{
		public static nint Value;
	}

	internal static class CK_OBJECT_CLASS
	{
		public static uint Value;
	}
	
	internal static class CK_CERTIFICATE_TYPE
	{
		public static uint Value;
	}

	internal static class CK_OBJECT_HANDLE
	{
		public static uint Value;
	}

	internal static class CK_OBJECT_HANDLE_ARRAY
	{
		public static uint[] Value;
	}

	internal static class CK_BYTE
	{
		public static byte Value;
	}

	internal static class CK_CHAR
	{
		public static byte Value;
	}

	internal static class CK_UTF8CHAR
	{
		public static byte Value;
	}

	internal static class CK_BBOOL
	{
		public static byte Value;
	}

	internal static class CK_VOID
	{
		public static nint Value;
	}

	internal static class CK_BYTE_PTR
	{
		public static nint Value;
	}

	/// <summary>
	/// C# structs default to sequential layout, so if this is marshalled, the three fields keep
	/// this order.
	/// </summary>
	public struct CK_MECHANISM
	{
		public UInt32 mechanism;
		public nint pParameter;
		public UInt32 ulParameterLen;
	}




	internal static class CK_ULONG_PTR
	{
		public static nint Value;
	}

	/// <summary>
	/// These hold SecureBlackbox types directly; each _PTR class stores the same type as its
	/// non-pointer partner, not an address.
	/// </summary>
	internal static class CK_C_INITIALIZE_ARGS_PTR
	{
		public static TPKCS11InitializeArgs Value;
	}

	internal static class CK_C_INITIALIZE_ARGS_NSS_PTR
	{
		public static TPKCS11InitializeArgsNSS Value;
	}

	internal static class CK_INFO
	{
		public static TPKCS11Info Value;
	}

	internal static class CK_INFO_PTR
	{
		public static TPKCS11Info Value;
	}

	internal static class CK_SLOT_INFO
	{
		public static TPKCS11SlotInfo Value;
	}

	internal static class CK_SLOT_INFO_PTR
	{
		public static TPKCS11SlotInfo Value;
	}

	internal static class CK_TOKEN_INFO
	{
		public static TPKCS11TokenInfo Value;
	}

	internal static class CK_TOKEN_INFO_PTR
	{
		public static TPKCS11TokenInfo Value;
	}

	internal static class CK_SESSION_INFO
	{
		public static TPKCS11SessionInfo Value;
	}

	internal static class CK_SESSION_INFO_PTR
	{
		public static TPKCS11SessionInfo Value;
	}

	internal static class CK_ATTRIBUTE
	{
		public static TPKCS11Attribute Value;
	}
	
	internal static class CK_ATTRIBUTE_PTR
	{
		public static TPKCS11Attribute Value;
	}

	internal static class CK_MECHANISM_TYPE
	{
		public static uint Value;
	}

	/// <summary>
	/// CK_MECHANISM is a struct, so Value is a copy; editing a local copy leaves this field
	/// unchanged.
	/// </summary>
	internal static class CK_MECHANISM_PTR
	{
		public static CK_MECHANISM Value;
	}

	internal static class CK_MECHANISM_INFO
	{
		public static TPKCS11MechanismInfo Value;
	}

	internal static class CK_MECHANISM_INFO_PTR
	{
		public static TPKCS11MechanismInfo Value;
	}
}
