/*
 * Defines the CAdES S/MIME error codes and message strings, makes sure the CAdES part handler's
 * static constructor runs when this class is initialized, and copies single certificates between
 * storages.
 */
namespace SBSMIMECAdES{

using System;
using System.ComponentModel;
using SBStrUtils;
using SBASN1Tree;
using SBASN1;
using SBX509;
using SBSHA;
using SBCustomCertStorage;
using SBMessages;
using SBPKCS7;
using SBRDN;


public class __Global {
	public const int SB_SMIME_ERROR_CADES_BASE = 82176;

	/// <summary>
	/// Codes are offsets from the base, so this one is 82177.
	/// </summary>
	public const int SB_SMIME_ERROR_NO_CADESREVOCATION_INFO = SB_SMIME_ERROR_CADES_BASE + 1;

	internal const string SNotDefinedCertStorage = "Certificate storage not specified or the storage is empty";

	internal const string SDecodeMessageErrOutSize = "Failed to decrypt message: cannot calculate destination buffer size";

	internal const string SDecodeNotFindCertificate = "Certificate needed to decode the message was not found";

	internal const string SDecodeMessageErrorCode = "Message decryption error code: {0}";

	public static bool Initialize() {
		// Forces the handler type's static initialization, in case it has side effects.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElMessagePartHandlerSMimeCAdES).TypeHandle);
		return true;
	}

	/// <summary>
	/// Does nothing if the source is null or the index is outside 0..Count-1. If the destination is
	/// null, it creates a memory storage and returns it through the ref parameter.
	/// </summary>
	internal static void AddCertificate(ref TElCustomCertStorage DestCertStorage, TElCustomCertStorage SrcCertStorage, int SrcCertIndex) {
		if (SrcCertStorage != null && SrcCertIndex >= 0 && SrcCertIndex < SrcCertStorage.Count) {
			if (DestCertStorage == null)
				DestCertStorage = new TElMemoryCertStorage((Component)null);
			DestCertStorage.Add(SrcCertStorage.get_Certificates(SrcCertIndex), true);
		}
	}

	/// <summary>
	/// Evaluated during type initialization, so reading any static of this class calls Initialize
	/// first.
	/// </summary>
	internal static readonly bool Initialized = Initialize();
}

public class Unit : __Global {
}}
