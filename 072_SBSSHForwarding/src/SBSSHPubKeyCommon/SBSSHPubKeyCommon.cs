/*
 * Declares the callback signatures for the public-key subsystem, along with the status codes and
 * the buffer size it uses. The add, list-attributes, list and remove handlers receive ErrorCode
 * and Comment by ref, so they report a result by writing those two values for the caller to read
 * back. The static constructor forces initialisation of the units this one depends on.
 */
using System;
using System.Collections;
using SecureBlackbox.System;
		using SBUtils;
		using SBStringList;
		using SBSSHCommon;
		using SBSSHKeyStorage;
		using SBSSHConstants;
		using SBSSHUtils;

namespace SBSSHPubKeyCommon {
	/// <summary>
	/// Overwrite is passed by value, so it is only an input to the handler; just ErrorCode and
	/// Comment flow back to the caller.
	/// </summary>
	public delegate void  TSBSSHPublicKeyAddEvent(System.Object Sender, TElSSHKey Key, TElSSHPublicKeyAttributes Attributes, bool Overwrite, ref int ErrorCode, ref string Comment);

	public delegate void  TSBSSHPublicKeyAttributeEvent(System.Object Sender, string Attr, bool Compulsory);

	/// <summary>
	/// Supported is passed by ref, so the caller reads the handler's answer. With several handlers
	/// attached, the last assignment wins.
	/// </summary>
	public delegate void  TSBSSHPublicKeyAttrubuteSupportedEvent(System.Object Sender, string Attr, ref bool Supported);

	public delegate void  TSBSSHPublicKeyErrorEvent(System.Object Sender, int ErrorCode, string Comment);

	public delegate void  TSBSSHPublicKeyInvalidReplyEvent(System.Object Sender);

	/// <summary>
	/// Names and Compulsories come as a TElStringList and a TElBits object rather than arrays.
	/// </summary>
	public delegate void  TSBSSHPublicKeyListAttributesEvent(System.Object Sender, TElStringList Names, TElBits Compulsories, ref int ErrorCode, ref string Comment);

	/// <summary>
	/// Keys and Attributes are untyped ArrayLists, so every item has to be cast when it is used.
	/// </summary>
	public delegate void  TSBSSHPublicKeyListEvent(System.Object Sender, System.Collections.ArrayList Keys, System.Collections.ArrayList Attributes, ref int ErrorCode, ref string Comment);

	public delegate void  TSBSSHPublicKeyPublicKeyEvent(System.Object Sender, TElSSHKey Key, TElSSHPublicKeyAttributes Attributes);

	/// <summary>
	/// Unlike TSSHReceiveEvent, Written is ref rather than out, so a handler that does not assign
	/// it leaves the caller's starting value in place.
	/// </summary>
	public delegate void  TSBSSHPublicKeyReceiveEvent(System.Object Sender, ref byte[] Buffer, int MaxSize, ref int Written);

	public delegate void  TSBSSHPublicKeyRemoveEvent(System.Object Sender, TElSSHKey Key, ref int ErrorCode, ref string Comment);

	/// <summary>
	/// Buffer comes with Offset and Size, so a handler should send the slice those two select
	/// rather than the whole array. For example, Offset 4 and Size 10 cover bytes 4 to 13.
	/// </summary>
	public delegate void  TSBSSHPublicKeySendEvent(System.Object Sender, byte[] Buffer, int Offset, int Size);

	public delegate void  TSBSSHPublicKeyStatusEvent(System.Object Sender, int Status, string Descr, string Tag);

	public class Unit {
		/// <summary>
		/// The status codes run from 0 to 9 with no gaps, and each fits in a byte.
		/// </summary>
		public const byte SSH_PUBLICKEY_SUCCESS = 0;
		public const byte SSH_PUBLICKEY_ACCESS_DENIED = 1;
		public const byte SSH_PUBLICKEY_STORAGE_EXCEEDED = 2;
		public const byte SSH_PUBLICKEY_VERSION_NOT_SUPPORTED = 3;
		public const byte SSH_PUBLICKEY_KEY_NOT_FOUND = 4;
		public const byte SSH_PUBLICKEY_KEY_NOT_SUPPORTED = 5;
		public const byte SSH_PUBLICKEY_KEY_ALREADY_PRESENT = 6;
		public const byte SSH_PUBLICKEY_GENERAL_FAILURE = 7;
		public const byte SSH_PUBLICKEY_REQUEST_NOT_SUPPORTED = 8;
		public const byte SSH_PUBLICKEY_ATTRIBUTE_NOT_SUPPORTED = 9;
		/// <summary>
		/// 16384 bytes is 16 KiB, which fits within ushort's maximum of 65535.
		/// </summary>
		public const ushort BUFFER_SIZE = 16384;

		static Unit() {
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBStringList.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHCommon.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHConstants.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHKeyStorage.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SBSSHUtils.Unit).TypeHandle);
			SBSSHPubKeyCommon();
		}

		public static void SBSSHPubKeyCommon() {}
	}
}
