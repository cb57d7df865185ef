/*
 * Declares internal static holder classes named after PKCS#11 C types. Each has only one public
 * static Value field, whose managed type matches the named C type, for example uint for CK_ULONG
 * and IntPtr for the raw pointer names. Every field is a single process-wide slot that starts at
 * its type's default, so a write through one holder is seen by every reader of it.
 */
using System;

using SBRandom;
using SBStrUtils;
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using SBDSA;
using SBPublicKeyCrypto;
using SBRSA;
using SBUtils;
using SBX509;
using SBSymmetricCrypto;
using SBConstants;
using SBX509Ext;

namespace SBPKCS11Common {
    /// <summary>
    /// Int, unlike the uint used by most handle, flag and class holders, so values moved between
    /// them need a cast.
    /// </summary>
    internal static class CK_USER_TYPE {
        public static int Value;
    }

    /// <summary>
    /// CK_ATTRIBUTE, CK_ATTRIBUTE_PTR and PPKCS11Attribute all carry TPKCS11Attribute, so the three
    /// have the same field type.
    /// </summary>
    internal static class CK_ATTRIBUTE {
        public static TPKCS11Attribute Value;
    }

    /// <summary>
    /// Several holders named with _PTR or a P prefix carry the structure value itself, not an
    /// IntPtr.
    /// </summary>
    internal static class CK_MECHANISM_INFO_PTR {
        public static TPKCS11MechanismInfo Value;
    }

    internal static class CK_INFO_PTR {
        public static TPKCS11Info Value;
    }

    internal static class CK_TOKEN_INFO_PTR {
        public static TPKCS11TokenInfo Value;
    }

    internal static class CK_C_INITIALIZE_ARGS_PTR {
        public static TPKCS11InitializeArgs Value;
    }

    internal static class CK_SESSION_INFO {
        public static TPKCS11SessionInfo Value;
    }

    internal static class CK_CERTIFICATE_TYPE {
        public static uint Value;
    }

    internal static class CK_ATTRIBUTE_PTR {
        public static TPKCS11Attribute Value;
    }

    internal static class CK_SLOT_INFO_PTR {
        public static TPKCS11SlotInfo Value;
    }

    /// <summary>
    /// Byte rather than bool, matching the one-byte CK_BBOOL of the PKCS#11 standard.
    /// </summary>
    internal static class CK_BBOOL {
        public static byte Value;
    }

    internal static class CK_SESSION_INFO_PTR {
        public static TPKCS11SessionInfo Value;
    }

    internal static class CK_OBJECT_CLASS {
        public static uint Value;
    }

    internal static class CK_SESSION_HANDLE {
        public static uint Value;
    }

    internal static class CK_ATTRIBUTE_TYPE {
        public static uint Value;
    }

    internal static class CK_INFO {
        public static TPKCS11Info Value;
    }

    internal static class CK_OBJECT_HANDLE {
        public static uint Value;
    }

    internal static class PPKCS11Attribute {
        public static TPKCS11Attribute Value;
    }

    internal static class CK_STATE {
        public static uint Value;
    }

    /// <summary>
    /// Only this holder, CK_VOID, CK_BYTE_PTR, CK_ULONG_PTR and CK_VOID_PTR carry an IntPtr.
    /// </summary>
    internal static class CK_UTF8CHAR_PTR {
        public static IntPtr Value;
    }

    internal static class CK_FLAGS {
        public static uint Value;
    }

    /// <summary>
    /// Uint is 32 bits on every platform.
    /// </summary>
    internal static class CK_ULONG {
        public static uint Value;
    }

    internal static class PPKCS11InitializeArgs {
        public static TPKCS11InitializeArgs Value;
    }

    /// <summary>
    /// Carries CK_MECHANISM, a type named like the C structure rather than with the TPKCS11 prefix
    /// used by the other structure holders.
    /// </summary>
    internal static class CK_MECHANISM_PTR {
        public static CK_MECHANISM Value;
    }

    /// <summary>
    /// Array holders such as this one and CK_OBJECT_HANDLE_ARRAY start as null until assigned.
    /// </summary>
    internal static class CK_SLOT_ID_ARRAY {
        public static uint[] Value;
    }

    internal static class CK_RV {
        public static uint Value;
    }

    internal static class CK_VOID {
        public static IntPtr Value;
    }

    internal static class CK_SLOT_ID {
        public static uint Value;
    }

    internal static class CK_MECHANISM_INFO {
        public static TPKCS11MechanismInfo Value;
    }

    internal static class PPKCS11SessionInfo {
        public static TPKCS11SessionInfo Value;
    }

    internal static class CK_BYTE_PTR {
        public static IntPtr Value;
    }

    /// <summary>
    /// Ushort, 16 bits.
    /// </summary>
    internal static class CK_USHORT {
        public static ushort Value;
    }

    internal static class CK_CHAR {
        public static byte Value;
    }

    internal static class CK_OBJECT_HANDLE_ARRAY {
        public static uint[] Value;
    }

    internal static class CK_TOKEN_INFO {
        public static TPKCS11TokenInfo Value;
    }

    internal static class PPKCS11MechanismInfo {
        public static TPKCS11MechanismInfo Value;
    }

    internal static class PPKCS11TokenInfo {
        public static TPKCS11TokenInfo Value;
    }

    internal static class CK_KEY_TYPE {
        public static uint Value;
    }

    internal static class CK_MECHANISM_TYPE {
        public static uint Value;
    }

    internal static class PPKCS11Info {
        public static TPKCS11Info Value;
    }

    internal static class CK_SLOT_INFO {
        public static TPKCS11SlotInfo Value;
    }

    internal static class CK_UTF8CHAR {
        public static byte Value;
    }

    /// <summary>
    /// Int, the signed 32-bit counterpart of the uint used for CK_ULONG.
    /// </summary>
    internal static class CK_LONG {
        public static int Value;
    }

    internal static class CK_NOTIFICATION {
        public static uint Value;
    }

    internal static class CK_BYTE {
        public static byte Value;
    }

    internal static class PPKCS11SlotInfo {
        public static TPKCS11SlotInfo Value;
    }

    internal static class CK_ULONG_PTR {
        public static IntPtr Value;
    }

    internal static class CK_VOID_PTR {
        public static IntPtr Value;
    }
}
