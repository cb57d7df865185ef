/*
 * Declares managed mirrors of Windows certificate and CNG key-storage structures, plus delegate
 * types for native entry points. Structs use sequential layout so fields keep native order and
 * padding, which lets Marshal.PtrToStructure read records returned by the platform. Nested records
 * hold counts beside pointers to arrays, and callers walk those arrays themselves. The internal
 * delegates carry UnmanagedFunctionPointer so that a function address obtained at run time can
 * become a callable delegate through Marshal.GetDelegateForFunctionPointer. The NCrypt signatures
 * return a uint status, where 0 means success.
 */
using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
    /// <summary>
    /// Callback for system-store enumeration: a nonzero return continues and zero stops. The
    /// delegate instance must stay referenced while native code can still call it, or the garbage
    /// collector may reclaim it.
    /// </summary>
    public delegate uint PFN_CERT_ENUM_SYSTEM_STORE(/* [in] */ IntPtr pvSystemStore, 
        /* [in] */ uint dwFlags,
        /* [in] */ IntPtr pStoreInfo,
        /* [in] */ IntPtr pvReserved,
        /* [in] */ IntPtr pvArg);

    /// <summary>
    /// Same contract for physical stores; pwszStoreName points to a wide string, which is read with
    /// Marshal.PtrToStringUni.
    /// </summary>
    public delegate uint PFN_CERT_ENUM_PHYSICAL_STORE(
        /* [in] */ IntPtr pvSystemStore, 
        /* [in] */ uint dwFlags,
        /* [in] */ IntPtr pwszStoreName,
        /* [in] */ IntPtr pStoreInfo,
        /* [in] */ IntPtr pvReserved,
        /* [in] */ IntPtr pvArg);

    /// <summary>
    /// Data4 is laid out inline as 8 bytes, so the struct is 16 bytes: Data1, Data2 and Data3 sit
    /// at offsets 0, 4 and 6, and Data4 starts at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }

    /// <summary>
    /// The two halves form one 64-bit count, ((ulong)dwHighDateTime &lt;&lt; 32) | dwLowDateTime.
    /// For example, high 1 and low 0 give 4294967296, which DateTime.FromFileTimeUtc accepts after
    /// a cast to long.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    /// <summary>
    /// cbSize is the only field; set it to Marshal.SizeOf of this struct, 4 bytes, before passing
    /// it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _CERT_SYSTEM_STORE_INFO {
        public uint cbSize;
    }

    /// <summary>
    /// What pvFindPara points to depends on dwFindType, and the caller keeps that memory alive for
    /// the call. cbSize carries the struct's own size: four uints plus a pointer give 24 bytes on
    /// 64-bit and 20 on 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_STORE_PROV_FIND_INFO {
        public uint cbSize;
        public uint dwMsgAndCertEncodingType;
        public uint dwFindFlags;
        public uint dwFindType;
        public IntPtr pvFindPara;
    }

    /// <summary>
    /// Embeds the algorithm identifier and the key bit string by value, so their fields sit inline
    /// rather than behind pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }

    /// <summary>
    /// Nested structs and blobs are embedded by value in declared order, so inserting or reordering
    /// a field shifts every later offset and misreads native certificate data. cExtension is the
    /// extension count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_INFO
    {
        public uint dwVersion;
        public CRYPTOAPI_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPTOAPI_BLOB Issuer;
        public _FILETIME NotBefore;
        public _FILETIME NotAfter;
        public CRYPTOAPI_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        public uint cExtension;
    }

    /// <summary>
    /// fCritical is a 32-bit boolean where any nonzero value means critical. pszObjId is marshaled
    /// as a null-terminated ANSI string, so reading the struct yields a managed copy of the OID
    /// text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_EXTENSION
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        public uint fCritical;
        public CRYPTOAPI_BLOB Value;
    }


    /// <summary>
    /// pszObjId marshals the same way as in CERT_EXTENSION; Parameters carries the encoded
    /// parameters as a blob.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_ALGORITHM_IDENTIFIER
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        public CRYPTOAPI_BLOB Parameters;
    }

    /// <summary>
    /// pszAlgId is a raw pointer to a wide hash-algorithm name. The caller allocates it, for
    /// example with Marshal.StringToHGlobalUni, keeps it valid through the sign or verify call and
    /// frees it afterwards.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BCRYPT_PKCS1_PADDING_INFO {
        public IntPtr pszAlgId;
    }

    /// <summary>
    /// Each pad pointer is paired with its byte count, and the memory behind both pointers belongs
    /// to the caller.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HMAC_INFO {
        public uint HashAlgid;
        public IntPtr pbInnerString;
        public uint cbInnerString;
        public IntPtr pbOuterString;
        public uint cbOuterString;
    }

    /// <summary>
    /// CharSet.Unicode has no effect here because pszName is an IntPtr, so read it with
    /// Marshal.PtrToStringUni. The array stride is 24 bytes on 64-bit (8 + 3×4 = 20, rounded up to
    /// 8) and 16 bytes on 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct NCryptAlgorithmName {
        public IntPtr pszName;
        public uint dwClass;
        public uint dwAlgOperations;
        public uint dwFlags;
    }

    /// <summary>
    /// Describes cbBuffer bytes at pvBuffer, tagged by BufferType; the memory it points to must
    /// outlive any call that receives the descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct NCryptBuffer {
        public uint cbBuffer;
        public uint BufferType;
        public IntPtr pvBuffer;
    }

    /// <summary>
    /// pBuffers points to cBuffers contiguous NCryptBuffer entries. Two entries take 32 bytes on
    /// 64-bit (2 × 16) and 24 bytes on 32-bit (2 × 12).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NCryptBufferDesc {
        public uint ulVersion;
        public uint cBuffers;
        public IntPtr pBuffers;
    }

    /// <summary>
    /// Both name fields are wide-string pointers into native memory. Copy them with
    /// Marshal.PtrToStringUni before the buffer holding this record is released through
    /// TSBNCryptFreeBuffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct NCryptKeyName {
        public IntPtr pszName;
        public IntPtr pszAlgid;
        public uint dwLegacyKeySpec;
        public uint dwFlags;
    }

    /// <summary>
    /// The record holds two pointers, so provider-list entries are 16 bytes apart on 64-bit and 8
    /// bytes apart on 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct NCryptProviderName {
        public IntPtr pszName;
        public IntPtr pszComment;
    }


    /// <summary>
    /// The bit length is cbData × 8 − cUnusedBits. For example, cbData 3 with cUnusedBits 4 gives
    /// 20 bits, and the unused bits lie in the last byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_BIT_BLOB {
        public uint cbData;
        public IntPtr pbData;
        public uint cUnusedBits;
    }

    /// <summary>
    /// rgExtension points to cExtension consecutive extension records; a zero count means there is
    /// nothing to read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRL_ENTRY {
        public CRYPTOAPI_BLOB SerialNumber;
        public _FILETIME RevocationDate;
        public uint cExtension;
        public IntPtr rgExtension;
    }

    /// <summary>
    /// rgCRLEntry and rgExtension are arrays whose lengths are cCRLEntry and cExtension. Step
    /// through them using Marshal.SizeOf of the element type as the stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRL_INFO {
        public uint dwVersion;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPTOAPI_BLOB Issuer;
        public _FILETIME ThisUpdate;
        public _FILETIME NextUpdate;
        public uint cCRLEntry;
        public IntPtr rgCRLEntry;
        public uint cExtension;
        public IntPtr rgExtension;
    }

    /// <summary>
    /// pCrlInfo leads to a CRL_INFO to read with Marshal.PtrToStructure. pbCrlEncoded and
    /// cbCrlEncoded give the encoded bytes, and hCertStore is the store handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRL_CONTEXT {
        public uint dwCertEncodingType;
        public IntPtr pbCrlEncoded;
        public uint cbCrlEncoded;
        public IntPtr pCrlInfo;
        public IntPtr hCertStore;
    }

    /// <summary>
    /// Attributes are an array of cAttribute records behind rgAttribute, read the same way as CRL
    /// entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CTL_ENTRY {
        public CRYPTOAPI_BLOB SubjectIdentifier;
        public uint cAttribute;
        public IntPtr rgAttribute;
    }

    /// <summary>
    /// rgpszUsageIdentifier points to cUsageIdentifier pointers, each to an ANSI OID string.
    /// Reading it takes two levels: read each pointer, then call Marshal.PtrToStringAnsi on it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CTL_USAGE {
        public uint cUsageIdentifier;
        public IntPtr rgpszUsageIdentifier;
    }

    /// <summary>
    /// Embeds CTL_USAGE and the algorithm identifier inline; entries and extensions follow the
    /// count-plus-pointer pattern.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CTL_INFO {
        public uint dwVersion;
        public CTL_USAGE SubjectUsage;
        public CRYPTOAPI_BLOB ListIdentifier;
        public CRYPTOAPI_BLOB SequenceNumber;
        public _FILETIME ThisUpdate;
        public _FILETIME NextUpdate;
        public CRYPT_ALGORITHM_IDENTIFIER SubjectAlgorithm;
        public uint cCTLEntry;
        public IntPtr rgCTLEntry;
        public uint cExtension;
        public IntPtr rgExtension;
    }

    /// <summary>
    /// pCtlInfo leads to the decoded CTL_INFO. pbCtlEncoded/cbCtlEncoded and
    /// pbCtlContent/cbCtlContent hold raw byte ranges, and the two handles refer to the store and
    /// the message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CTL_CONTEXT {
        public uint dwMsgAndCertEncodingType;
        public IntPtr pbCtlEncoded;
        public uint cbCtlEncoded;
        public IntPtr pCtlInfo;
        public IntPtr hCertStore;
        public IntPtr hCryptMsg;
        public IntPtr pbCtlContent;
        public uint cbCtlContent;
    }

    /// <summary>
    /// Returns nonzero on success; pwszWizardTitle is a caller-owned wide-string pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBCryptUIWizImport(
        /* IN */ uint dwFlags,
        /* IN */ IntPtr hwndParent,
        /* IN LPCWSTR */ IntPtr pwszWizardTitle,
        /* IN */ IntPtr pImportSrc,
        /* IN */ IntPtr hDestCertStore);

    /// <summary>
    /// pfPropertiesChanged is written back and is nonzero when certificate properties were changed
    /// in the dialog.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBCryptUIDlgViewCertificate(
        /* IN PCCRYPTUI_VIEWCERTIFICATE_STRUCTW */ IntPtr pCertViewInfo,
        /* IN OUT */ref uint pfPropertiesChanged);

    /// <summary>
    /// Returns a pointer to the chosen certificate context, or IntPtr.Zero when nothing is
    /// selected.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate IntPtr TSBCryptUIDlgSelectCertificate(
        /* IN PCCRYPTUI_SELECTCERTIFICATE_STRUCTW */ IntPtr pcsc);

    /// <summary>
    /// Creates a key that cannot be used until properties are set and TSBNCryptFinalizeKey is
    /// called. phKey receives the handle, which is released with TSBNCryptFreeObject.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptCreatePersistedKey(
	    IntPtr hProvider, 
        ref IntPtr phKey, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszAlgId,                                      
        [MarshalAs(UnmanagedType.LPWStr)] string pszKeyName, 
        uint dwLegacyKeySpec, 
        uint dwFlags);

    /// <summary>
    /// With pbOutput set to IntPtr.Zero, pcbResult receives the needed output size; the caller
    /// allocates that many bytes and calls again. pPaddingInfo must match the padding flag given in
    /// dwFlags.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptDecrypt(
        IntPtr hKey, 
        IntPtr pbInput, 
        uint cbInput, 
        IntPtr pPaddingInfo, 
        IntPtr pbOutput, 
        uint cbOutput, 
        ref uint pcbResult, 
        uint dwFlags);

    /// <summary>
    /// Deletes the stored key and on success also releases hKey, so the handle must not be freed
    /// again afterwards.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptDeleteKey(
        IntPtr hKey, 
        uint dwFlags);

    /// <summary>
    /// Turns a secret handle from TSBNCryptSecretAgreement into key bytes using the named KDF, with
    /// the same size-query-then-fill pattern as decryption.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptDeriveKey(
        IntPtr hSharedSecret, 
        [MarshalAs(UnmanagedType.LPWStr)] string pwszKDF, 
        IntPtr pParameterList, 
        IntPtr pbDerivedKey, 
        uint cbDerivedKey, 
        ref uint pcbResult, 
        uint dwFlags);

    /// <summary>
    /// Same buffer contract as TSBNCryptDecrypt; pcbResult reports either the bytes written or the
    /// bytes required.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptEncrypt(
        IntPtr hKey, 
        IntPtr pbInput, 
        uint cbInput, 
        IntPtr pPaddingInfo, 
        IntPtr pbOutput, 
        uint cbOutput, 
        ref uint pcbResult, 
        uint dwFlags);

    /// <summary>
    /// On return pdwAlgCount holds the entry count, and the slot at ppAlgList holds a pointer to
    /// that many NCryptAlgorithmName records, which are freed with TSBNCryptFreeBuffer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptEnumAlgorithms(
        IntPtr hProvider, 
        uint dwAlgOperations, 
        ref uint pdwAlgCount, 
        IntPtr ppAlgList, 
        uint dwFlags);

    /// <summary>
    /// ppEnumState points to a state slot that starts as IntPtr.Zero and is passed unchanged on
    /// each later call. Each success leaves an NCryptKeyName pointer in the ppKeyName slot, and
    /// both results are released with TSBNCryptFreeBuffer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptEnumKeys(
        IntPtr hProvider, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszScope, 
        IntPtr ppKeyName, 
        IntPtr ppEnumState, 
        uint dwFlags);

    /// <summary>
    /// Works like algorithm enumeration: a count plus a slot that receives an NCryptProviderName
    /// array, freed with TSBNCryptFreeBuffer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptEnumStorageProviders(
        ref uint pdwProviderCount, 
        IntPtr ppProviderList, 
        uint dwFlags);

    /// <summary>
    /// pszBlobType selects the export format; the output uses the size-query-then-fill pattern.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptExportKey(
        IntPtr hKey, 
        IntPtr hExportKey, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszBlobType, 
        IntPtr pParameterList, 
        IntPtr pbOutput, 
        uint cbOutput, 
        ref uint pcbResult, 
        uint dwFlags);

    /// <summary>
    /// Must follow key creation and property setting, because the key only becomes usable once this
    /// succeeds.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptFinalizeKey(
        IntPtr hKey, 
        uint dwFlags);

    /// <summary>
    /// Releases memory returned by the NCrypt enumeration functions, not handles.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptFreeBuffer(
        IntPtr pvInput);

    /// <summary>
    /// Releases provider, key or secret handles; memory buffers go to TSBNCryptFreeBuffer instead.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptFreeObject(
        IntPtr hObject);

    /// <summary>
    /// Property names are wide strings. Pass pbOutput as IntPtr.Zero first to learn the size in
    /// pcbResult.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptGetProperty(
        IntPtr hObject, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszProperty, 
        IntPtr pbOutput, uint cbOutput, 
        ref uint pcbResult, 
        uint dwFlags);

    /// <summary>
    /// Loads a key blob of type pszBlobType into a new handle returned through phKey.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptImportKey(
        IntPtr hProvider, 
        IntPtr hImportKey, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszBlobType, 
        IntPtr pParameterList, 
        ref IntPtr phKey, 
        IntPtr pbData, 
        uint cbData, 
        uint dwFlags);

    /// <summary>
    /// Returns 0 when the provider supports pszAlgId.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptIsAlgSupported(
        IntPtr hProvider,
        [MarshalAs(UnmanagedType.LPWStr)] string pszAlgId,
        uint dwFlags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptIsKeyHandle(
        IntPtr hKey);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptKeyDerivation(
        IntPtr hProvider, 
        IntPtr hKey, 
        [MarshalAs(UnmanagedType.LPWStr)] string pswzDerivedKeyAlg, 
        uint cbDerivedKeyLength, 
        IntPtr pParameterList, 
        ref IntPtr phDerivedKey, 
        uint dwFlags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptNotifyChangeKey(
        IntPtr hProvider, 
        System.IntPtr phEvent, 
        uint dwFlags);

    /// <summary>
    /// Opens an existing named key; phKey receives the handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptOpenKey(
        IntPtr hProvider, 
        ref IntPtr phKey,
        [MarshalAs(UnmanagedType.LPWStr)] string pszKeyName, 
        uint dwLegacyKeySpec, 
        uint dwFlags);

    /// <summary>
    /// Takes the name as a raw pointer, so the caller marshals and frees the wide string itself or
    /// passes IntPtr.Zero.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptOpenKey2(
        IntPtr hProvider, 
        ref IntPtr phKey,
        IntPtr pszKeyName, 
        uint dwLegacyKeySpec, 
        uint dwFlags);

    /// <summary>
    /// Opens the provider handle needed before any key call; release it with TSBNCryptFreeObject.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptOpenStorageProvider(
        ref IntPtr phProvider, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszProviderName, 
        uint dwFlags);

    /// <summary>
    /// Raw-pointer variant of provider opening, with the same ownership rule as TSBNCryptOpenKey2.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptOpenStorageProvider2(
        ref IntPtr phProvider, 
        IntPtr pszProviderName, 
        uint dwFlags);

    /// <summary>
    /// Combines a private key and a peer public key into a secret handle for TSBNCryptDeriveKey;
    /// free that handle with TSBNCryptFreeObject.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptSecretAgreement(
        IntPtr hPrivKey, 
        IntPtr hPubKey, 
        ref IntPtr phSecret, 
        uint dwFlags);

    /// <summary>
    /// pbInput and cbInput give the property value bytes, for example 4 bytes for a uint property.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptSetProperty(
        IntPtr hObject, 
        [MarshalAs(UnmanagedType.LPWStr)] string pszProperty, 
        IntPtr pbInput, 
        uint cbInput, 
        uint dwFlags);

    /// <summary>
    /// Unlike the other functions, pcbResult is a raw pointer, so the caller supplies native memory
    /// for a 4-byte count and reads it back with Marshal.ReadInt32.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptSignHash(
        IntPtr hKey, 
        IntPtr pPaddingInfo, 
        IntPtr pbHashValue, 
        uint cbHashValue, 
        IntPtr pbSignature, 
        uint cbSignature, 
        IntPtr pcbResult, 
        uint dwFlags);

    /// <summary>
    /// Converts legacy CryptoAPI provider and key handles into NCrypt handles written to phProvider
    /// and phKey.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptTranslateHandle(
        ref IntPtr phProvider, 
        ref IntPtr phKey, 
        IntPtr hLegacyProv, 
        IntPtr hLegacyKey, 
        uint dwLegacyKeySpec, 
        uint dwFlags);

    /// <summary>
    /// Returns 0 when the signature matches the hash; the padding info must match the scheme used
    /// for signing.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate uint TSBNCryptVerifySignature(
        IntPtr hKey, 
        IntPtr pPaddingInfo, 
        IntPtr pbHashValue, 
        uint cbHashValue, 
        IntPtr pbSignature, 
        uint cbSignature, 
        uint dwFlags);
}
