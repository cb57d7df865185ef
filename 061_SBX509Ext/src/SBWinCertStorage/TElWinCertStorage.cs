/*
 * Exposes Windows CryptoAPI certificate stores (system, physical, registry, LDAP or a single
 * in-memory store) as a TElCustomCertStorage list. Open first releases anything already held, then
 * opens every configured store and duplicates each certificate context it enumerates into
 * FCtxList; FStoreIndexes records which opened store each context came from. FList is a parallel
 * cache of certificate objects, built only when GetCertificates first reads an entry. Changing the
 * store lists, the storage type or the access type reopens the storage. Add and Remove write
 * straight through to the Windows store, and private keys are moved into new CryptoAPI key
 * containers as MS key blobs. A nested MetaClass singleton handles store enumeration and maps the
 * provider and access settings to CryptoAPI values.
 */
namespace SBWinCertStorage {
    using System;
    using System.Runtime.InteropServices;
    using SBCustomCertStorage;
    using SBCryptoProvWin32;
    using SBX509;
    using SBWinCrypt;
    using SBCryptoProv;
    using SBStringList;
    using System.ComponentModel;
    using System.Collections;
    using SBUtils;

	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.ComponentModel.ToolboxItemAttribute(true)]
	public class TElWinCertStorage : TElCustomCertStorage {
		
		/// <summary>
		/// Registry root names matched by OpenRegistryStore. Position i pairs with
		/// RegistryRootKeys[i], so both arrays must keep the same order, and the lookup loop there
		/// is written for exactly five entries.
		/// </summary>
		private readonly static string[] RegistryRootNames = {
			"HKEY_CLASSES_ROOT", 
			"HKEY_CURRENT_CONFIG", 
			"HKEY_CURRENT_USER", 
			"HKEY_LOCAL_MACHINE", 
			"HKEY_USERS" };
		
		/// <summary>
		/// Predefined root key handles passed to RegOpenKeyEx, in the same order as
		/// RegistryRootNames.
		/// </summary>
		private readonly static uint[] RegistryRootKeys = {
			2147483648U, 
			2147483653U, 
			2147483649U, 
			2147483650U, 
			2147483651U };
		
		/// <summary>
		/// Names of the stores to open. Any change the list reports through OnChange reopens the
		/// storage, because the constructor subscribes HandleStoresChange to it.
		/// </summary>
		private TElStringList FStores;
		/// <summary>
		/// Physical store names. When this list is non-empty and the storage type is stSystem, Open
		/// opens every store\physical pair instead of whole system stores.
		/// </summary>
		private TElStringList FPhysicalStores;
		private TSBStorageType FStorageType;
		private TSBStorageAccessType FAccessType;
		private TSBStorageProviderType FProvider;
		private bool FReadOnly;
		/// <summary>
		/// Cache of certificate objects kept parallel to FCtxList. Slots stay null until
		/// GetCertificates fills them, and Open pads the list so every context has a slot.
		/// </summary>
		private TSBDisposableObjectList FList;
		/// <summary>
		/// Duplicated CERT_CONTEXT pointers, one per enumerated certificate. This object owns them,
		/// and ClearInfo or Remove frees them.
		/// </summary>
		private System.Collections.ArrayList FCtxList;
		/// <summary>
		/// Parallel to FCtxList. Each entry is the index into FSystemStoresCtx of the store the
		/// certificate came from, and GetCertificates turns it back into a store name.
		/// </summary>
		private System.Collections.ArrayList FStoreIndexes;
		/// <summary>
		/// Handles of the opened stores. They stay open while the storage is open and are closed by
		/// ClearInfo; a store that failed to open leaves a zero in its slot.
		/// </summary>
		private System.IntPtr[] FSystemStoresCtx;
		/// <summary>
		/// When set, Add falls back to CertOpenSystemStore if opening a system store with the
		/// configured rights returns no handle.
		/// </summary>
		private bool FTryCurrentUser;
		private TElCustomCryptoProvider FCryptoProvider;
		
		/// <summary>
		/// Copies the names into the existing list instead of replacing it, so the OnChange
		/// subscription made in the constructor stays attached.
		/// </summary>
		private void SetPhysicalStores(TElStringList Value) {
			FPhysicalStores.Assign(Value);
		}
		
		private void SetStores(TElStringList Value) {
			FStores.Assign(Value);
		}
		
		
		/// <summary>
		/// Reopens only when the value really changes, since each reopen frees and re-enumerates
		/// every context.
		/// </summary>
		private void SetStorageType(TSBStorageType Value) {
			if (FStorageType != Value) {
				FStorageType = Value;
				HandleStoresChange(null);
			}
		}
		
		/// <summary>
		/// The access type decides the store location used in the rights Open passes to CryptoAPI,
		/// so a change reopens the storage at the new location.
		/// </summary>
		private void SetAccessType(TSBStorageAccessType Value) {
			if (FAccessType != Value) {
				FAccessType = Value;
				HandleStoresChange(null);
			}
		}
		
		/// <summary>
		/// Certificates built by GetCertificates use the assigned provider, or the Win32 provider
		/// when none has been set.
		/// </summary>
		private TElCustomCryptoProvider GetSuitableCryptoProvider() {
			if (FCryptoProvider != null) {
				return FCryptoProvider;
			}
			else {
				return SBCryptoProvWin32.__Global.Win32CryptoProvider();
			}
		}
		
		
		/// <summary>
		/// Counts the enumerated contexts; the certificate objects for them need not have been
		/// built yet.
		/// </summary>
		protected override System.Int32 GetCount() {
			return FCtxList.Count;
		}
		
		/// <summary>
		/// Returns the certificate at Index, building and caching it on first access, all under the
		/// shared read lock.
		/// </summary>
		protected override TElX509Certificate GetCertificates(System.Int32 Index) {
			SBUtils.__Global.CheckLicenseKey();
			FSharedResource.WaitToRead();
			System.IntPtr ctx;
			System.Int32 j;
			System.Int32 I;
			CERT_CONTEXT ContextInfo;
			byte[] Buffer = default(byte[]);
			TElX509Certificate Result = default(TElX509Certificate);
			// An index at or past the cache size gives null rather than an exception.
			if (Index >= FList.Count) {
				Result = null;
				FSharedResource.Done();
				return Result;
			}
			// A cached object is returned as it is, so repeated reads of one index share a single
			// instance.
			if (Index < FList.Count) {
				Result = FList[Index] as TElX509Certificate;
				if (Result != null) {
					FSharedResource.Done();
					return Result;
				}
			}
			// The new object records this storage as its owner and uses the crypto provider chosen
			// by GetSuitableCryptoProvider.
			Result = new TElX509Certificate((System.ComponentModel.Component)null);
			Result.CryptoProvider = GetSuitableCryptoProvider();
			Result.CertStorage = this;
			// storeID is the FSystemStoresCtx index that Open recorded; how it maps to a name
			// depends on whether physical stores are listed.
			System.Int32 storeID = (System.Int32)FStoreIndexes[Index];
			// Get the store name
			int ps = 0;
			Result.StorageName = "";
			// Without physical stores the id indexes FStores directly; an id outside FStores
			// leaves the name empty.
			if (FPhysicalStores.Count == 0 && storeID < FStores.Count && storeID >= 0) {
				Result.StorageName = FStores.get_Strings(storeID);
			}
			else {
				// With physical stores, Open numbered the store\physical pairs row by row, so the
				// id is found by counting pairs in that same order. Example: stores S1 and S2 with
				// physical stores P1 and P2 give ids 0 S1\P1, 1 S1\P2, 2 S2\P1 and 3 S2\P2, so
				// storeID 2 yields S2\P1.
				for (I = 0; I <= FStores.Count - 1; I++) {
					for (j = 0; j <= FPhysicalStores.Count - 1; j++) {
						if (ps == storeID) {
							Result.StorageName = FStores.get_Strings(I) + "\\" + FPhysicalStores.get_Strings(j);
							break;
						}
						++ps;
					}
					// The inner break only leaves the physical loop, so the outer loop stops once
					// the name has been set.
					if (Result.StorageName.Length > 0)
					    break;
				}
			}
			// FCtxList and FList share indexes, because Open fills and pads both in the same
			// order.
			ctx = (System.IntPtr)FCtxList[Index];
			ContextInfo = new CERT_CONTEXT();
			// Marshals the native CERT_CONTEXT so its encoded-certificate pointer and length can
			// be read.
			System.Runtime.InteropServices.Marshal.PtrToStructure(ctx, ContextInfo);
			SBUtils.__Global.SetLength(ref Buffer, (System.Int32)ContextInfo.cbCertEncoded);
			// Copies the DER bytes into managed memory before parsing, so the object does not
			// depend on the native buffer.
			System.Runtime.InteropServices.Marshal.Copy(ContextInfo.pbCertEncoded, Buffer, 0, (System.Int32)ContextInfo.cbCertEncoded);
			Result.LoadFromBuffer(Buffer);
			// The certificate gets its own duplicated reference, so its handle does not depend on
			// the FCtxList context that ClearInfo or Remove frees.
			Result.CertHandle = SBWinCrypt.__Global.CertDuplicateCertificateContext(ctx);
            FList[Index] = Result;
            Result.BelongsTo = 1; // the certificate belongs to a Windows system store (BT_WINDOWS)
			FSharedResource.Done();
			return Result;
		}
		
		/// <summary>
		/// Rebuilds the whole list. ClearInfo first releases earlier contexts and stores; then,
		/// under the write lock, every store is opened and each certificate context is duplicated
		/// into FCtxList. The call throws only if no store opened at all, so in a non-memory mode
		/// an empty FStores also ends in the exception.
		/// </summary>
		protected void Open() {
			ClearInfo();
			System.IntPtr ctx;
			System.IntPtr store;
			System.IntPtr current;
			System.IntPtr str;
			System.Int32 i;
			System.Int32 j;
			TElStringList names;
			// The rights select the store location from AccessType, and ReadOnly adds the
			// read-only open flag.
			uint rights = (this.GetMetaClass() as TElWinCertStorage.MetaClass).SetupAccessRights(FAccessType);
			if (FReadOnly)
				rights |= (System.UInt32)CertStoreOptions.CERT_STORE_READONLY_FLAG;
			bool err = true;
			FSharedResource.WaitToWrite();
			ctx = System.IntPtr.Zero;

			// A memory storage is one new, empty store in slot 0. It starts with no certificates,
			// and Add appends to it directly.
			if (FStorageType == TSBStorageType.stMemory) {
				store = SBWinCrypt.__Global.CertOpenStore("Memory", 0, 0, 0, System.IntPtr.Zero);
				if (store != System.IntPtr.Zero) {
					SBUtils.__Global.SetLength(ref FSystemStoresCtx, 1);
					FSystemStoresCtx[0] = store;
					err = false;
				}
			}
			else {
				// Registry and LDAP stores ignore the physical store names, and system stores are
				// opened whole when none are given. FSystemStoresCtx gets one slot per name, in
				// FStores order.
				if ((FPhysicalStores.Count == 0) || (FStorageType == TSBStorageType.stRegistry) || (FStorageType == TSBStorageType.stLDAP)) {					
					SBUtils.__Global.SetLength(ref FSystemStoresCtx, FStores.Count);
					// For each store
					for (i = 0; i <= FStores.Count - 1; i++) {
						{
							if (FStorageType == TSBStorageType.stSystem)
								// Open system store
							{
								// The store name goes to CryptoAPI as a Unicode string in
								// unmanaged memory, which finally frees whether the open succeeds
								// or throws.
								var strToComparePtr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(FStores.get_Strings(i));
								try {
									store = SBWinCrypt.__Global.CertOpenStore("System", (System.UInt32)CertEncodingMode.X509_ASN_ENCODING, 0, rights, strToComparePtr);
								}
								catch {
									store = System.IntPtr.Zero;
								}
								finally {
									System.Runtime.InteropServices.Marshal.FreeCoTaskMem(strToComparePtr);
								}
							}
							else if (FStorageType == TSBStorageType.stRegistry)
								// Open registry-based store
								store = OpenRegistryStore(FStores.get_Strings(i), rights);
							else if (FStorageType == TSBStorageType.stLDAP)
								store = OpenLDAPStore(FStores.get_Strings(i), rights);
							else
								store = System.IntPtr.Zero;
							// The handle is kept at index i even when it is zero, so FStoreIndexes
							// entries stay lined up with FStores.
							FSystemStoresCtx[i] = store;
							if (store != System.IntPtr.Zero) {
								err = false;
								// Get the first cert in the store
								ctx = SBWinCrypt.__Global.CertEnumCertificatesInStore(store, System.IntPtr.Zero);
								// While we aren't at the end of the store, save every cert context in a list
								while (!(ctx == System.IntPtr.Zero)) {
									// The enumeration releases the previous context on each next
									// call, so a duplicate is kept; the duplicate is what this
									// object owns.
									current = SBWinCrypt.__Global.CertDuplicateCertificateContext(ctx);
									FCtxList.Add(current);									
									// Records the slot this certificate came from, which
									// GetCertificates uses for the store name.
									FStoreIndexes.Add(i);
									// Get next cert
									ctx = SBWinCrypt.__Global.CertEnumCertificatesInStore(store, ctx);
								}
							}
						}
					}
				}
				else {
					// Physical mode: one slot per store\physical pair, numbered row by row.
					// GetCertificates reverses this same numbering.
					SBUtils.__Global.SetLength(ref FSystemStoresCtx, FStores.Count * FPhysicalStores.Count);
					names = new TElStringList();
					for (i = 0; i <= FStores.Count - 1; i++) {
						for (j = 0; j <= FPhysicalStores.Count - 1; j++) {
							names.Add(FStores.get_Strings(i) + "\\" + FPhysicalStores.get_Strings(j));
						}
					}
					// Pairs are opened in names order, so slot i matches the pair number that
					// GetCertificates recomputes.
					for (i = 0; i <= names.Count - 1; i++) {
						{
							str = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(names.get_Strings(i));
							try {
								// Each pair name, such as S1\P1, is opened as a physical store.
								store = SBWinCrypt.__Global.CertOpenStore("Physical", (System.UInt32)CertEncodingMode.X509_ASN_ENCODING, 0, rights, str);
								FSystemStoresCtx[i] = store;
								if (store != System.IntPtr.Zero) {		
									err = false;
									// Get the first cert in the store
									ctx = SBWinCrypt.__Global.CertEnumCertificatesInStore(store, System.IntPtr.Zero);
									// While we aren't at the end of the store
									// Save every cert context in a list
									while (!(ctx == System.IntPtr.Zero)) {
										current = SBWinCrypt.__Global.CertDuplicateCertificateContext(ctx);
										FCtxList.Add(current);
										FStoreIndexes.Add(i);
										// Get next cert
										ctx = SBWinCrypt.__Global.CertEnumCertificatesInStore(store, ctx);
									}
								}
							}
							finally {
								System.Runtime.InteropServices.Marshal.FreeCoTaskMem(str);
							}
						}
					}
				}
			}
			// Free the last cert context we got
			if (ctx != System.IntPtr.Zero)
				SBWinCrypt.__Global.CertFreeCertificateContext(ctx);
			// Make enough slots in the list of instances
			// so that setter methods can read them without fail
			while (!(FList.Count >= FCtxList.Count)) {
				FList.Add(null);
			}
			// Set once the certificate set has been rebuilt, as ClearInfo and Add also do.
			FRebuildChains = true;
			FSharedResource.Done();
			// The lock is released before the throw, and contexts from any stores that did open
			// stay listed.
			if (err)
				throw new EElCertStorageError("Failed to open storage");
		}
		
		/// <summary>
		/// Opens an existing registry-backed store. Name must contain one of RegistryRootNames, and
		/// the text after that root and one separator character is used as the subkey. Example:
		/// HKEY_CURRENT_USER\Software\Certs matches index 2 and gives the subkey Software\Certs.
		/// Returns zero if no root matches, the key cannot be opened, or the store open throws.
		/// </summary>
		protected System.IntPtr OpenRegistryStore(string Name, System.UInt32 UserRights) {
			uint root = 0;
			System.Int32 i;
			System.Int32 index = -1;
			string s = default(string);
			System.IntPtr phCertStore = System.IntPtr.Zero;
			System.IntPtr pVoidPara;
			for (i = 0; i <= 4; i++) {
				{
					// The first root in array order that is found anywhere in Name is used.
					if (Name.IndexOf(RegistryRootNames[i]) >= 0) {
						index = i;
						s = Name.Substring(1 + RegistryRootNames[i].Length);
						break;
					}
				}
			}
			if (index == -1)
				return phCertStore;
			// KEY_READ
			if (SBWinCrypt.__Global.RegOpenKeyEx(RegistryRootKeys[index], s, 0, 0x20019u, ref root) != 0)
				return phCertStore;
			try {				
				pVoidPara = new System.IntPtr((int)root);
				// The opened key handle is passed as the provider parameter, and OPEN_EXISTING
				// stops the call from creating a new store.
				phCertStore = SBWinCrypt.__Global.CertOpenStore2(new System.IntPtr((int)CertStoreProvider.CERT_STORE_PROV_REG), (System.UInt32)CertEncodingMode.PKCS_7_ASN_ENCODING | (System.UInt32)CertEncodingMode.X509_ASN_ENCODING,
				       0, UserRights | (System.UInt32)CertStoreOptions.CERT_STORE_OPEN_EXISTING_FLAG, pVoidPara);
			}
			catch {
				phCertStore = System.IntPtr.Zero;
			}
			// The key is closed on both paths once the open attempt ends.
			SBWinCrypt.__Global.RegCloseKey(root);
			return phCertStore;
		}
		
		/// <summary>
		/// Opens an existing LDAP store by name; the Unicode copy of the name is freed in finally
		/// after CertOpenStore returns.
		/// </summary>
		protected System.IntPtr OpenLDAPStore(string Name, System.UInt32 UserRights) {
			System.IntPtr ptr = default(System.IntPtr);
			try {
				ptr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(Name);
				return SBWinCrypt.__Global.CertOpenStore("Ldap", (System.UInt32)CertEncodingMode.X509_ASN_ENCODING | (System.UInt32)CertEncodingMode.PKCS_7_ASN_ENCODING, 0, UserRights | (System.UInt32)CertStoreOptions.CERT_STORE_OPEN_EXISTING_FLAG, ptr);
			}
			finally {
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
			}
		}
		
		/// <summary>
		/// Releases everything Open acquired, under the write lock: each listed context, each
		/// nonzero store handle, then all three parallel lists and the handle array. FList.Clear
		/// also drops the cached certificate objects.
		/// </summary>
		protected void ClearInfo() {
			FSharedResource.WaitToWrite();
			System.Int32 I;
			for (I = 0; I <= FList.Count - 1; I++) {
				if (FCtxList[I] != null)
					SBWinCrypt.__Global.CertFreeCertificateContext((System.IntPtr)FCtxList[I]);
			}
			System.IntPtr[] copy = FSystemStoresCtx;
			int resultOfTernaryOperator;
			if (copy != null)
				resultOfTernaryOperator = copy.Length;
			else
				resultOfTernaryOperator = 0;
			for (I = 0; I <= resultOfTernaryOperator - 1; I++) {
				// A store that failed to open left a zero handle in its place; there is nothing to close.
				if (FSystemStoresCtx[I] != System.IntPtr.Zero)
					SBWinCrypt.__Global.CertCloseStore(FSystemStoresCtx[I], 0);
			}
			// An empty array rather than null, so later Length checks, such as the one in Add's
			// memory branch, still work after a clear.
			FSystemStoresCtx = new System.IntPtr[0];
			FList.Clear();
			FCtxList.Clear();
			FStoreIndexes.Clear();
			FRebuildChains = true;
			FSharedResource.Done();
		}
		
		/// <summary>
		/// Handler for list changes and for the setters. Sender is not used; every call simply
		/// reopens the storage.
		/// </summary>
		protected void HandleStoresChange(object Sender) {
			Open();
		}
		
		/// <summary>
		/// Exports a CryptoAPI key handle as a PRIVATEKEYBLOB and loads it into Cert. The export
		/// and the blob parse both work size-then-fill: the first call reports the length and the
		/// second fills a buffer of that length. Returns false for a null Cert, a failed export or
		/// a non-zero parse result.
		/// </summary>
		protected System.Boolean LoadPrivateKey(TElX509Certificate Cert, System.IntPtr Key) {
			System.UInt32 KeyBlobLen;
			System.IntPtr blob;
			byte[] bytes = default(byte[]);
			System.Int32 I;
			System.Int32 J;
			byte[] KeyBytes = default(byte[]);
			System.Int32 Rslt;
			System.Int32 dummy;
			System.Boolean Result = true;
			if (Cert == null) {
				Result = false;
				return Result;
			}
			KeyBlobLen = 0;
			// This first export passes no buffer and only learns KeyBlobLen.
			SBWinCrypt.__Global.CryptExportKey((System.UInt32)Key, 0, (uint)ExportKeyBlobType.PRIVATEKEYBLOB, 0, System.IntPtr.Zero, ref KeyBlobLen);
			blob = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((System.Int32)KeyBlobLen);
			try {
				if (SBWinCrypt.__Global.CryptExportKey((System.UInt32)Key, 0, (uint)ExportKeyBlobType.PRIVATEKEYBLOB, 0, blob, ref KeyBlobLen) != (System.UInt32)0x0) {
					I = 0;
					SBUtils.__Global.SetLength(ref bytes, (System.Int32)KeyBlobLen);
					System.Runtime.InteropServices.Marshal.Copy(blob, bytes, 0, (System.Int32)KeyBlobLen);
					KeyBytes = null;
					SBMSKeyBlob.__Global.ParseMSKeyBlob(bytes, ref KeyBytes, ref I, out dummy);
					SBUtils.__Global.SetLength(ref KeyBytes, I);
					Rslt = SBMSKeyBlob.__Global.ParseMSKeyBlob(bytes, ref KeyBytes, ref I, out J);
					if (Rslt == 0)
						Cert.LoadKeyFromBuffer(KeyBytes);
					else
						Result = false;
				}
				else {
					Result = false;
				}
			}
			finally {
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(blob);
			}
			return Result;
		}
		
		/// <summary>
		/// Stores Cert's private key in a new CryptoAPI key container and links that container to
		/// the native certificate context, so the Windows store sees the certificate together with
		/// its key. Throws EElCertStorageError if the key cannot be read, the algorithm is neither
		/// RSA nor DSA, or any CryptoAPI step fails.
		/// </summary>
		protected void SetPrivateKeyForCertificate(System.IntPtr Context, TElX509Certificate Cert, [System.Runtime.InteropServices.DefaultParameterValueAttribute(true)] bool Exportable, [System.Runtime.InteropServices.DefaultParameterValueAttribute(true)] bool Protected) {
			System.Int32 MSKeyBytesLen;
			System.UInt32 Provider;
			System.UInt32 IPTH;
			IntPtr pProvInfo;
			System.UInt32 ph = 0;
			GCHandle pin;
			System.UInt32 Err;
			_CRYPT_KEY_PROV_INFO PKInfo;
			GCHandle PKInfoPtr;
			System.UInt32 pbData;
			byte alg;
			int InBuffLen = 0;
			byte[] KeyBlob = default(byte[]);
			// Size-then-fill: with an empty buffer, SaveKeyToBuffer reports the key length in
			// InBuffLen, and zero means there is no key.
			SBUtils.__Global.SetLength(ref KeyBlob, InBuffLen);
			Cert.SaveKeyToBuffer(ref KeyBlob, ref InBuffLen);
			if (InBuffLen == 0)
			    throw new EElCertStorageError("Failed to retrieve certificate private key");
            SBUtils.__Global.SetLength(ref KeyBlob, InBuffLen);
			Cert.SaveKeyToBuffer(ref KeyBlob, ref InBuffLen);System.Guid guid;
			SBUtils.__Global.SetLength(ref KeyBlob, InBuffLen);
			Provider = 0;
			// Each import gets a container name taken from a new GUID in braced form, and
			// CRYPT_NEWKEYSET below creates that container.
			guid = SBWinCrypt.__Global.CoCreateGuid();
			string container = guid.ToString("B");
			// RSA
			if (Cert.PublicKeyAlgorithm == 0)
				alg = 1;
			// DSA
			else if (Cert.PublicKeyAlgorithm == 4)
				alg = 2;
			else
				throw new EElCertStorageError("Failed to retrieve certificate private key");
			byte[] MSKeyBytes = default(byte[]);
			// The provider type follows the Provider property and the key algorithm. An empty
			// provider name becomes null, so CryptAcquireContext uses the default provider of that
			// type.
			uint ProvType = GetProviderType(FProvider, Cert.PublicKeyAlgorithm);
			string ProviderName = GetProviderString(FProvider);
			if (ProviderName == null || (ProviderName as System.String).Length == 0)
				ProviderName = null;
			
			System.UInt32 Flags;
			// Machine access types put the key set in the machine key store, while user types use
			// the current user's. The same flag is recorded in the key info below.
			switch (this.AccessType) {
				case TSBStorageAccessType.atLocalMachine:
				case TSBStorageAccessType.atLocalMachineEnterprise:
				case TSBStorageAccessType.atLocalMachineGroupPolicy:
				case TSBStorageAccessType.atServices:
				case TSBStorageAccessType.atUsers:
					Flags = (System.UInt32)CryptAcquireCertificateFlags.CRYPT_MACHINE_KEYSET;
					break;
				default:
					Flags = 0;
					break;
			}
			
			if (SBWinCrypt.__Global.CryptAcquireContext(ref Provider, container, ProviderName, ProvType, (System.UInt32)CryptAcquireFlags.CRYPT_NEWKEYSET | Flags) == 0) {
				Err = (System.UInt32)System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + Err.ToString());
			}
			
			MSKeyBytesLen = 0;
			SBUtils.__Global.SetLength(ref MSKeyBytes, 0);
			// Size-then-fill again: the first call sets MSKeyBytesLen, and the second writes the
			// blob and reports success.
			SBMSKeyBlob.__Global.WriteMSKeyBlob(KeyBlob, ref MSKeyBytes, ref MSKeyBytesLen, alg);
			SBUtils.__Global.SetLength(ref MSKeyBytes, MSKeyBytesLen);
			if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(KeyBlob, ref MSKeyBytes, ref MSKeyBytesLen, alg))
				throw new EElCertStorageError("Invalid private key");
			IPTH = 0;
			// Exportable allows the imported key to be exported later; Protected requests user
			// protection for it.
			if (Exportable)
				IPTH |= (System.UInt32)CryptImportKeyFlags.CRYPT_EXPORTABLE;
			if (Protected)
				IPTH |= (System.UInt32)CryptImportKeyFlags.CRYPT_USER_PROTECTED;
			SBUtils.__Global.SetLength(ref MSKeyBytes, MSKeyBytesLen);
			// The blob is pinned so its address stays valid while CryptImportKey reads it, and the
			// pin is released right after.
			pin = GCHandle.Alloc(MSKeyBytes, GCHandleType.Pinned);
		    pProvInfo = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(MSKeyBytes, 0);
			Err = SBWinCrypt.__Global.CryptImportKey(Provider, pProvInfo, MSKeyBytes != null ? (uint)((System.Array)MSKeyBytes).Length : (uint)0, 0, IPTH, ref ph);
			pin.Free();
			if (Err == (System.UInt32)0x0) {
				Err = (System.UInt32)System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				// The provider context is released before the throw so it is not left held.
				SBWinCrypt.__Global.CryptReleaseContext(Provider, 0);
				throw new EElCertStorageError("Win32 error " + Err.ToString());
			}

			PKInfo = new _CRYPT_KEY_PROV_INFO();
			PKInfo.pwszContainerName = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(container);
			pbData = 0;
			// PP_NAME is read size-then-fill to get the actual provider name, which matters when
			// ProviderName was null. From this point container holds that provider name, not the
			// container name already stored in PKInfo.
			SBWinCrypt.__Global.CryptGetProvParam(Provider, (uint)CryptGetProvParamOptions.PP_NAME, System.IntPtr.Zero, ref pbData, 0);
			pProvInfo = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((System.Int32)pbData);
			SBWinCrypt.__Global.CryptGetProvParam(Provider, (uint)CryptGetProvParamOptions.PP_NAME, pProvInfo, ref pbData, 0);
			container = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pProvInfo);
			PKInfo.pwszProvName = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(container);
			PKInfo.dwProvType = ProvType;
			PKInfo.dwFlags = Flags;
			PKInfo.cProvParam = 0;
			PKInfo.rgProvParam = System.IntPtr.Zero;
			// RSA keys are recorded as exchange keys; DSA keys are held as signature keys.
			PKInfo.dwKeySpec = (alg == 2) ? (System.UInt32)KeySpecOptions.AT_SIGNATURE : (System.UInt32)KeySpecOptions.AT_KEYEXCHANGE;
			// The structure is pinned and its address is given to
			// CertSetCertificateContextProperty, which attaches PKInfo to Context.
			PKInfoPtr = GCHandle.Alloc(PKInfo, GCHandleType.Pinned);
			if (SBWinCrypt.__Global.CertSetCertificateContextProperty(Context, 2, 0, (System.IntPtr)PKInfoPtr.AddrOfPinnedObject()) == 0) {
				Err = (System.UInt32)System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				SBWinCrypt.__Global.CryptDestroyKey(ph);
				SBWinCrypt.__Global.CryptReleaseContext(Provider, 0);
				throw new EElCertStorageError("Win32 error " + Err.ToString());
			}
			// Only the handles are released; the key stays in the named container that the
			// certificate now refers to.
			SBWinCrypt.__Global.CryptDestroyKey(ph);
			SBWinCrypt.__Global.CryptReleaseContext(Provider, 0);
		}

		/// <summary>
		/// ClearInfo runs first to free native contexts and close stores. The managed lists are
		/// freed only when Disposing is true, and base.Dispose runs even if cleanup throws.
		/// </summary>
		protected override void Dispose(System.Boolean Disposing) {
			if (!FDisposed) {
				try {
					ClearInfo();
					if (Disposing) {
						object toFree = FList;
						SBUtils.__Global.FreeAndNil(ref toFree);
						FList = toFree as TSBDisposableObjectList;
						toFree = FCtxList;
						SBUtils.__Global.FreeAndNil(ref toFree);
						FCtxList = toFree as System.Collections.ArrayList;
						toFree = FStores;
						SBUtils.__Global.FreeAndNil(ref toFree);
						FStores = toFree as TElStringList;
						toFree = FPhysicalStores;
						SBUtils.__Global.FreeAndNil(ref toFree);
						FPhysicalStores = toFree as TElStringList;
						toFree = FStoreIndexes;
						SBUtils.__Global.FreeAndNil(ref toFree);
						FStoreIndexes = toFree as System.Collections.ArrayList;
					}
				}
				finally {
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Defaults: system stores of the current user, the default provider, writable, with the
		/// current-user fallback on. Both name lists start empty, and their OnChange events reopen
		/// the storage.
		/// </summary>
		public TElWinCertStorage(System.ComponentModel.Component Owner) : base(Owner) {
			FStores = new TElStringList();
			FPhysicalStores = new TElStringList();
			FStores.OnChange += HandleStoresChange;
			FPhysicalStores.OnChange += HandleStoresChange;
			FList = new TSBDisposableObjectList();
			FCtxList = new System.Collections.ArrayList();
			FStoreIndexes = new System.Collections.ArrayList();
			FStorageType = TSBStorageType.stSystem;
			FAccessType = TSBStorageAccessType.atCurrentUser;
			FProvider = TSBStorageProviderType.ptDefault;
			FReadOnly = false;
			FTryCurrentUser = true;
		}
		
		public TElWinCertStorage() : this(null) {
		}
		
		/// <summary>
		/// Adds to the first listed store, or to ROOT when none is listed, with any copied key made
		/// exportable and user-protected.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, [System.Runtime.InteropServices.DefaultParameterValueAttribute(true)] System.Boolean CopyPrivateKey) {
			if (FStores.Count == 0)
				Add(Certificate, "ROOT", CopyPrivateKey, true, true);
			else
				Add(Certificate, FStores.get_Strings(0), CopyPrivateKey, true, true);
		}
		
		/// <summary>
		/// Adds Certificate to the named store, then reopens the storage so it appears in the list.
		/// The store is opened according to StorageType, and the encoded certificate is added with
		/// CERT_STORE_ADD_NEW. If CopyPrivateKey is set and the certificate has a key, the key is
		/// moved into a CryptoAPI container linked to the new context.
		/// </summary>
		[System.ComponentModel.CategoryAttribute("Behavior")]
		[System.ComponentModel.DescriptionAttribute("Adds certificate to store")]
		public void Add(TElX509Certificate Certificate, System.String StoreName, [System.Runtime.InteropServices.DefaultParameterValueAttribute(false)] System.Boolean CopyPrivateKey, [System.Runtime.InteropServices.DefaultParameterValueAttribute(true)] System.Boolean Exportable, [System.Runtime.InteropServices.DefaultParameterValueAttribute(true)] System.Boolean Protected) {
			SBUtils.__Global.CheckLicenseKey();
			FRebuildChains = true;
			IntPtr hCertStore, pCertContext = default(System.IntPtr), ptr;
			uint err;
			System.Byte[] pBuff;
			System.Int32 pBuffLen;
			System.Int32 LastError;
			System.UInt32 rights = (this.GetMetaClass() as TElWinCertStorage.MetaClass).SetupAccessRights(FAccessType);
			if (FReadOnly)
				rights |= (System.UInt32)CertStoreOptions.CERT_STORE_READONLY_FLAG;
			// For system stores, CertOpenSystemStore is tried as a fallback when TryCurrentUser is
			// set and the first open gave no handle.
			if (StorageType == TSBStorageType.stSystem) {
				var strToComparePtr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(StoreName);
				try  {
					hCertStore = SBWinCrypt.__Global.CertOpenStore("System", (System.UInt32)CertEncodingMode.PKCS_7_ASN_ENCODING | (System.UInt32)CertEncodingMode.X509_ASN_ENCODING, 0, rights, strToComparePtr);
				}
				finally {
					System.Runtime.InteropServices.Marshal.FreeCoTaskMem(strToComparePtr);
				}
				if (hCertStore == System.IntPtr.Zero && FTryCurrentUser)
					hCertStore = SBWinCrypt.__Global.CertOpenSystemStore(0, StoreName);
			}
			else if (FStorageType == TSBStorageType.stRegistry)
				hCertStore = OpenRegistryStore(StoreName, rights);
			else if (FStorageType == TSBStorageType.stLDAP)
				hCertStore = OpenLDAPStore(StoreName, rights);
			else if (StorageType == TSBStorageType.stMemory)
				// The storage's own memory store takes the certificate; a fresh one would be lost
				// with its close.
				hCertStore = (FSystemStoresCtx.Length > 0) ? FSystemStoresCtx[0] : System.IntPtr.Zero;
			else
				hCertStore = System.IntPtr.Zero;
			if (hCertStore != System.IntPtr.Zero) {
				// The DER bytes are copied to unmanaged memory for the native add and freed in
				// finally.
				ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(Certificate.CertificateSize);
				try {
					System.Runtime.InteropServices.Marshal.Copy(Certificate.CertificateBinary, 0, ptr, Certificate.CertificateSize);
					// CERT_STORE_ADD_NEW makes the add fail when the certificate is already
					// present; that error code is reported as EElDuplicateCertError.
					err = SBWinCrypt.__Global.CertAddEncodedCertificateToStore(hCertStore, (System.UInt32)CertEncodingMode.X509_ASN_ENCODING, ptr, (System.UInt32)Certificate.CertificateSize,
						   (System.UInt32)CertStoreAddDisposition.CERT_STORE_ADD_NEW, ref pCertContext);
				}
				finally {
					System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
				}
				// On failure the last error is read before the store is closed, so the close
				// cannot overwrite it. The memory store is not closed here, because Open and
				// ClearInfo own it.
				if (err == (System.UInt32)0x0) {
					LastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
					if (StorageType != TSBStorageType.stMemory)
						SBWinCrypt.__Global.CertCloseStore(hCertStore, 0);
					if (LastError == -2146885627)
						throw new EElDuplicateCertError("Certificate already exists", LastError, 0);
					throw new EElCertStorageError("Failed to add certificate to Windows storage due to error ", LastError, 0);
				}
				try {
					// Checks that the key can be serialized before SetPrivateKeyForCertificate
					// does its own full size-then-fill.
					if (CopyPrivateKey && Certificate.PrivateKeyExists) {
						pBuffLen = 0;
						pBuff = SBUtils.__Global.EmptyBuffer;
						Certificate.SaveKeyToBuffer(ref pBuff, ref pBuffLen);
						if (pBuffLen == 0)
							throw new EElCertStorageError("Failed to retrieve certificate private key");
						SetPrivateKeyForCertificate(pCertContext, Certificate, Exportable, Protected);
					}
					// StorageName is set only after the add and any key copy have succeeded.
					Certificate.StorageName = StoreName;
				}
				finally {
					// The added context and the store handle are released here; the certificate is
					// seen again only after the reopen below. A memory store stays open and its new
					// context joins the lists, as a reopen would make a new, empty memory store.
					if (StorageType == TSBStorageType.stMemory) {
						FCtxList.Add(pCertContext);
						FStoreIndexes.Add(0);
						FList.Add(null);
					}
					else {
						SBWinCrypt.__Global.CertFreeCertificateContext(pCertContext);
						SBWinCrypt.__Global.CertCloseStore(hCertStore, 0);
					}
				}
			}
			else
				throw new ESecureBlackboxError("Failed to open storage");
			// The whole storage is reopened so the new certificate appears in the list with its
			// own index; a memory storage has listed it above.
			if (StorageType != TSBStorageType.stMemory)
				HandleStoresChange(FStores);
		}
		
		/// <summary>
		/// Deletes the certificate at Index from its Windows store and from all three parallel
		/// lists. The bound uses FList.Count, which Open keeps at least as large as FCtxList.Count.
		/// </summary>
		public override void Remove(System.Int32 Index) {
			SBUtils.__Global.CheckLicenseKey();
			if (Index >= FList.Count || Index < 0)
				throw new EElCertStorageError("Index out of bounds");
			IntPtr tmpPtr = (System.IntPtr)FCtxList[Index];
			// CertDeleteCertificateFromStore releases the context it is given, so a duplicate is
			// passed and the listed reference is freed separately below.
			IntPtr pCertContext = SBWinCrypt.__Global.CertDuplicateCertificateContext(tmpPtr);
			if (SBWinCrypt.__Global.CertDeleteCertificateFromStore(pCertContext) == 0)
			    throw new EElCertStorageError("Unable to delete certificate");
			SBWinCrypt.__Global.CertFreeCertificateContext((System.IntPtr)FCtxList[Index]);
			// The three lists shrink together so later indexes stay aligned.
			FCtxList.RemoveAt(Index);
			FList.RemoveAt(Index);
			FStoreIndexes.RemoveAt(Index);
		}
        /// <summary>
        /// Re-enumerates every configured store, picking up changes made outside this object.
        /// </summary>
        public void Refresh() {
            Open();
        }
		
		/// <summary>
		/// Creates a system store with CERT_STORE_CREATE_NEW_FLAG and closes it at once; the store
		/// is not added to SystemStores. Throws with the Win32 error when no handle comes back,
		/// which includes the case of a store that already exists.
		/// </summary>
		public void CreateStore(string StoreName) {
			System.UInt32 rights = (this.GetMetaClass() as TElWinCertStorage.MetaClass).SetupAccessRights(FAccessType);
			if (FReadOnly)
				rights |= (System.UInt32)CertStoreOptions.CERT_STORE_READONLY_FLAG;
			IntPtr hCertStore;
			var strToComparePtr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(StoreName);
			try {
				hCertStore = SBWinCrypt.__Global.CertOpenStore("System", (System.UInt32)CertEncodingMode.PKCS_7_ASN_ENCODING | (System.UInt32)CertEncodingMode.X509_ASN_ENCODING, 0, rights | (System.UInt32)CertStoreOptions.CERT_STORE_CREATE_NEW_FLAG, strToComparePtr);
			}
			finally {
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(strToComparePtr);
			}
			if (hCertStore != System.IntPtr.Zero) {
				SBWinCrypt.__Global.CertCloseStore(hCertStore, 0);
			}
			else {
				System.Int32 LastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				throw new EElCertStorageError("Win32 error " + LastError.ToString());
			}	
		}
		
		/// <summary>
		/// Deletes a system store through CertOpenStore with CERT_STORE_DELETE_FLAG. No handle is
		/// kept, and success is judged by the last Win32 error being zero.
		/// </summary>
		public void DeleteStore(System.String StoreName) {
			uint rights = (this.GetMetaClass() as TElWinCertStorage.MetaClass).SetupAccessRights(FAccessType);
			if (FReadOnly)
				rights |= (System.UInt32)CertStoreOptions.CERT_STORE_READONLY_FLAG;
			var strToComparePtr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(StoreName);
			try {
				SBWinCrypt.__Global.CertOpenStore("System", (System.UInt32)CertEncodingMode.PKCS_7_ASN_ENCODING | (System.UInt32)CertEncodingMode.X509_ASN_ENCODING, 0, rights | (System.UInt32)CertStoreOptions.CERT_STORE_DELETE_FLAG, strToComparePtr);
			}
			finally {
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(strToComparePtr);
			}
			System.Int32 LastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
			if (LastError != 0)
				throw new EElCertStorageError("Win32 error " + LastError.ToString());
		}
		
		/// <summary>
		/// All instances share the singleton MetaClass, which also backs the static helpers below.
		/// </summary>
		public override TElCustomCertStorage.MetaClass GetMetaClass() {
			return TElWinCertStorage.MetaClass.instance;
		}

        /// <summary>
        /// The static entry points forward to the MetaClass singleton.
        /// </summary>
        [System.ComponentModel.DescriptionAttribute("Returns the friendly name for a system store")]
        public static System.String GetStoreFriendlyName(System.String StoreName) {
            return TElWinCertStorage.MetaClass.instance.GetStoreFriendlyName(StoreName);
        }
        
        [System.ComponentModel.DescriptionAttribute("Returns the list of available physical stores")]
        public static void GetAvailablePhysicalStores(string SystemStore, TElStringList Stores, [System.Runtime.InteropServices.DefaultParameterValueAttribute(TSBStorageAccessType.atCurrentUser)] TSBStorageAccessType AccessType) {
            TElWinCertStorage.MetaClass.instance.GetAvailablePhysicalStores(SystemStore, Stores, AccessType);
        }
		
		[System.ComponentModel.DescriptionAttribute("Returns the list of available system stores")]
		public static void GetAvailableStores(TElStringList Stores, [System.Runtime.InteropServices.DefaultParameterValueAttribute(TSBStorageAccessType.atCurrentUser)] TSBStorageAccessType AccessType) {
			TElWinCertStorage.MetaClass.instance.GetAvailableStores(Stores, AccessType);
		}
		
		private static uint GetProviderType(TSBStorageProviderType Prov, int Alg) {
			return TElWinCertStorage.MetaClass.instance.GetProviderType(Prov, Alg);
		}
		
		private static System.String GetProviderString(TSBStorageProviderType Prov) {
			return TElWinCertStorage.MetaClass.instance.GetProviderString(Prov);
		}
		
		private static uint SetupAccessRights(TSBStorageAccessType Access) {
			return TElWinCertStorage.MetaClass.instance.SetupAccessRights(Access);
		}
		
		/// <summary>
		/// Singleton reached through Instance or GetMetaClass. It creates storages, enumerates
		/// stores and maps the provider and access enums to CryptoAPI values.
		/// </summary>
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBCustomCertStorage.TElCustomCertStorage.MetaClass {
			internal static readonly TElWinCertStorage.MetaClass instance = new TElWinCertStorage.MetaClass();
			protected internal MetaClass() {
			}
			public static TElWinCertStorage.MetaClass Instance {
                get { return instance; }
            }
			
			public override System.Type ActualType {
				get {
					return typeof(TElWinCertStorage);
				}
			}
			
			/// <summary>
			/// Returns the localized name from CryptFindLocalizedName, or an empty string if the
			/// call throws.
			/// </summary>
			public System.String GetStoreFriendlyName(System.String StoreName) {
				try {
					IntPtr ptr = SBWinCrypt.__Global.CryptFindLocalizedName(StoreName);
					return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
				}
				catch {
					return "";
				}
			}
			
			/// <summary>
			/// Clears Stores and refills it through CertEnumPhysicalStore. Stores is passed as the
			/// callback argument through a GCHandle, which finally frees, and BeginUpdate/EndUpdate
			/// bracket the refill.
			/// </summary>
			public void GetAvailablePhysicalStores(string SystemStore, TElStringList Stores, [System.Runtime.InteropServices.DefaultParameterValueAttribute(TSBStorageAccessType.atCurrentUser)] TSBStorageAccessType AccessType) {
				Stores.BeginUpdate();
				try {
					Stores.Clear();
					System.IntPtr SystemStorePtr;
					System.UInt32 rights = SetupAccessRights(AccessType);
					GCHandle pin = GCHandle.Alloc(Stores);
					try {
						SystemStorePtr = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(SystemStore);
						SBWinCrypt.__Global.CertEnumPhysicalStore(SystemStorePtr, rights, (System.IntPtr)pin,
							new PFN_CERT_ENUM_PHYSICAL_STORE(SBWinCertStorage.__Global.CBFPhysical));
						System.Runtime.InteropServices.Marshal.FreeCoTaskMem(SystemStorePtr);
					}
					finally {
						pin.Free();
					}
				}
				finally {
					Stores.EndUpdate();
				}
			}
			
			/// <summary>
			/// Clears Stores and refills it through CertEnumSystemStore. If the enumeration reports
			/// failure, the list gets ROOT, CA, MY and SPC instead.
			/// </summary>
			public void GetAvailableStores(TElStringList Stores, [System.Runtime.InteropServices.DefaultParameterValueAttribute(TSBStorageAccessType.atCurrentUser)] TSBStorageAccessType AccessType) {
				Stores.BeginUpdate();
				try {
					Stores.Clear();
					bool empty;
					System.UInt32 rights = SetupAccessRights(AccessType);
					empty = true;
					GCHandle pin = GCHandle.Alloc(Stores);
					Stores.BeginUpdate();
					try {
						if (empty && SBWinCrypt.__Global.CertEnumSystemStore(rights, System.IntPtr.Zero, (System.IntPtr)pin, new PFN_CERT_ENUM_SYSTEM_STORE(SBWinCertStorage.__Global.CBF)) == 0) {
							Stores.Add("ROOT");
							Stores.Add("CA");
							Stores.Add("MY");
							Stores.Add("SPC");
						}
					}
					finally {
						pin.Free();
						Stores.EndUpdate();
					}
				}
				finally {
					Stores.EndUpdate();
				}
			}

            /// <summary>
            /// Factory methods that let callers create storages through the metaclass.
            /// </summary>
            public object @new() {
                return new TElWinCertStorage();
            }
            
            public object @new(System.ComponentModel.Component Owner) {
                return new TElWinCertStorage(Owner);
            }

			/// <summary>
			/// Maps the Provider setting to a CryptoAPI provider type. Settings with no case here,
			/// such as ptDefault, ptBase or ptStrong, fall to the default branch, which follows the
			/// algorithm. Example: ptDefault with an RSA key (algorithm 0) gives 1, and with a DSA
			/// key (4) gives 3.
			/// </summary>
			internal System.UInt32 GetProviderType(TSBStorageProviderType Prov, System.Int32 Alg) {
				switch (Prov) {
					case TSBStorageProviderType.ptBaseDSSDH:
					case TSBStorageProviderType.ptEnhancedDSSDH:
						// PROV_DSS_DH
						return 13;
					case TSBStorageProviderType.ptBaseDSS:
						// PROV_DSS
						return 3;
					case TSBStorageProviderType.ptRSASchannel:
						// PROV_RSA_SCHANNEL
						return 12;
					case TSBStorageProviderType.ptRSASignature:
						// PROV_RSA_SIG
						return 2;
					case TSBStorageProviderType.ptEnhancedRSAAES:
						// PROV_RSA_AES
						return 24;
					default:
						// RSA: PROV_RSA_FULL, DSA: PROV_DSS, otherwise PROV_DSS_DH
						if (Alg == 0)
							return 1;
						else if (Alg == 4)
							return 3;
						else
							return 13;
				}
			}
			
			/// <summary>
			/// ptDefault and unknown values give an empty string, which SetPrivateKeyForCertificate
			/// turns into null.
			/// </summary>
			internal System.String GetProviderString(TSBStorageProviderType Prov) {
				switch (Prov) {
					case TSBStorageProviderType.ptDefault:
						return "";
					case TSBStorageProviderType.ptBaseDSSDH:
						return "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider";
					case TSBStorageProviderType.ptBaseDSS:
						return "Microsoft Base DSS Cryptographic Provider";
					case TSBStorageProviderType.ptBase:
						return "Microsoft Base Cryptographic Provider v1.0";
					case TSBStorageProviderType.ptRSASchannel:
						return "Microsoft RSA SChannel Cryptographic Provider";
					case TSBStorageProviderType.ptRSASignature:
						return "Microsoft RSA Signature Cryptographic Provider";
					case TSBStorageProviderType.ptEnhancedDSSDH:
						return "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";
					case TSBStorageProviderType.ptEnhancedRSAAES:
						return "Microsoft Enhanced RSA and AES Cryptographic Provider";
					case TSBStorageProviderType.ptEnhanced:
						return "Microsoft Enhanced Cryptographic Provider v1.0";
					case TSBStorageProviderType.ptBaseSmartCard:
						return "Microsoft Base Smart Card Crypto Provider";
					case TSBStorageProviderType.ptStrong:
						return "Microsoft Strong Cryptographic Provider";
					default:
						return "";
				}
			}
			
			/// <summary>
			/// Maps AccessType to the store-location flags used in the rights for the CertOpenStore
			/// calls here; unknown values give 0.
			/// </summary>
			internal System.UInt32 SetupAccessRights(TSBStorageAccessType Access) {
				switch (Access) {
					case TSBStorageAccessType.atUsers:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_USERS;
					case TSBStorageAccessType.atCurrentUser:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_CURRENT_USER;
					case TSBStorageAccessType.atCurrentUserGroupPolicy:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_CURRENT_USER_GROUP_POLICY;
					case TSBStorageAccessType.atCurrentService:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_CURRENT_SERVICE;
					case TSBStorageAccessType.atLocalMachine:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_LOCAL_MACHINE;
					case TSBStorageAccessType.atLocalMachineEnterprise:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_LOCAL_MACHINE_ENTERPRISE;
					case TSBStorageAccessType.atLocalMachineGroupPolicy:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_LOCAL_MACHINE_GROUP_POLICY;
					case TSBStorageAccessType.atServices:
						return (System.UInt32)CertStoreOptions.CERT_SYSTEM_STORE_SERVICES;
					default:
						return 0;
				}
			}
			
		}

        /// <summary>
        /// Count and the Certificates indexer forward to GetCount and GetCertificates.
        /// </summary>
        [System.ComponentModel.DescriptionAttribute("Returns the total number of certificates contained in store")]
        public System.Int32 Count {
            get {
                return GetCount();
            }
        }

        [System.Runtime.CompilerServices.IndexerNameAttribute("Certificates")]
        [System.ComponentModel.DescriptionAttribute("Gives access to a list of certificate objects")]
        public TElX509Certificate this[System.Int32 Index] {
            get {
                return GetCertificates(Index);
            }
        }
		
		
		/// <summary>
		/// Read only by Add, and only for system stores.
		/// </summary>
		public bool TryCurrentUser {
			get {
				return FTryCurrentUser;
			}
			set {
				FTryCurrentUser = value;
			}
		}
		
		
		
        /// <summary>
        /// The getter returns the live list, so edits made through it reopen the storage via
        /// OnChange; the setter copies the names in.
        /// </summary>
        [System.ComponentModel.DescriptionAttribute("Specifies a list of system stores")]
		public TElStringList SystemStores {
			get {
				return FStores;
			}
			set {
				SetStores(value);
			}
		}
		
        [System.ComponentModel.DescriptionAttribute("Specifies a list of physical stores")]
		public TElStringList PhysicalStores {
			get {
				return FPhysicalStores;
			}
			set {
				SetPhysicalStores(value);
			}
		}
		
        /// <summary>
        /// Setting a different value reopens the storage.
        /// </summary>
        [System.ComponentModel.DescriptionAttribute("Specifies the certificate storage type")]
		public TSBStorageType StorageType {
			get {
				return FStorageType;
			}
			set {
				SetStorageType(value);
			}
		}
		
        [System.ComponentModel.DescriptionAttribute("Specifies the owner of certificate store")]
		public TSBStorageAccessType AccessType {
			get {
				return FAccessType;
			}
			set {
				SetAccessType(value);
			}
		}
		
		/// <summary>
		/// Used by SetPrivateKeyForCertificate to choose the provider; changing it does not reopen
		/// the storage.
		/// </summary>
		public TSBStorageProviderType Provider {
			get {
				return FProvider;
			}
			set {
				FProvider = value;
			}
		}
		
		/// <summary>
		/// Takes effect at the next Open or Add through CERT_STORE_READONLY_FLAG; changing it does
		/// not reopen the storage.
		/// </summary>
		public bool ReadOnly {
			get {
				return FReadOnly;
			}
			set {
				FReadOnly = value;
			}
		}
		
		/// <summary>
		/// Applies to certificates built after it is set; objects already cached keep the provider
		/// they were given.
		/// </summary>
		public TElCustomCryptoProvider CryptoProvider {
			get {
				return FCryptoProvider;
			}
			set {
				FCryptoProvider = value;
			}
		}
	}
}
