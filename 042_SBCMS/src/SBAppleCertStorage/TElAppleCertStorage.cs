/*
 * Exposes the certificates held in Apple keychains through the TElCustomCertStorage interface,
 * using the Security and Core Foundation wrappers in SBAppleCommon. Open and OpenKeychainByIndex
 * query each keychain for certificate references and fill three lists that share indexes:
 * FCertRefs holds the native references, FKeychainIndexes holds the owning keychain's position,
 * and FList holds TElX509Certificate objects that GetCertificates builds on first access.
 * InternalAdd and ClearAll change the keychain and then reload everything through
 * HandleKeychainsChange, which edits to the Keychains list also trigger; Remove edits the three
 * lists in place instead. ClearInfo releases every native reference and runs at the start of each
 * reload, and FSharedResource serializes reloads against reads. The nested MetaClass holds
 * operations on the keychain search list and on keychain files, reached through one shared
 * instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBX509;
using SBUtils;
using SBCustomCertStorage;
using SBStrUtils;
using SBThreading;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBStringList;

namespace SBAppleCertStorage
{
	/// <summary>
	/// TElAppleCertStorage implements abstract storage that maps on Apple Security Framework.
	/// </summary>
	public class TElAppleCertStorage : TElCustomCertStorage
	{
	/// <summary>
	/// One slot per entry in FCertRefs at the same index. A null slot means the certificate object
	/// has not been built yet; GetCertificates fills it on demand and ClearInfo disposes whatever
	/// was built.
	/// </summary>
	private TSBDisposableObjectList FList;
	/// <summary>
	/// Paths of the keychains Open loads, with the position in this list recorded per certificate.
	/// The constructor wires its OnChange to HandleKeychainsChange, so editing the list reloads the
	/// storage; OpenKeychainByIndex detaches that handler while it fills the list itself.
	/// </summary>
	private TElStringList FKeychains;
	/// <summary>
	/// Opened keychain references in load order, one per keychain that loaded without error.
	/// ClearAll and ExportWithPrivateKey build search lists from it, and ClearInfo releases each
	/// entry.
	/// </summary>
	private IntPtr[] FKeychainsRefs;
	/// <summary>
	/// Entries are boxed ints, read back with an (int) cast. The list grows in step with FCertRefs,
	/// and Remove deletes the entry at the same index, so both keep the same length.
	/// </summary>
	private ArrayList FKeychainIndexes;
	// array of indexes from corresponding certificate in main list to
	// keychain in keychain list
	private IntPtr[] FCertRefs;
	// array of SecCertificateRef pointers to certificates that are stored
	// in keychain list
	private TElCustomCryptoProvider FCryptoProvider;
	/// <summary>
	/// Checked by InternalAdd, ClearAll and Remove, which throw error code 4 before touching any
	/// keychain. Loading, reading, exporting and trust evaluation do not look at it.
	/// </summary>
	private bool FReadOnly;
	/// <summary>
	/// At most one trust-evaluation thread is tracked. EvaluateTrust and ClearInfo terminate and
	/// wait for a running one before starting another or releasing references, and
	/// OnThreadTerminate clears the field.
	/// </summary>
	private TElThread FEvThread;
	private TElEvaluationResultEvent FOnEvaluationResult;
	/// <summary>
	/// Passphrase for the intermediate PFX that InternalAdd builds when it copies a private key;
	/// that path refuses to run while it is empty. It is cleared after a successful key import and
	/// by ClearInfo, so every reload also clears it.
	/// </summary>
	private string FLastPassword;

	/// <summary>
	/// Returns suitable crypto provider instance to use.
	/// </summary>
	/// <returns>
	/// </returns>
	private TElCustomCryptoProvider GetSuitableCryptoProvider()
	{
		TElCustomCryptoProvider Result;
		// An explicitly set CryptoProvider wins; otherwise the built-in provider is used.
		// GetCertificates hands the result to each certificate it builds, so changing the provider
		// affects only certificates built afterwards.
		if (FCryptoProvider != null)
		{
			Result = FCryptoProvider;
		}
		else
		{
			Result = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
		}
		
		return Result;
	}

	/// <summary>
	/// Sets value of Keychains property.
	/// </summary>
	/// <param name="Value">
	/// Value to set property to.
	/// </param>
	private void SetKeychains(TElStringList Value)
	{
		// The contents are copied into the existing list instead of replacing the field, so the
		// OnChange handler attached in the constructor stays on the list object.
		FKeychains.Assign(Value);
	}

	/// <summary>
	/// Loads list of certificates from keychain.
	/// </summary>
	protected void Open()
	{
		IntPtr query;
		int status;
		IntPtr arrayRef = IntPtr.Zero, results;
		int count;
		IntPtr keySearchCallBacks, keyMutableCallBacks, arrayMutableCallBacks;
		int I;
		byte[] str = null;
		int J;
		IntPtr keychainRef = IntPtr.Zero, p = IntPtr.Zero;
		IntPtr[] tmpArray;
		int tlen = 0;
		
		// Every load starts from nothing: ClearInfo releases the previous references and empties
		// all lists. With no keychain paths configured, the storage is left empty and no lock is
		// taken.
		ClearInfo();
		
		if (FKeychains.Count == 0)
		{
			return;
		}
		
		// The write side is held for the whole load, so GetCertificates, which takes the read
		// side, waits until FList has been padded to match FCertRefs.
		FSharedResource.WaitToWrite();
		
		try
		{
			//Setting up gloabal constants
			keySearchCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryKeyCallBacks();
			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryValueCallBacks();
			arrayMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeArrayCallBacks();
			
			for (I = 0; I <= FKeychains.Count - 1; I++)
			{
				try
				{
					// Frees the previous iteration's path buffer at the top of the loop. On the
					// first pass p is still IntPtr.Zero, which FreeHGlobal accepts; the outer
					// finally frees the last buffer.
					Marshal.FreeHGlobal(p);
					keychainRef = IntPtr.Zero;
					// The path is converted to bytes and copied into unmanaged memory, because the
					// open wrapper takes a raw pointer to the path.
					str = SBAppleCommon.__Global.ConvertToSecString(FKeychains[I]);
					p = Marshal.AllocHGlobal(str != null ? ((Array)str).Length : 0);
					Marshal.Copy(str, 0, p, str != null ? ((Array)str).Length : 0);
					
					//Attempting to open the keychain
					status = SBAppleCommon.__Global.SB_SecKeychainOpen(p, ref keychainRef);
					// A non-zero status is reported with that status; a zero status with no
					// reference is reported with detail code 3 and the no-result message. Both use
					// error code 18, which the catch below treats as "keychain not yet recorded".
					if (status != 0 || keychainRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					IntPtr status2 = IntPtr.Zero;
					// The returned status value itself is not inspected here. Only a failed call
					// or an empty result aborts the load, with the same code 18 as a failed open.
					status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref status2);
					if (status != 0 || status2 == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					//adding keychain to list of open keychains
					J = (FKeychainsRefs != null ? ((Array)FKeychainsRefs).Length : 0);
					SBUtils.__Global.SetLength(ref FKeychainsRefs, J + 1);
					FKeychainsRefs[J] = keychainRef;

					//generating query to get all certificates from this keychain
					arrayRef = SBAppleCommon.__Global.SB_CFArrayCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 1, arrayMutableCallBacks);
					SBAppleCommon.__Global.SB_CFArrayAppendValue(arrayRef, keychainRef);
					query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 4, keySearchCallBacks, keyMutableCallBacks);

					results = IntPtr.Zero;
					SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassCertificate());
					SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchLimit(), SBAppleCommon.__Global.SB_kSecMatchLimitAll());
					SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecReturnRef(), SBAppleCommon.__Global.SB_kCFBooleanTrue());
					SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchSearchList(), arrayRef);
					status = SBAppleCommon.__Global.SB_SecItemCopyMatching(query, ref results);
					// The query dictionary is released as soon as the search returns; arrayRef
					// stays alive until the end of the iteration, or until the catch releases it.
					SBAppleCommon.__Global.FreeCF(query);
					query = IntPtr.Zero;
					// Status -25300 is not treated as an error: the keychain stays loaded with no
					// certificates. Any other non-zero status raises code 15 with that status, and
					// a zero status with no result array raises code 15 with detail 3.
					if (status != 0 || results == IntPtr.Zero)
					{
						if (status != 0 && status != -25300)
						{
							throw new EElCertStorageError(15, status, "Failed to get certificates due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else if (status != -25300 && results == IntPtr.Zero)
						{
							throw new EElCertStorageError(15, 3, "Failed to get certificates due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
					else
					{
						// References are taken from the results array as they are. ClearInfo and
						// Remove later release each stored element one by one.
						count = SBAppleCommon.__Global.SB_CFArrayGetCount(results);
						for (J = 0; J <= count - 1; J++)
						{
							//adding certificate to list
							tmpArray = FCertRefs;
							tlen = (tmpArray != null ? ((Array)tmpArray).Length : 0);
							// The array grows by one per certificate. For example, keychain 0 with
							// two certificates followed by keychain 1 with three gives FCertRefs
							// length 5 and FKeychainIndexes [0, 0, 1, 1, 1].
							SBUtils.__Global.SetLength(ref FCertRefs, tlen + 1);
							FCertRefs[tlen] = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(results, J);
							FKeychainIndexes.Add(I);
						}
					}

					SBAppleCommon.__Global.FreeCF(arrayRef);
					arrayRef = IntPtr.Zero;
				}
				catch (EElCertStorageError E)
				{
					//we assign IntPtr.Zero to keychain, because it HAS been opened
					if (E.ErrorCode == 15)
					{
						// Only a code 15 failure happens after the keychain was appended, so its
						// slot is cleared and the array shortened by one. For code 18 the keychain
						// was never appended, and the array is left alone.
						tmpArray = FKeychainsRefs;
						tlen = (tmpArray != null ? ((Array)tmpArray).Length : 0);
						FKeychainsRefs[tlen - 1] = IntPtr.Zero;
						SBUtils.__Global.SetLength(ref FKeychainsRefs, tlen - 1);
					}

					// Releases this iteration's keychain reference and any search array, then
					// rethrows the original error. The outer finally still frees the path buffer
					// and releases the lock.
					SBAppleCommon.__Global.FreeCF(keychainRef);
					keychainRef = IntPtr.Zero;
					SBAppleCommon.__Global.FreeCF(arrayRef);
					arrayRef = IntPtr.Zero;
					throw;
				}
			}

			// Pads FList with null placeholders until it has as many slots as FCertRefs. No
			// certificate object is built here; GetCertificates builds each one on its first
			// access.
			while (true)
			{
				tmpArray = FCertRefs;
				tlen = (tmpArray != null ? ((Array)tmpArray).Length : 0);
				if (FList.Count < tlen)
				{
					FList.Add(null);
				}
				else
				{
					break;
				}
			}
			
			// Set after every change to the certificate lists, as in ClearInfo, InternalAdd,
			// Remove and OpenKeychainByIndex.
			FRebuildChains = true;
		}
		finally
		{
			// Runs on success and on error, so the last path buffer is always freed and the write
			// lock always released.
			Marshal.FreeHGlobal(p);
			FSharedResource.Done();
		}

	}

	/// <summary>
	/// Clears information about common name, key attributes etc , acquired from other objects.
	/// </summary>
	protected void ClearInfo()
	{
		int I;
		// A running evaluation thread was handed a reference from FCertRefs. It is stopped and
		// awaited before any references are released below.
		if (FEvThread != null)
		{
			FEvThread.Terminate();
			FEvThread.WaitFor();
			FEvThread = null;
		}
		
		// The write side keeps GetCertificates from reading a list while it is being emptied.
		FSharedResource.WaitToWrite();
		try
		{
			//freeing FList
			for (I = 0; I <= FList.Count - 1; I++)
			{
				// After a load FList and FCertRefs have the same length, so one index disposes the
				// built certificate, if there is one, and releases its native reference.
				if (FList[I] != null)
				{
					(FList[I] as TElX509Certificate).Dispose();
				}
				
				SBAppleCommon.__Global.FreeCF(FCertRefs[I]);
			}
			
			// Releases each keychain reference recorded by Open or OpenKeychainByIndex. An array
			// that was never created is treated as length zero.
			for (I = 0; I <= (FKeychainsRefs != null ? ((Array)FKeychainsRefs).Length : 0) - 1; I++)
			{
				SBAppleCommon.__Global.FreeCF(FKeychainsRefs[I]);
			}
			
			// The arrays are reset to empty rather than null. Every length check in this class
			// also accepts null, so either form reads as zero.
			FKeychainsRefs = new IntPtr[0];
			FCertRefs = new IntPtr[0];
			FList.Clear();
			FKeychainIndexes.Clear();
			FRebuildChains = true;
			// Clearing the password here means that after any reload, including the one that
			// follows each add, LastPassword must be set again before the next add that copies a
			// private key.
			FLastPassword = "";
		}
		finally
		{
			FSharedResource.Done();
		}

	}

	protected void HandleKeychainsChange(object Sender)
	{
		// Reached from FKeychains change notifications and directly after InternalAdd and
		// ClearAll. The sender is ignored, and the full list is always reloaded.
		Open();
	}

	/// <summary>
	/// Internal method to add certificate to keychain
	/// </summary>
	/// <param name="Certificate">
	/// Certificate to add
	/// </param>
	/// <param name="keychainPath">
	/// Keychain to add certificate to
	/// </param>
	/// <param name="CopyPrivateKey">
	/// Whether to search for private key and try to copy it into keychain or not
	/// </param>
	/// <param name="setTrusted">
	/// Whether to set the certificate as trusted or not
	/// </param>
	/// <param name="BindToExistingPrivateKey">
	/// Whether to try to bind this certificate to existing private key in keychain
	/// </param>
	protected void InternalAdd(TElX509Certificate Certificate, string keychainPath, bool CopyPrivateKey, bool setTrusted, bool BindToExistingPrivateKey)
	{
		int status;
		IntPtr dataRef = IntPtr.Zero, certificate = IntPtr.Zero, keychainRef = IntPtr.Zero, query = IntPtr.Zero;
		IntPtr tmpStr = IntPtr.Zero, p = IntPtr.Zero, tmpRef;
		IntPtr certData = IntPtr.Zero;
		IntPtr data = IntPtr.Zero, access_ = IntPtr.Zero;
		int tstrLen;
		bool success;
		IntPtr keySearchCallBacks, keyMutableCallBacks, CFLabel = IntPtr.Zero;
		byte[] tmpData = null;
		int CertPFXLen;
		IntPtr items = IntPtr.Zero, identity = IntPtr.Zero;
		SBAppleCommon.SB_SecTrustSettingsDomain domain;
		
		SBUtils.__Global.CheckLicenseKey();
		
		// Set before the read-only check, so it is set even when the add is refused or fails.
		FRebuildChains = true;
		
		// The read-only check happens before any keychain is opened, so a refused add leaves
		// nothing to release.
		if (this.FReadOnly)
		{
			throw new EElCertStorageError(4, "Cannot modify - storage is in ReadOnly mode");
		}
		
		
		try
		{
			// The target keychain is opened separately from the references this storage holds, so
			// keychainPath need not be in Keychains. The finally releases this reference and the
			// path buffer.
			byte[] tmpStrBytes = SBAppleCommon.__Global.ConvertToSecString(keychainPath);
			tmpStr = Marshal.AllocHGlobal(tmpStrBytes != null ? ((Array)tmpStrBytes).Length : 0);
			Marshal.Copy(tmpStrBytes, 0, tmpStr, tmpStrBytes != null ? ((Array)tmpStrBytes).Length : 0);
			
			status = SBAppleCommon.__Global.SB_SecKeychainOpen(tmpStr, ref keychainRef);
			if (status != 0 || keychainRef == IntPtr.Zero)
			{
				if (status != 0)
				{
					throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
				}
				else
				{
					throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
			}
			IntPtr status2 = IntPtr.Zero;
			// The same check as in Open: only a failed call or an empty result aborts the add,
			// with code 18.
			status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref status2);
			if (status != 0 || status2 == IntPtr.Zero)
			{
				if (status != 0)
				{
					throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
				}
				else
				{
					throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
			}

			keySearchCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryKeyCallBacks();
			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryValueCallBacks();
			
			// There are two ways in. When a key should be copied and the certificate has one, the
			// certificate enters the keychain through a password-protected PFX import that carries
			// the key. Otherwise only the raw certificate bytes are added.
			if (CopyPrivateKey && Certificate.PrivateKeyExists)
			{
				//checking password
				if (SBStrUtils.__Global.StringIsEmpty(FLastPassword))
				{
					// Detail code 5. Because every reload clears LastPassword, the caller must set
					// it just before each add that copies a key.
					throw new EElCertStorageError(9, 5, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: Only password protected private keys allowed", "Password Check");
				}

				//creating temporary certificate
				certData = Marshal.AllocHGlobal(Certificate.CertificateSize);
				Marshal.Copy(Certificate.CertificateBinary, 0, certData, Certificate.CertificateSize);
				tstrLen = Certificate.CertificateSize;
				dataRef = SBAppleCommon.__Global.SB_CFDataCreate(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), certData, tstrLen);
				if (dataRef == IntPtr.Zero)
				{
					throw new EElCertStorageError(3, "No result objects from Apple Security Framework API");
				}
				
				certificate = SBAppleCommon.__Global.SB_SecCertificateCreateWithData(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), dataRef);
				if (certificate == IntPtr.Zero)
				{
					throw new EElCertStorageError(3, "No result objects from Apple Security Framework API");
				}
				
				//adding temporary certificate to keychain
				status = SBAppleCommon.__Global.SB_SecCertificateAddToKeychain(certificate, keychainRef);
				if (status != 0)
				{
					throw new EElCertStorageError(9, status, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status), "Add Certificate to KeyChain");
				}
				
				//deleting temporary certificate
				query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 2, keySearchCallBacks, keyMutableCallBacks);
				SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassCertificate());
				SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecValueRef(), certificate);
				status = SBAppleCommon.__Global.SB_SecItemDelete(query);
				SBAppleCommon.__Global.FreeCF(query);
				query = IntPtr.Zero;
				if (status != 0)
				{
					throw new EElCertStorageError(9, status, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status), "Call To SecItemDelete");
				}
				
				// The temporary CFData, certificate and unmanaged buffer are released and zeroed
				// here, so the PFX step below can reuse the same variables and the finally does
				// not release them twice.
				SBAppleCommon.__Global.FreeCF(dataRef);
				dataRef = IntPtr.Zero;
				SBAppleCommon.__Global.FreeCF(certificate);
				certificate = IntPtr.Zero;
				
				Marshal.FreeHGlobal(certData);
				certData = IntPtr.Zero;
				
				//saving certificate to buffer
				CertPFXLen = 0;
				SBUtils.__Global.SetLength(ref tmpData, CertPFXLen);
				status = Certificate.SaveToBufferPFX(ref tmpData, 0, ref CertPFXLen, FLastPassword);
				if (CertPFXLen == 0)
				{
					throw new EElCertStorageError(9, 8, "Failed to add certificate to keychain due to Apple Security Framework error: Error {0} when trying to save the certificate to the intermediate PFX container", status);
				}

				SBUtils.__Global.SetLength(ref tmpData, CertPFXLen);
				Certificate.SaveToBufferPFX(ref tmpData, 0, ref CertPFXLen, FLastPassword);
				SBUtils.__Global.SetLength(ref tmpData, CertPFXLen);

				
				//adding certificate with key to keychain
				certData = Marshal.AllocHGlobal(tmpData != null ? ((Array)tmpData).Length : 0);
				Marshal.Copy(tmpData, 0, certData, tmpData != null ? ((Array)tmpData).Length : 0);
				dataRef = SBAppleCommon.__Global.SB_CFDataCreate(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), certData, tmpData != null ? ((Array)tmpData).Length : 0);
				if (dataRef == IntPtr.Zero)
				{
					throw new EElCertStorageError(3, "No result objects from Apple Security Framework API");
				}
				
				
				//creating external key format
				query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 0, keySearchCallBacks, keyMutableCallBacks);
				p = SBAppleCommon.__Global.SB_CFSTR(FLastPassword);
				SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecImportExportPassphrase(), p);
				SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecImportExportKeychain(), keychainRef);
				CFLabel = SBAppleCommon.__Global.SB_CFSTR(Certificate.SubjectName.CommonName);
				// SecAccessCreate failing or returning nothing raises code 9 with step name "Call
				// To SecAccessCreate". The access object is released in the finally.
				status = SBAppleCommon.__Global.SB_SecAccessCreate(CFLabel, IntPtr.Zero, ref access_);
				if (status != 0 || access_ == IntPtr.Zero)
				{
					if (status != 0)
					{
						throw new EElCertStorageError(9, status, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status), "Call To SecAccessCreate");
					}
					else
					{
						throw new EElCertStorageError(9, 3, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: No result objects from Apple Security Framework API", "Call To SecAccessCreate");
					}
				}
				SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecImportExportAccess(), access_);
				
				//importing external key format
				status = SBAppleCommon.__Global.SB_SecPKCS12Import(dataRef, query, ref items);
				SBAppleCommon.__Global.FreeCF(query);
				query = IntPtr.Zero;
				if (status != 0 || items == IntPtr.Zero || SBAppleCommon.__Global.SB_CFArrayGetCount(items) == 0)
				{
					if (status != 0)
					{
						throw new EElCertStorageError(9, status, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status), "Import Intermediate PFX");
					}
					else
					{
						throw new EElCertStorageError(9, 3, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: No result objects from Apple Security Framework API", "Import Intermediate PFX");
					}
				}
				
				//getting certificate and identity from buffer
				tmpRef = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(items, 0);
				tstrLen = 0;
				success = SBAppleCommon.__Global.SB_CFDictionaryGetValueIfPresent(tmpRef, SBAppleCommon.__Global.SB_kSecImportItemCertChain(), ref data);
				if (success)
				{
					tstrLen = SBAppleCommon.__Global.SB_CFArrayGetCount(data);
				}
				
				if (tstrLen > 0)
				{
					certificate = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(data, 0);
				}
				else
				{
					certificate = IntPtr.Zero;
				}

				success = SBAppleCommon.__Global.SB_CFDictionaryGetValueIfPresent(tmpRef, SBAppleCommon.__Global.SB_kSecImportItemIdentity(), ref identity);
				if (data == IntPtr.Zero || certificate == IntPtr.Zero || identity == IntPtr.Zero)
				{
					throw new EElCertStorageError(9, 3, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: No result objects from Apple Security Framework API", "Call To CFDictionaryGetValueIfPresent");
				}

				// Trust settings are written in the user domain with an empty settings argument. A
				// failure here raises code 10 after the certificate and key are already in the
				// keychain.
				if (setTrusted)
				{
					domain = SBAppleCommon.SB_SecTrustSettingsDomain.SB_kSecTrustSettingsDomainUser;
					status = SBAppleCommon.__Global.SB_SecTrustSettingsSetTrustSettings(certificate, domain, IntPtr.Zero);
					if (status != 0)
					{
						throw new EElCertStorageError(10, status, "Failed to set certificate as trusted due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				
				// Clears the password once the key has been imported; the reload at the end of the
				// add would clear it anyway.
				FLastPassword = ""; //No need to store this information 
			}
			else
			{
				// Plain path: the certificate bytes become a CFData and a certificate object,
				// which is added straight to the keychain. No password is needed.
				certData = Marshal.AllocHGlobal(Certificate.CertificateSize);
				Marshal.Copy(Certificate.CertificateBinary, 0, certData, Certificate.CertificateSize);
				tstrLen = Certificate.CertificateSize;
				dataRef = SBAppleCommon.__Global.SB_CFDataCreate(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), certData, tstrLen);
				if (dataRef == IntPtr.Zero)
				{
					throw new EElCertStorageError(3, "No result objects from Apple Security Framework API");
				}

				certificate = SBAppleCommon.__Global.SB_SecCertificateCreateWithData(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), dataRef);
				if (certificate == IntPtr.Zero)
				{
					throw new EElCertStorageError(3, "No result objects from Apple Security Framework API");
				}
				status = SBAppleCommon.__Global.SB_SecCertificateAddToKeychain(certificate, keychainRef);
				if (status != 0)
				{
					throw new EElCertStorageError(9, status, "Failed to add certificate to keychain on step {0} due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status), "Add Certificate to KeyChain");
				}

				if (setTrusted)
				{
					domain = SBAppleCommon.SB_SecTrustSettingsDomain.SB_kSecTrustSettingsDomainUser;
					status = SBAppleCommon.__Global.SB_SecTrustSettingsSetTrustSettings(certificate, domain, IntPtr.Zero);
					if (status != 0)
					{
						throw new EElCertStorageError(10, status, "Failed to set certificate as trusted due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}

				// Binding asks the framework for an identity from the target keychain and the
				// certificate just added. A failure, or no identity, raises code 12 after the
				// certificate has already been added and, if requested, marked trusted. The
				// identity is only released in the finally.
				if (BindToExistingPrivateKey)
				{
					status = SBAppleCommon.__Global.SB_SecIdentityCreateWithCertificate(keychainRef, certificate, ref identity);
					if (status != 0 || identity == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(12, status, "Binding to existing private key failed due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(12, 3, "Binding to existing private key failed due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
				}
			}
			
			//setting keychain for this certificate
			Certificate.StorageName = keychainPath;
		}
		finally
		{
			// Unmanaged buffers and the keychain, access and data references are released on every
			// exit. Freeing IntPtr.Zero is accepted for any of them that were never created.
			Marshal.FreeHGlobal(tmpStr);
			Marshal.FreeHGlobal(certData);
			SBAppleCommon.__Global.FreeCF(keychainRef);
			keychainRef = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(access_);
			access_ = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(dataRef);
			dataRef = IntPtr.Zero;
			// On the key path, certificate and identity came out of the items array and are only
			// zeroed. On the plain path they were created or returned for this method, so they are
			// released.
			if (!(CopyPrivateKey && Certificate.PrivateKeyExists))
			{
				SBAppleCommon.__Global.FreeCF(certificate);
				certificate = IntPtr.Zero;
				SBAppleCommon.__Global.FreeCF(identity);
				identity = IntPtr.Zero;
			}
			else
			{
				certificate = IntPtr.Zero;
				identity = IntPtr.Zero;
			}
			
			data = IntPtr.Zero;
			tmpRef = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(items);
			items = IntPtr.Zero;
		}
		
		// Reached only when the add succeeded, since an exception skips it. The reload rebuilds
		// from Keychains, so a certificate added to a keychain outside that list does not appear
		// in this storage.
		HandleKeychainsChange(FKeychains);
	}

	protected override int GetCount()
	{
		// The count is the number of native references, not FList.Count; Open and
		// OpenKeychainByIndex pad FList to the same length.
		return (FCertRefs != null ? ((Array)FCertRefs).Length : 0);

	}

	protected override TElX509Certificate GetCertificates(int Index)
	{
		IntPtr dataRef = IntPtr.Zero, str = IntPtr.Zero;
		int tmpLen;
		int keychainIndex;
		byte[] data = null;
		TElX509Certificate Result;
		
		SBUtils.__Global.CheckLicenseKey();
		
		// Every exit releases the read side: the two early returns call Done themselves, and the
		// building path does so in its finally.
		FSharedResource.WaitToRead();

		// An index past the end returns null instead of throwing.
		if (Index >= FList.Count)
		{
			FSharedResource.Done();
			return null;
		}
		else if (Index < FList.Count)
		{
			// A certificate built by an earlier call is returned from the cache, without touching
			// the framework.
			Result = FList[Index] as TElX509Certificate;
			if (Result != null)
			{
				FSharedResource.Done();
				return Result;
			}
		}

		IntPtr p = IntPtr.Zero;
		try
		{
			// The certificate is built on first access. It gets the chosen crypto provider and a
			// back-reference to this storage.
			Result = new TElX509Certificate();
			Result.CryptoProvider = GetSuitableCryptoProvider();
			Result.CertStorage = this;
			
			// The recorded keychain index picks the storage name from FKeychains. The range check
			// leaves StorageName empty when that index has no matching path.
			keychainIndex = (int)FKeychainIndexes[Index];
            Result.StorageName = "";
			if (keychainIndex < FKeychains.Count && keychainIndex >= 0)
			{
                Result.StorageName = FKeychains[keychainIndex];
            }
            
			Result.BelongsTo = 32;
			
			// The certificate's encoded bytes are copied out of CFData into a managed array while
			// dataRef is still alive. The finally then releases dataRef, even when loading fails.
			dataRef = SBAppleCommon.__Global.SB_SecCertificateCopyData(FCertRefs[Index]);
			if (dataRef == IntPtr.Zero)
			{
				throw new EElCertStorageError(3, "No result objects from Apple Security Framework API");
			}
			try
			{
				tmpLen = SBAppleCommon.__Global.SB_CFDataGetLength(dataRef);
				str = SBAppleCommon.__Global.SB_CFDataGetBytePtr(dataRef);
				SBUtils.__Global.SetLength(ref data, tmpLen);
				Marshal.Copy(str, data, 0, tmpLen);
				Result.LoadFromBuffer(data);
			}
			catch (Exception)
			{
				throw;
			}
			// The certificate is cached only after it loaded. A failure leaves the slot null, so
			// the next call tries again.
			FList[Index] = Result;
		}
		finally
		{
			Marshal.FreeHGlobal(p);
			SBAppleCommon.__Global.FreeCF(dataRef);
			FSharedResource.Done();
		}
		
		return Result;
	}

	/// <summary>
	/// Constructs TElAppleCertStorage object.
	/// </summary>
	/// <param name="Owner">
	/// The owner component that is responsible for object's destruction.
	/// </param>
	public TElAppleCertStorage(Component Owner) : base(Owner)
	{
		FList = new TSBDisposableObjectList();
		FKeychains = new TElStringList();
		// This subscription is what makes any edit to Keychains reload the storage.
		FKeychains.OnChange += new TNotifyEvent(HandleKeychainsChange);
		FKeychainIndexes = new ArrayList();
		FReadOnly = false;
		
		FEvThread = null;
		FOnEvaluationResult = null;
		FLastPassword = "";
	}

    /// <summary>
    /// The parameterless form passes a null owner to the main constructor.
    /// </summary>
    public TElAppleCertStorage() : this(null)
    {
    }

    /// <summary>
    /// Destroys this object instance.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        // Destroy runs only for an explicit dispose and only while the base class does not yet
        // report this instance as disposed.
        if (Disposing && !FDisposed)
            Destroy();
        base.Dispose(Disposing);
    }

    public void Destroy()
    {
	    // ClearInfo runs first, so the native references are released while the lists that index
	    // them still exist.
	    ClearInfo();
        // FreeAndNil takes its argument by reference as object, so each field goes through a
        // temporary and is assigned back, ending up null.
        object fListTmp = FList;
        SBUtils.__Global.FreeAndNil(ref fListTmp);
        FList = (TSBDisposableObjectList)fListTmp;
        object fKeychainsTmp = FKeychains;
        SBUtils.__Global.FreeAndNil(ref fKeychainsTmp);
        FKeychains = (TElStringList)fKeychainsTmp;
        object fKeychainIndexesTmp = FKeychainIndexes;
        SBUtils.__Global.FreeAndNil(ref fKeychainIndexesTmp);
        FKeychainIndexes = (ArrayList)fKeychainIndexesTmp;
        FCryptoProvider = null;
	    // The Security and Core Foundation library handles are closed here, after ClearInfo has
	    // released every CF reference this instance holds.
	    // Only handles that were opened are closed (and forgotten, so the next use opens them again):
	    // a storage that never reached the framework, as on systems without it, has nothing to close.
	    lock (typeof(SBAppleCommon.__Global))
	    {
		    if (SBAppleCommon.__Global._libSecHandle != IntPtr.Zero)
			    SBAppleCommon.__Global.dlclose(SBAppleCommon.__Global._libSecHandle);
		    if (SBAppleCommon.__Global._libCFHandle != IntPtr.Zero)
			    SBAppleCommon.__Global.dlclose(SBAppleCommon.__Global._libCFHandle);
		    SBAppleCommon.__Global._libSecHandle = IntPtr.Zero;
		    SBAppleCommon.__Global._libCFHandle = IntPtr.Zero;
	    }

    }

	/// <summary>
	/// Retrieves list of opened keychains.
	/// </summary>
	/// <param name="Keychains">
	/// Retrieved strings
	/// </param>
	public static void GetOpenedKeychains(TElStringList Keychains)
	{
		// All static keychain operations forward to the one MetaClass instance created by its
		// static constructor. None of them reads or changes the lists of any storage instance.
		TElAppleCertStorage.MetaClass.fInstance.GetOpenedKeychains(Keychains);
	}

	/// <summary>
	/// Adds provided keychain to search list
	/// </summary>
	/// <param name="KeychainPath">
	/// Path to keychain file to add to search tree
	/// </param>
	public static void AddToSearchList(string KeychainPath)
	{
		TElAppleCertStorage.MetaClass.fInstance.AddToSearchList(KeychainPath);
	}

	/// <summary>
	/// Adds provided keychains to search list
	/// </summary>
	/// <param name="KeychainsPath">
	/// Paths to keychain files to add to search tree
	/// </param>
	public static void AddToSearchList(TElStringList KeychainsPath)
	{
		TElAppleCertStorage.MetaClass.fInstance.AddToSearchList(KeychainsPath);
	}

	/// <summary>
	/// Removes provided keychain from search list
	/// </summary>
	/// <param name="KeychainPath">
	/// Path to keychain file to remove from search tree
	/// </param>
	public static void RemoveFromSearchList(string KeychainPath)
	{
		TElAppleCertStorage.MetaClass.fInstance.RemoveFromSearchList(KeychainPath);
	}

	/// <summary>
	/// Removes provided keychains from search list
	/// </summary>
	/// <param name="KeychainsPath">
	/// Paths to keychain files to remove from search tree
	/// </param>
	public static void RemoveFromSearchList(TElStringList KeychainsPath)
	{
		TElAppleCertStorage.MetaClass.fInstance.RemoveFromSearchList(KeychainsPath);
	}

	/// <summary>
	/// Creates new keychain file
	/// </summary>
	/// <param name="keychainPath">
	/// File name for new keychain. If no path is provided, the keychain will be
	/// created in the USER default directory.
	/// </param>
	public static void CreateKeychain(string keychainPath)
	{
		TElAppleCertStorage.MetaClass.fInstance.CreateKeychain(keychainPath);
	}

	/// <summary>
	/// Creates new protected keychain file
	/// </summary>
	/// <param name="keychainPath">
	/// File name for new keychain. If no path is provided, the keychain will be
	/// created in the USER default directory.
	/// </param>
	/// <param name="password">
	/// Password for new keychain
	/// </param>
	public static void CreateKeychain(string keychainPath, string password)
	{
		TElAppleCertStorage.MetaClass.fInstance.CreateKeychain(keychainPath, password);
	}

	/// <summary>
	/// Deletes provided keychain file
	/// </summary>
	/// <param name="keychainPath">
	/// </param>
	public static void DeleteKeychain(string keychainPath)
	{
		TElAppleCertStorage.MetaClass.fInstance.DeleteKeychain(keychainPath);
	}

	/// <summary>
	/// Deletes provided keychain file
	/// </summary>
	/// <param name="keychainPath">
	/// </param>
	/// <param name="password">
	/// Password for keychain 
	/// </param>
	public static void DeleteKeychain(string keychainPath, string password)
	{
		TElAppleCertStorage.MetaClass.fInstance.DeleteKeychain(keychainPath, password);
	}

	public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
	{
		// The base-class form always marks the added certificate as trusted.
		Add(Certificate, CopyPrivateKey, true);
	}

	/// <summary>
	/// Adds new certificate to keychain.
	/// </summary>
	/// <param name="Certificate">
	/// The certificate instance to be added to keychain.
	/// </param>
	/// <param name="CopyPrivateKey">
    /// Whether or not try to find and copy into keychain the associated private key.
	/// </param>
	/// <param name="SetTrusted">
	/// Whether or not set the certificate that it trusted.
	/// </param>
    public void Add(TElX509Certificate Certificate, bool CopyPrivateKey, bool SetTrusted)
    {
        // With no keychains configured, the certificate goes to the login keychain under the
        // user's home directory; for example, home /Users/someone gives
        // /Users/someone/Library/Keychains/login.keychain. Otherwise it goes to the first path in
        // Keychains.
        if (FKeychains.Count == 0)
        {
            IntPtr tmpStr = SBAppleCommon.__Global.SB_NSHomeDirectory();
            string KeychainPath = SBAppleCommon.__Global.CFStringToString(tmpStr) + "/Library/Keychains/login.keychain";
            // The string second argument selects the overload that calls InternalAdd with binding
            // turned off.
            Add(Certificate, KeychainPath, CopyPrivateKey, SetTrusted);
        }
        else
        {
            Add(Certificate, FKeychains[0], CopyPrivateKey, SetTrusted);
        }

    }

	/// <summary>
	/// Adds new certificate to keychain
	/// </summary>
	/// <param name="Certificate">
	/// Certificate to add
	/// </param>
	/// <param name="keychainPath">
	/// Keychain to add certificate to
	/// </param>
	/// <param name="CopyPrivateKey">
	/// Whether to search for private key and try to copy it into keychain or not
	/// </param>
	/// <param name="setTrusted">
	/// Whether to set the certificate as trusted or not
	/// </param>
	public void Add(TElX509Certificate Certificate, string keychainPath, bool CopyPrivateKey = false, bool setTrusted = true)
	{
		// Adds without binding to an existing private key. CopyPrivateKey defaults to false in
		// this overload, unlike the base-class Add, which passes true.
		InternalAdd(Certificate, keychainPath, CopyPrivateKey, setTrusted, false);
	}

	/// <summary>
	/// Adds new certificate that bounds to given private key, to keychain
	/// </summary>
	/// <param name="Certificate">
	/// Certificate to add
	/// </param>
    /// <param name="BindToExistingPrivateKey">
    /// Whether to search for existing private key and try to bind certificate to it.
    /// </param>
	/// <param name="keychainPath">
	/// Keychain to add certificate to
	/// </param>
	/// <param name="setTrusted">
	/// Whether to set the certificate as trusted or not
	/// </param>
	public void Add(TElX509Certificate Certificate, bool BindToExistingPrivateKey, string keychainPath, bool setTrusted = true)
	{
		// Never copies a private key. Only the binding choice and trust flag reach InternalAdd.
		InternalAdd(Certificate, keychainPath, false, setTrusted, BindToExistingPrivateKey);
	}

	/// <summary>
	/// Clears all certificates from storage (and from the corresponding keychain)
	/// </summary>
	public void ClearAll()
	{
		IntPtr query = IntPtr.Zero, keySearchCallBacks, keyMutableCallBacks, tmpArray = IntPtr.Zero;
		int status;
		SBUtils.__Global.CheckLicenseKey();
		
		// The read-only check comes before any dictionary is created, so a refused call has
		// nothing to release.
		if (this.FReadOnly)
		{
			throw new EElCertStorageError(4, "Cannot modify - storage is in ReadOnly mode");
		}

		try
		{
			// One query dictionary is reused for three deletes, with its class replaced between
			// them: identities, then certificates, then keys. Status -25300 is tolerated at each
			// step; any other non-zero status raises code 7 and skips the remaining deletes.
			keySearchCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryKeyCallBacks();
			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryValueCallBacks();
			query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 0, keySearchCallBacks, keyMutableCallBacks);
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassIdentity());

			// The value-callbacks variable is reused to hold the array callbacks for the search
			// list below.
			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeArrayCallBacks();
			// The search list is filled from FKeychainsRefs, the keychains loaded by the last Open
			// or OpenKeychainByIndex.
			tmpArray = SBAppleCommon.__Global.SB_CFArrayCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), (FKeychainsRefs != null ? ((Array)FKeychainsRefs).Length : 0), keyMutableCallBacks);
			int I;
			for (I = 0; I <= (FKeychainsRefs != null ? ((Array)FKeychainsRefs).Length : 0) - 1; I++)
			{
				SBAppleCommon.__Global.SB_CFArrayAppendValue(tmpArray, FKeychainsRefs[I]);
			}
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchSearchList(), tmpArray);

			//removing all identities
			status = SBAppleCommon.__Global.SB_SecItemDelete(query);
			if (status != 0 && status != -25300)
			{
				throw new EElCertStorageError(7, status, "Failed to clear keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
			}

			//removing all certificates
			SBAppleCommon.__Global.SB_CFDictionaryReplaceValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassCertificate());
			status = SBAppleCommon.__Global.SB_SecItemDelete(query);
			if (status != 0 && status != -25300)
			{
				throw new EElCertStorageError(7, status, "Failed to clear keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
			}

			//removing all keys
			SBAppleCommon.__Global.SB_CFDictionaryReplaceValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassKey());
			status = SBAppleCommon.__Global.SB_SecItemDelete(query);
			if (status != 0 && status != -25300)
			{
				throw new EElCertStorageError(7, status, "Failed to clear keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
			}
		}
		finally
		{
			SBAppleCommon.__Global.FreeCF(tmpArray);
			SBAppleCommon.__Global.FreeCF(query);
		}
		
		// Reached only after all three deletes succeed. The storage is then reloaded from
		// Keychains.
		HandleKeychainsChange(FKeychains);
	}

	/// <summary>
	/// Removes certificate from the storage under specified index
	/// </summary>
	/// <param name="Index">
	/// Index of certificate to remove
	/// </param>
	public override void Remove(int Index)
	{
		IntPtr query = IntPtr.Zero;
		int status;
		SBUtils.__Global.CheckLicenseKey();
		// The index is checked against FList, which Open pads to the length of FCertRefs.
		if (Index >= FList.Count || Index < 0)
		{
			throw new EElCertStorageError(1, "Index out of bounds");
		}

		if (this.FReadOnly)
		{
			throw new EElCertStorageError(4, "Cannot modify - storage is in ReadOnly mode");
		}
		
		try
		{
			//generating query
			IntPtr keySearchCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryKeyCallBacks();
			IntPtr keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryValueCallBacks();
			// The delete matches by certificate class and this exact native reference, so only the
			// selected item is removed.
			query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 2, keySearchCallBacks, keyMutableCallBacks);
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassCertificate());
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecValueRef(), FCertRefs[Index]);

			//removing certificate with query
			status = SBAppleCommon.__Global.SB_SecItemDelete(query);
			if (status != 0)
			{
				throw new EElCertStorageError(11, status, "Unable to delete certificate due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
			}
			// The native reference is released only after the keychain delete succeeded; on
			// failure, all lists stay as they were.
			SBAppleCommon.__Global.FreeCF(FCertRefs[Index]);
			
			int I;
			// Count still gives the old length here. For example, with Count 4 and Index 1, slots
			// 2 and 3 shift down to 1 and 2, and the array is cut to length 3.
			for (I = Index + 1; I <= Count - 1; I++)
			{
				FCertRefs[I - 1] = FCertRefs[I];
			}
			SBUtils.__Global.SetLength(ref FCertRefs, Count - 1);
			
			// Removes the matching entries from the other two lists, so all three keep the same
			// indexes. No reload follows.
			FList.RemoveAt(Index);
			FKeychainIndexes.RemoveAt(Index);
			
			FRebuildChains = true;
		}
		finally
		{
			SBAppleCommon.__Global.FreeCF(query);
		}
	}

	/// <summary>
	/// Reloads certificates from storage.
	/// </summary>
	public void Refresh()
	{
		// Reloads from the paths in Keychains. It is not the search-list form used by
		// OpenKeychainByIndex.
		Open();
	}

	public void PreloadCertificates()
	{
        int I;
        // Builds and caches every certificate now. Each GetCertificates call takes and releases
        // the read side on its own.
        for (I = 0; I <= Count - 1; I++)
        {
            GetCertificates(I);
        }
    }

	/// <summary>
	/// Evaluates trust to given certificate
	/// </summary>
	/// <param name="Index">
	/// Index of certificate to evaluate trust for
	/// </param>
	public void EvaluateTrust(int Index)
	{
		IntPtr curRef;
		
		SBUtils.__Global.CheckLicenseKey();
		// Bounds are checked against FList, whose length matches FCertRefs after a load.
		if (Index >= FList.Count || Index < 0)
		{
			throw new EElCertStorageError(1, "Index out of bounds");
		}

		// The native reference is read before the thread is created, and the thread receives that
		// reference.
		curRef = FCertRefs[Index];
		// Only one evaluation runs at a time: a running one is terminated and awaited before the
		// new one starts.
		if (FEvThread != null)
		{
			FEvThread.Terminate();
			FEvThread.WaitFor();
			FEvThread = null;
		}
		
		FEvThread = new TElEvaluateThread(this, curRef);
		// The thread frees itself when it finishes.
		FEvThread.FreeOnTerminate = true;
		// The handler is copied into the thread at start, so changing OnEvaluationResult later
		// does not affect a running evaluation.
		if (OnEvaluationResult != null)
		{
			((TElEvaluateThread)FEvThread).ShowResult = OnEvaluationResult;
		}

		// The thread is created without running and starts here. Results arrive asynchronously
		// through the handler it was given.
		FEvThread.Resume();
	}

	/// <summary>
	/// Exports certificate with associated private key
	/// </summary>
	/// <param name="Index">
	/// Index of certificate to export
	/// </param>
	/// <param name="password">
	/// password that is used to encrypt private key
	/// </param>
	/// <returns>
	/// Resulting certificate
	/// </returns>
	public TElX509Certificate ExportWithPrivateKey(int Index, string password)
	{
		TElX509Certificate Result = null;
		int I, status, num, count;
		IntPtr result = IntPtr.Zero, string1 = IntPtr.Zero;
		IntPtr cmpStr = IntPtr.Zero, query = IntPtr.Zero, keySearchCallBacks, keyMutableCallBacks;
		IntPtr keychainRef = IntPtr.Zero, tmpArray = IntPtr.Zero;
		IntPtr Data = IntPtr.Zero, p = IntPtr.Zero;
		uint compareFlags;
		SBAppleCommon.SB_CFComparisionResult compareResult;
		byte[] bytes = null;
		IntPtr dataRef = IntPtr.Zero;
		SBAppleCommon.SB_SecItemImportExportKeyParameters keyParams = new SBAppleCommon.SB_SecItemImportExportKeyParameters();
		IntPtr p2 = IntPtr.Zero;
		
		SBUtils.__Global.CheckLicenseKey();
		
		if (Index >= FList.Count || Index < 0)
		{
			throw new EElCertStorageError(1, "Index out of bounds");
		}

		
		try
		{
			//getting certificate common name
			cmpStr = SBAppleCommon.__Global.SB_SecCertificateCopySubjectSummary(FCertRefs[Index]);
			
			//Setting up gloabal constants
			keySearchCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryKeyCallBacks();
			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryValueCallBacks();
			
			//generating query to get all identities
			query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 0, keySearchCallBacks, keyMutableCallBacks);
			// The query asks for every identity, returned as references, but only in the keychain
			// that holds the certificate at Index.
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassIdentity());
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchLimit(), SBAppleCommon.__Global.SB_kSecMatchLimitAll());
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecReturnRef(), SBAppleCommon.__Global.SB_kCFBooleanTrue());

			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeArrayCallBacks();
			// num first holds the keychain index used to pick from FKeychainsRefs. It is later
			// reused for the exported data length.
			num = (int)FKeychainIndexes[Index];
			tmpArray = SBAppleCommon.__Global.SB_CFArrayCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 1, keyMutableCallBacks);
			SBAppleCommon.__Global.SB_CFArrayAppendValue(tmpArray, FKeychainsRefs[num]);
			SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchSearchList(), tmpArray);

			//getting all identities
			status = SBAppleCommon.__Global.SB_SecItemCopyMatching(query, ref result);
			SBAppleCommon.__Global.FreeCF(query);
			query = IntPtr.Zero;
			// Unlike the certificate search in Open, no status is tolerated here: any failure, or
			// no result, raises code 13.
			if (status != 0 || result == IntPtr.Zero)
			{
				if (status != 0)
				{
					throw new EElCertStorageError(13, status, "Failed to export certificate and private key due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
				}
				else
				{
					throw new EElCertStorageError(13, 3, "Failed to export certificate and private key due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
			}

			//searching for suitable identity
			count = SBAppleCommon.__Global.SB_CFArrayGetCount(result);
			// Identities are matched to the certificate only by the subject summary string. The
			// first identity whose certificate summary compares equal is exported, so two
			// identities with the same summary cannot be told apart.
			for (I = 0; I <= count - 1; I++)
			{
				string1 = IntPtr.Zero;
				keychainRef = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(result, I);
				// The identity is borrowed from the result array and is only zeroed, never
				// released. Its certificate is copied and released, on a mismatch or in the
				// finally.
				status = SBAppleCommon.__Global.SB_SecIdentityCopyCertificate(keychainRef, ref string1);
				if (status != 0 || string1 == IntPtr.Zero)
				{
					if (status != 0)
					{
						throw new EElCertStorageError(13, status, "Failed to export certificate and private key due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
					else
					{
						throw new EElCertStorageError(13, 3, "Failed to export certificate and private key due to Apple Security Framework error: No result objects from Apple Security Framework API");
					}
				}

				Data = SBAppleCommon.__Global.SB_SecCertificateCopySubjectSummary(string1);
				compareFlags = 1;
				compareResult = SBAppleCommon.__Global.SB_CFStringCompare(Data, cmpStr, compareFlags);
				if (compareResult == 0)
				{
					//we found right identity
					keyParams.version = 1;
					keyParams.flags = 0;
					keyParams.passphrase = SBAppleCommon.__Global.SB_CFSTR(password);
					keyParams.alertTitle = IntPtr.Zero;
					keyParams.alertPrompt = IntPtr.Zero;
					keyParams.accessRef = IntPtr.Zero;
					keyParams.keyUsage = IntPtr.Zero;
					keyParams.keyAttrs = IntPtr.Zero;
					p2 = Marshal.AllocHGlobal(Marshal.SizeOf(keyParams));
					Marshal.StructureToPtr(keyParams, p2, false);
					// The matching identity is exported in PKCS#12 form. A failure, or no data,
					// raises code 13.
					status = SBAppleCommon.__Global.SB_SecItemExport(keychainRef, SBAppleCommon.SB_SecExternalFormat.SB_kSecFormatPKCS12, 0, p2, ref dataRef);
					if (status != 0 || dataRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(13, status, "Failed to export certificate and private key due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(13, 3, "Failed to export certificate and private key due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
					
					// The exported bytes are copied out and loaded with the same password. If
					// loading fails, Result is reset to null before the error is rethrown.
					num = SBAppleCommon.__Global.SB_CFDataGetLength(dataRef);
					Result = new TElX509Certificate();
					try
					{
						p = SBAppleCommon.__Global.SB_CFDataGetBytePtr(dataRef);
						SBUtils.__Global.SetLength(ref bytes, num);
						Marshal.Copy(p, bytes, 0, num);
						Result.LoadFromBufferPFX(bytes, password);
					}
					catch (Exception)
					{
						Result = null;
						throw;
					}
					
					// Leaving the loop here keeps this iteration's Data and certificate; the
					// finally releases them.
					break;
				}
				// On a mismatch, this iteration's summary and certificate are released before the
				// next identity is tried.
				SBAppleCommon.__Global.FreeCF(Data);
				Data = IntPtr.Zero;
				SBAppleCommon.__Global.FreeCF(string1);
				string1 = IntPtr.Zero;
				keychainRef = IntPtr.Zero;
			}

			// Raised when no identity in that keychain has a matching summary, including when the
			// keychain holds no identities.
			if (Result == null)
			{
				throw new EElCertStorageError(6, "Matching private key not found");
			}
		}
		finally
		{
			// Every CF object this method copied or created is released here on all exits,
			// including the returned export data once Result has been built from it.
			Marshal.FreeHGlobal(p2);
			keychainRef = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(dataRef);
			dataRef = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(tmpArray);
			tmpArray = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(string1);
			string1 = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(Data);
			Data = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(result);
			result = IntPtr.Zero;
			SBAppleCommon.__Global.FreeCF(cmpStr);
			cmpStr = IntPtr.Zero;
		}
		
		return Result;
	}

	/// <summary>
	/// Changes current keychain to one pointed by index
	/// </summary>
	/// <param name="index">
	/// index of keychain to open
	/// </param>
	public void OpenKeychainByIndex(int index)
	{
		IntPtr query;
		int status;
		IntPtr arrayRef = IntPtr.Zero, results, cur;
		int count;
		IntPtr keySearchCallBacks, keyMutableCallBacks, arrayMutableCallBacks;
		int I;
		IntPtr curKeychainRef, keychainRef, p;
		IntPtr[] tmpArray;
		int tlen;
		byte[] pathStr = null;
		uint pathLen;
		
		// The storage is emptied first, as in Open, then refilled from the search list instead of
		// from Keychains.
		ClearInfo();
		
		cur = IntPtr.Zero;
		p = IntPtr.Zero;
		
		// Detaching the handler keeps HandleKeychainsChange from running for this Clear; Keychains
		// is refilled below from the paths of the loaded keychains.
		FKeychains.OnChange -= new TNotifyEvent(HandleKeychainsChange);
		FKeychains.Clear();
		FKeychains.OnChange += new TNotifyEvent(HandleKeychainsChange);
		
		FSharedResource.WaitToWrite();
		
		try
		{
			curKeychainRef = IntPtr.Zero;
			// The current search list is used. A negative index loads every keychain in it;
			// otherwise only the keychain at that position is loaded. An index past the end loads
			// nothing and raises no error.
			status = SBAppleCommon.__Global.SB_SecKeychainCopySearchList(ref curKeychainRef);
			if (status != 0 || curKeychainRef == IntPtr.Zero)
			{
				if (status != 0)
				{
					throw new EElCertStorageError(16, status, "Failed to get list of keychains due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
				}
				else
				{
					throw new EElCertStorageError(16, 3, "Failed to get list of keychains due to Apple Security Framework error: No result objects from Apple Security Framework API");
				}
			}

			//Setting up gloabal constants
			keySearchCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryKeyCallBacks();
			keyMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeDictionaryValueCallBacks();
			
			try
			{
				arrayMutableCallBacks = SBAppleCommon.__Global.SB_kCFTypeArrayCallBacks();
				
				count = SBAppleCommon.__Global.SB_CFArrayGetCount(curKeychainRef);
				for (I = 0; I <= count - 1; I++)
				{
					if ((index >= 0 && I == index) || index < 0)
					{
						// Retained: it is kept in FKeychainsRefs below, or released by the catch.
						keychainRef = SBAppleCommon.__Global.SB_CFRetain(SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(curKeychainRef, I));
						try
						{
							// The same check as in Open: a failed call or an empty result aborts
							// with code 18.
							IntPtr status2 = default(IntPtr);
							status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref status2);
							if (status != 0 || status2 == IntPtr.Zero)
							{
								if (status != 0)
								{
									throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
								}
								else
								{
									throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
								}
							}

							// pathLen goes in as the buffer capacity of 1024 bytes and comes back
							// as the number of bytes written. The path is added to Keychains only
							// when it was read; otherwise the keychain still loads, without a
							// path.
							pathLen = 1024;
							SBUtils.__Global.SetLength(ref pathStr, (int)pathLen);
							p = Marshal.AllocHGlobal((int)pathLen);
							Marshal.Copy(pathStr, 0, p, (int)pathLen);
							status = SBAppleCommon.__Global.SB_SecKeychainGetPath(keychainRef, ref pathLen, p);
							if (status == 0)
							{
								FKeychains.OnChange -= new TNotifyEvent(HandleKeychainsChange);
								// The handler is detached again around Add, so recording the path
								// does not trigger a reload in the middle of this load.
								Marshal.Copy(p, pathStr, 0, (int)pathLen);
								FKeychains.Add(SBStrUtils.__Global.UTF8ToStr(pathStr));
								FKeychains.OnChange += new TNotifyEvent(HandleKeychainsChange);
							}

							//generating query to get all certificates from this keychain
							arrayRef = SBAppleCommon.__Global.SB_CFArrayCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 1, arrayMutableCallBacks);
							SBAppleCommon.__Global.SB_CFArrayAppendValue(arrayRef, keychainRef);
							query = SBAppleCommon.__Global.SB_CFDictionaryCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 4, keySearchCallBacks, keyMutableCallBacks);

							cur = IntPtr.Zero;
							SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecClass(), SBAppleCommon.__Global.SB_kSecClassCertificate());
							SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchLimit(), SBAppleCommon.__Global.SB_kSecMatchLimitAll());
							SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecReturnRef(), SBAppleCommon.__Global.SB_kCFBooleanTrue());
							SBAppleCommon.__Global.SB_CFDictionaryAddValue(query, SBAppleCommon.__Global.SB_kSecMatchSearchList(), arrayRef);
							status = SBAppleCommon.__Global.SB_SecItemCopyMatching(query, ref cur);
							SBAppleCommon.__Global.FreeCF(query);
							query = IntPtr.Zero;
							if (status != 0 || cur == IntPtr.Zero)
							{
								if (status != 0 && status != -25300)
								{
									throw new EElCertStorageError(15, status, "Failed to get certificates due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
								}
								else if (status != -25300 && cur == IntPtr.Zero)
								{
									throw new EElCertStorageError(15, 3, "Failed to get certificates due to Apple Security Framework error: No result objects from Apple Security Framework API");
								}
							}
							else
							{
								results = cur;
								tlen = SBAppleCommon.__Global.SB_CFArrayGetCount(results);
								for (var J = 0; J <= tlen - 1; J++)
								{
									//adding certificate to list
									tmpArray = FCertRefs;
									var k = (tmpArray != null ? ((Array)tmpArray).Length : 0);
									SBUtils.__Global.SetLength(ref FCertRefs, k + 1);
									FCertRefs[k] = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(results, J);
									// The stored index is the position among the loaded keychains,
									// which matches FKeychains only when every path was read.
									FKeychainIndexes.Add(index >= 0 ? 0 : I);
								}
							}

							//adding keychain to list of open keychains, at the index stored above
							tlen = (FKeychainsRefs != null ? ((Array)FKeychainsRefs).Length : 0);
							SBUtils.__Global.SetLength(ref FKeychainsRefs, tlen + 1);
							FKeychainsRefs[tlen] = keychainRef;

							SBAppleCommon.__Global.FreeCF(arrayRef);
							arrayRef = IntPtr.Zero;
						}
						catch (EElCertStorageError)
						{
							// Releases the retained keychain and any search array, then rethrows.
							// Keychains and certificates loaded before the failure stay in the
							// lists.
							SBAppleCommon.__Global.FreeCF(keychainRef);
							keychainRef = IntPtr.Zero;
							SBAppleCommon.__Global.FreeCF(arrayRef);
							arrayRef = IntPtr.Zero;
							throw;
						}
						
						// With a specific index, the loop stops once that keychain has been
						// handled.
						if (index >= 0)
						{
							break;
						}
					}
				}
			}
			finally
			{
				// curKeychainRef owns the keychain references. Those stored in FKeychainsRefs
				// were retained, so they outlive it until ClearInfo releases them.
				SBAppleCommon.__Global.FreeCF(curKeychainRef);
			}

			// As in Open, FList is padded with null placeholders for lazy building.
			while (true)
			{
				tmpArray = FCertRefs;
				tlen = (tmpArray != null ? ((Array)tmpArray).Length : 0);
				if (FList.Count < tlen)
				{
					FList.Add(null);
				}
				else
				{
					break;
				}
			}

			FRebuildChains = true;
		}
		finally
		{
			// The write side is released and the last path buffer freed on every exit.
			FSharedResource.Done();
			Marshal.FreeHGlobal(p);
		}
	}

	/// <summary>
	/// Event handler for thread 
	/// </summary>
	/// <param name="Sender">
	/// Object invoked this event
	/// </param>
	public void OnThreadTerminate(object Sender)
	{
		// Clears the tracked thread, so the next EvaluateTrust or ClearInfo has nothing to stop.
		FEvThread = null;
	}

	/// <summary>
	/// Returns number of certificates in the storage.
	/// </summary>
	public int Count
	{
		get
		{
			// The count comes from GetCount, the number of loaded native references.
			return GetCount();
		}
	}


	/// <summary>
	/// Returns the certificate under given index.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("Certificates")]
	public TElX509Certificate this[int Index]
	{
		get
		{
			// The indexer goes through GetCertificates, so it returns null past the end and builds
			// certificates on first access.
			return GetCertificates(Index);
		}
	}


	/// <summary>
	/// Returns a list of keychain paths 
	/// </summary>
	public TElStringList Keychains
	{
		get
		{
			return FKeychains;
		}
		set
		{
			// The setter copies the paths into the existing list rather than replacing it.
			SetKeychains(value);
		}
	}


	/// <summary>
	/// Whether or not storage is in read-only mode.
	/// </summary>
	public bool ReadOnly
	{
		get
		{
			return FReadOnly;
		}
		set
		{
			// Takes effect on the next InternalAdd, ClearAll or Remove call.
			FReadOnly = value;
		}
	}


	/// <summary>
	/// The crypto provider to be used to cryptographic operations.
	/// </summary>
	public TElCustomCryptoProvider CryptoProvider
	{
		get
		{
			return FCryptoProvider;
		}
		set
		{
			// Certificates already built keep the provider they were given; only later builds in
			// GetCertificates see the new value.
			FCryptoProvider = value;
		}
	}


	/// <summary>
	/// The callback to be called when results of certificate evaluation are available
	/// </summary>
	public TElEvaluationResultEvent OnEvaluationResult
	{
		get
		{
			return FOnEvaluationResult;
		}
		set
		{
			FOnEvaluationResult = value;
		}
	}


	/// <summary>
	/// The last password used with the certificate
	/// </summary>
	public string LastPassword
	{
		get
		{
			return FLastPassword;
		}
		set
		{
			// Must be set before an add that copies a private key, after any reload, since
			// ClearInfo empties it.
			FLastPassword = value;
		}
	}

    public override TElCustomCertStorage.MetaClass GetMetaClass()
    {
        // Returns the shared MetaClass instance, the same one the static members use.
        return TElAppleCertStorage.MetaClass.fInstance;
    }


		/// <summary>
		/// Carries the factory and all operations that work on the keychain search list and
		/// keychain files; none of them uses any storage instance's fields.
		/// </summary>
		public class MetaClass : TElCustomCertStorage.MetaClass
		{

			/// <summary>
			/// Constructs and returns component instance using specified component owner.
			/// </summary>
			/// <param name="Owner">
			/// The component owner that is responsible for destruction of the object instance.
			/// </param>
			/// <returns>
			/// </returns>
            public object @new(Component Owner)
            {
                // Factory form that builds a storage owned by the given component.
                return new TElAppleCertStorage(Owner);
            }

            public object @new()
            {
                return new TElAppleCertStorage();
            }

			/// <summary>
			/// Retrieves list of opened keychains.
			/// </summary>
			/// <param name="Keychains">
			/// Retrieved strings
			/// </param>
			public virtual void GetOpenedKeychains(TElStringList Keychains)
			{
				// BeginUpdate is paired with EndUpdate in the outer finally, so it is closed even
				// when an error is thrown.
				Keychains.BeginUpdate();
				IntPtr result, tmpRef, names = IntPtr.Zero;
				int status;
				string str;
				uint num;
				byte[] path = default(byte[]);
				
				try
				{
					// The list is emptied before the search list is read, so a later failure
					// leaves it partly filled.
					Keychains.Clear();

					//attempting to get full list of keychains
					result = IntPtr.Zero;
					status = SBAppleCommon.__Global.SB_SecKeychainCopySearchList(ref result);
					if (status != 0 || result == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(16, status, "Failed to get list of keychains due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(16, 3, "Failed to get list of keychains due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					names = IntPtr.Zero;
					try
					{
						int count = SBAppleCommon.__Global.SB_CFArrayGetCount(result);
						// names starts with a small allocation so the FreeHGlobal at the top of
						// each pass always has something to free. Each pass then allocates a fresh
						// 1024-byte buffer, and the finally frees the last one.
						names = Marshal.AllocHGlobal(IntPtr.Size);
						for (int I = 0; I <= count - 1; I++)
						{
							SBUtils.__Global.SetLength(ref path, 0);
							Marshal.FreeHGlobal(names);
							tmpRef = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(result, I);
							str = "";
							//determining path to this keychain
							num = 1024;
							SBUtils.__Global.SetLength(ref path, (int)num);
							names = Marshal.AllocHGlobal((int)num);
							Marshal.Copy(path, 0, names, (int)num);
							// num goes in as the buffer capacity of 1024 and comes back as the
							// number of path bytes written.
							status = SBAppleCommon.__Global.SB_SecKeychainGetPath(tmpRef, ref num, names);
							tmpRef = IntPtr.Zero;
							if (status != 0)
							{
								// A keychain whose path cannot be read aborts the whole listing;
								// paths added before it stay in Keychains.
								throw new EElCertStorageError(16, status, "Failed to get list of keychains due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
							}
							
							// Only num bytes are copied back, and the zero padding of the 1024-byte
							// buffer is trimmed before conversion.
							Marshal.Copy(names, path, 0, (int)num);
							path = SBUtils.__Global.TrimTrailingZeros(path);
							str = SBStrUtils.__Global.UTF8ToStr(path);
							Keychains.Add(str);
						}
					}
					finally
					{
						Marshal.FreeHGlobal(names);
						SBAppleCommon.__Global.FreeCF(result);
					}
				}
				finally
				{
					Keychains.EndUpdate();
				}
			}

			/// <summary>
			/// Adds provided keychain to search list
			/// </summary>
			/// <param name="KeychainPath">
			/// Path to keychain file to add to search tree
			/// </param>
			public virtual void AddToSearchList(string KeychainPath)
			{
				IntPtr keychainRef = IntPtr.Zero, searchList = IntPtr.Zero, newList = IntPtr.Zero;
				IntPtr result, tmpRef, names = IntPtr.Zero, p = IntPtr.Zero;
				int status, I, count;
				uint num;
				byte[] path = default(byte[]), path2 = default(byte[]);
				
				searchList = IntPtr.Zero;
				result = IntPtr.Zero;
				p = IntPtr.Zero;
				try
				{
					//getting a list of currently opened keychains
					status = SBAppleCommon.__Global.SB_SecKeychainCopySearchList(ref searchList);
					if (status != 0 || searchList == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(17, 3, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
					
					//opening new keychain
					path = SBAppleCommon.__Global.ConvertToSecString(KeychainPath);
					p = Marshal.AllocHGlobal(path != null ? ((Array)path).Length : 0);
					Marshal.Copy(path, 0, p, path != null ? ((Array)path).Length : 0);
					// The new keychain is opened and checked the same way as in Open, with code 18
					// on failure.
					status = SBAppleCommon.__Global.SB_SecKeychainOpen(p, ref keychainRef);
					if (status != 0 || keychainRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					result = IntPtr.Zero;
					// result is reused to receive the keychain status value; only its presence is
					// checked.
					status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref result);
					if (status != 0 || result == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					//copying list of opened keychains to new array
					count = SBAppleCommon.__Global.SB_CFArrayGetCount(searchList);
					// Changes are made on this mutable copy. searchList is released unchanged in
					// the finally.
					newList = SBAppleCommon.__Global.SB_CFArrayCreateMutableCopy(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), count, searchList);

					//generating system keychain path
					path = SBUtils.__Global.BytesOfString("/Library/Keychains/System.keychain");

					names = Marshal.AllocHGlobal(IntPtr.Size);
					for (I = 0; I <= count - 1; I++)
					{
						SBUtils.__Global.SetLength(ref path2, 0);
						Marshal.FreeHGlobal(names);
						// Entries are read from newList. The break right after a removal means no
						// index past the removed slot is read again.
						tmpRef = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(newList, I);
						//determining path to this keychain
						num = 1024;
						SBUtils.__Global.SetLength(ref path2, (int)num);
						names = Marshal.AllocHGlobal((int)num);
						Marshal.Copy(path2, 0, names, (int)num);
						status = SBAppleCommon.__Global.SB_SecKeychainGetPath(tmpRef, ref num, names);
						tmpRef = IntPtr.Zero;
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}

						// Only num bytes are copied back, and the zero padding is trimmed, so the
						// byte comparison sees exactly the path.
						Marshal.Copy(names, path2, 0, (int)num);
						path2 = SBUtils.__Global.TrimTrailingZeros(path2);
						if (SBUtils.__Global.CompareMem(path2, path))
						{
							//we need to delete this keychain from the list
							SBAppleCommon.__Global.SB_CFArrayRemoveValueAtIndex(newList, I);
							break;
						}
					}

					//adding newly opened keychain to the end of search list
					SBAppleCommon.__Global.SB_CFArrayAppendValue(newList, keychainRef);
					// The edited list becomes the system search list here, in one call. A failure
					// raises code 17.
					status = SBAppleCommon.__Global.SB_SecKeychainSetSearchList(newList);
					if (status != 0)
					{
						throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				finally
				{
					Marshal.FreeHGlobal(p);
					Marshal.FreeHGlobal(names);
					// The opened keychain, the copied list and the edited list are released on
					// every exit; the path buffers are freed.
					SBAppleCommon.__Global.FreeCF(keychainRef);
					SBAppleCommon.__Global.FreeCF(searchList);
					SBAppleCommon.__Global.FreeCF(newList);
				}
			}

			/// <summary>
			/// Adds provided keychains to search list
			/// </summary>
			/// <param name="KeychainsPath">
			/// Paths to keychain files to add to search tree
			/// </param>
			public virtual void AddToSearchList(TElStringList KeychainsPath)
			{
				IntPtr keychainRef = IntPtr.Zero, searchList = IntPtr.Zero, newList = IntPtr.Zero;
				IntPtr result, tmpRef, names = IntPtr.Zero, p = IntPtr.Zero;
				int status, I, count;
				uint num;
				byte[] num2 = default(byte[]), path, path2 = default(byte[]);
				p = IntPtr.Zero;
				
				keychainRef = IntPtr.Zero;
				searchList = IntPtr.Zero;
				result = IntPtr.Zero;

				try
				{
					//getting a list of currently opened keychains
					status = SBAppleCommon.__Global.SB_SecKeychainCopySearchList(ref searchList);
					if (status != 0 || searchList == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(17, 3, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					//copying list of opened keychains to new array
					count = SBAppleCommon.__Global.SB_CFArrayGetCount(searchList);
					// The copy is made with room computed from both counts. Entries are then read
					// from it by position, while the new keychains are only appended after the
					// system entry has been handled.
					newList = SBAppleCommon.__Global.SB_CFArrayCreateMutableCopy(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), count + KeychainsPath.Count - 1, searchList);

					//generating system keychain path
					path = SBUtils.__Global.BytesOfString("/Library/Keychains/System.keychain");

					
					names = Marshal.AllocHGlobal(IntPtr.Size);
					for (I = 0; I <= count - 1; I++)
					{
						SBUtils.__Global.SetLength(ref path2, 0);
						Marshal.FreeHGlobal(names);
						tmpRef = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(newList, I);
						//determining path to this keychain
						num = 1024;
						SBUtils.__Global.SetLength(ref path2, (int)num);
						names = Marshal.AllocHGlobal((int)num);
						Marshal.Copy(path2, 0, names, (int)num);
						status = SBAppleCommon.__Global.SB_SecKeychainGetPath(tmpRef, ref num, names);
						tmpRef = IntPtr.Zero;
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}

						Marshal.Copy(names, path2, 0, (int)num);
						path2 = SBUtils.__Global.TrimTrailingZeros(path2);
						if (SBUtils.__Global.CompareMem(path2, path))
						{
							//we need to delete this keychain from the list
							SBAppleCommon.__Global.SB_CFArrayRemoveValueAtIndex(newList, I);
							break;
						}
					}
					
					//opening new keychains
					for (I = 0; I <= KeychainsPath.Count - 1; I++)
					{
						//opening new keychain
						Marshal.FreeHGlobal(p);
						// Each path is opened and checked in turn. Any failure aborts before
						// SetSearchList, so the system search list is left as it was.
						num2 = SBAppleCommon.__Global.ConvertToSecString(KeychainsPath[I]);
						p = Marshal.AllocHGlobal(num2 != null ? ((Array)num2).Length : 0);
						Marshal.Copy(num2, 0, p, num2 != null ? ((Array)num2).Length : 0);
						status = SBAppleCommon.__Global.SB_SecKeychainOpen(p, ref keychainRef);
						if (status != 0 || keychainRef == IntPtr.Zero)
						{
							if (status != 0)
							{
								throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
							}
							else
							{
								throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
							}
						}

						result = IntPtr.Zero;
						status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref result);
						if (status != 0 || result == IntPtr.Zero)
						{
							if (status != 0)
							{
								throw new EElCertStorageError(18, status, "Failed to open keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
							}
							else
							{
								throw new EElCertStorageError(18, 3, "Failed to open keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
							}
						}

						//adding newly opened keychain to the end of search list
						SBAppleCommon.__Global.SB_CFArrayAppendValue(newList, keychainRef);

						// Each keychain reference is released and zeroed right after it is
						// appended, so the finally only releases one left over from a failed open.
						SBAppleCommon.__Global.FreeCF(keychainRef);
						keychainRef = IntPtr.Zero;
					}

					// All requested keychains are applied together in one call, after every one of
					// them opened.
					status = SBAppleCommon.__Global.SB_SecKeychainSetSearchList(newList);
					if (status != 0)
					{
						throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				finally
				{
					Marshal.FreeHGlobal(p);
					Marshal.FreeHGlobal(names);
					SBAppleCommon.__Global.FreeCF(keychainRef);
					SBAppleCommon.__Global.FreeCF(searchList);
					SBAppleCommon.__Global.FreeCF(newList);
				}
			}

			/// <summary>
			/// Removes provided keychain from search list
			/// </summary>
			/// <param name="KeychainPath">
			/// Path to keychain file to remove from search tree
			/// </param>
			public virtual void RemoveFromSearchList(string KeychainPath)
			{
				IntPtr searchList = IntPtr.Zero, newList = IntPtr.Zero;
				IntPtr tmpRef, names = IntPtr.Zero;
				int status, I, count;
				uint num;
				byte[] path = default(byte[]), path2 = default(byte[]);
				
				searchList = IntPtr.Zero;
				tmpRef = IntPtr.Zero;
				try
				{
					//getting the list of keychains
					status = SBAppleCommon.__Global.SB_SecKeychainCopySearchList(ref searchList);
					if (status != 0 || searchList == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(17, 3, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
					
					//creating new search list
					count = SBAppleCommon.__Global.SB_CFArrayGetCount(searchList);
					newList = SBAppleCommon.__Global.SB_CFArrayCreateMutableCopy(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 0, searchList);
					
					// The path is compared as plain bytes against each entry's trimmed path. Only
					// the first matching entry is removed; a path that is not in the list leaves
					// the list unchanged, though it is still written back.
					path = SBUtils.__Global.BytesOfString(KeychainPath);
					names = Marshal.AllocHGlobal(IntPtr.Size);
					for (I = 0; I <= count - 1; I++)
					{
						SBUtils.__Global.SetLength(ref path2, 0);
						Marshal.FreeHGlobal(names);
						tmpRef = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(newList, I);
						num = 1024;
						SBUtils.__Global.SetLength(ref path2, (int)num);
						names = Marshal.AllocHGlobal((int)num);
						Marshal.Copy(path2, 0, names, (int)num);
						status = SBAppleCommon.__Global.SB_SecKeychainGetPath(tmpRef, ref num, names);
						tmpRef = IntPtr.Zero;
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}

						Marshal.Copy(names, path2, 0, (int)num);
						path2 = SBUtils.__Global.TrimTrailingZeros(path2);
						if (SBUtils.__Global.CompareMem(path2, path))
						{
							//we need to delete this keychain from the list
							SBAppleCommon.__Global.SB_CFArrayRemoveValueAtIndex(newList, I);
							break;
						}
					}

					// The list is written back even when nothing matched.
					status = SBAppleCommon.__Global.SB_SecKeychainSetSearchList(newList);
					if (status != 0)
					{
						throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				finally
				{
					Marshal.FreeHGlobal(names);
					SBAppleCommon.__Global.FreeCF(searchList);
					SBAppleCommon.__Global.FreeCF(newList);
				}
			}

			/// <summary>
			/// Removes provided keychains from search list
			/// </summary>
			/// <param name="KeychainsPath">
			/// Paths to keychain files to remove from search tree
			/// </param>
			public virtual void RemoveFromSearchList(TElStringList KeychainsPath)
			{
				IntPtr searchList = IntPtr.Zero, newList = IntPtr.Zero, elem;
				IntPtr names = IntPtr.Zero;
				int status, I, count;
				byte[] path2 = default(byte[]);
				
				searchList = IntPtr.Zero;
				uint result;
				try
				{
					//getting the list of keychains
					status = SBAppleCommon.__Global.SB_SecKeychainCopySearchList(ref searchList);
					if (status != 0 || searchList == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(17, 3, "Failed to change keychain search list due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					//creating new search list
					count = SBAppleCommon.__Global.SB_CFArrayGetCount(searchList);
					IntPtr cb = SBAppleCommon.__Global.SB_kCFTypeArrayCallBacks();
					// This form builds an empty list and appends only the entries to keep. Every
					// entry whose path matches any requested path is dropped, unlike the
					// single-path form, which removes only the first match.
					newList = SBAppleCommon.__Global.SB_CFArrayCreateMutable(SBAppleCommon.__Global.SB_kCFAllocatorDefault(), 0, cb);
					
					names = Marshal.AllocHGlobal(IntPtr.Size);
					byte[] path3;
					bool match;
					for (I = 0; I <= count - 1; I++)
					{
						SBUtils.__Global.SetLength(ref path2, 0);
						Marshal.FreeHGlobal(names);
						match = false;
						// Entries are read from the original search list, which is never edited,
						// so positions stay valid while entries are skipped.
						elem = SBAppleCommon.__Global.SB_CFArrayGetValueAtIndex(searchList, I);
						result = 1024;
						SBUtils.__Global.SetLength(ref path2, (int)result);
						names = Marshal.AllocHGlobal((int)result);
						Marshal.Copy(path2, 0, names, (int)result);
						status = SBAppleCommon.__Global.SB_SecKeychainGetPath(elem, ref result, names);
						if (status != 0)
						{
							throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}

						Marshal.Copy(names, path2, 0, (int)result);
						path2 = SBUtils.__Global.TrimTrailingZeros(path2);
						// Each entry is compared with every requested path. For example, entries
						// [a, b, c] and requested [c, a] leave [b].
						for (int J = 0; J <= KeychainsPath.Count - 1; J++)
						{
							path3 = SBUtils.__Global.BytesOfString(KeychainsPath[J]);
							if (SBUtils.__Global.CompareMem(path2, path3))
							{
								match = true;
								break;
							}
						}
						
						if (!match)
						{
							//keeping this keychain: we put the element to the output list
							SBAppleCommon.__Global.SB_CFArrayAppendValue(newList, elem);
						}
						elem = IntPtr.Zero;
					}

					// A failure while reading any entry's path aborts before this call, so the
					// system search list is changed only after every entry was read.
					status = SBAppleCommon.__Global.SB_SecKeychainSetSearchList(newList);
					if (status != 0)
					{
						throw new EElCertStorageError(17, status, "Failed to change keychain search list due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				finally
				{
					Marshal.FreeHGlobal(names);
					elem = IntPtr.Zero;
					SBAppleCommon.__Global.FreeCF(searchList);
					SBAppleCommon.__Global.FreeCF(newList);
				}
			}

			/// <summary>
			/// Creates new keychain file
			/// </summary>
			/// <param name="keychainPath">
			/// File name for new keychain. If no path is provided, the keychain will be
			/// created in the USER default directory.
			/// </param>
			public virtual void CreateKeychain(string keychainPath)
			{
				int status;
				IntPtr keychainRef = IntPtr.Zero, cfLabel = IntPtr.Zero, access_ = IntPtr.Zero, p = IntPtr.Zero;
				byte[] path = null;
				
				try
				{
					path = SBAppleCommon.__Global.ConvertToSecString(keychainPath);
					// The access object is labelled with the last component of the path. A failure
					// to create it raises code 20 before any file is created.
					cfLabel = SBAppleCommon.__Global.SB_CFSTR(SBStrUtils.__Global.PathLastComponent(keychainPath));
					status = SBAppleCommon.__Global.SB_SecAccessCreate(cfLabel, IntPtr.Zero, ref access_);
					if (status != 0 || access_ == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(20, status, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(20, 3, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: No result objects from Apple Security Framework API");
						}
					}
					p = Marshal.AllocHGlobal(path != null ? ((Array)path).Length : 0);
					Marshal.Copy(path, 0, p, path != null ? ((Array)path).Length : 0);
					// Creates the keychain with no password and the flag set to true, whereas the
					// password overload passes false along with the password bytes. The returned
					// reference is released in the finally: the method only creates the file.
					status = SBAppleCommon.__Global.SB_SecKeychainCreate(p, 0, IntPtr.Zero, true, access_, ref keychainRef);
					if (status != 0 || keychainRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(20, status, "Unable to create keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(20, 3, "Unable to create keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
				}
				finally
				{
					Marshal.FreeHGlobal(p);
					SBAppleCommon.__Global.FreeCF(access_);
					SBAppleCommon.__Global.FreeCF(keychainRef);
				}
			}

			/// <summary>
			/// Creates new protected keychain file
			/// </summary>
			/// <param name="keychainPath">
			/// File name for new keychain. If no path is provided, the keychain will be
			/// created in the USER default directory.
			/// </param>
			/// <param name="password">
			/// Password for new keychain
			/// </param>
			public virtual void CreateKeychain(string keychainPath, string password)
			{
				int status;
				uint passwordLen;
				IntPtr keychainRef = IntPtr.Zero, cfLabel = IntPtr.Zero;
				IntPtr access_ = IntPtr.Zero, p = IntPtr.Zero, p2 = IntPtr.Zero;
				byte[] path = null, pass;
				p = IntPtr.Zero;
				
				p2 = IntPtr.Zero;
				
				try
				{
					path = SBAppleCommon.__Global.ConvertToSecString(keychainPath);
					// The password is encoded as UTF-8, and its byte count is passed as the
					// length; for example "abc" gives 3.
					pass = SBStrUtils.__Global.StrToUTF8(password);
					passwordLen = (uint)(pass != null ? ((Array)pass).Length : 0);
					cfLabel = SBAppleCommon.__Global.SB_CFSTR(SBStrUtils.__Global.PathLastComponent(keychainPath));
					status = SBAppleCommon.__Global.SB_SecAccessCreate(cfLabel, IntPtr.Zero, ref access_);
					if (status != 0 || access_ == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(20, status, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(20, 3, "Unable to create keychain due to Apple Security Framework error: in SecAccessCreate: No result objects from Apple Security Framework API");
						}
					}
					p = Marshal.AllocHGlobal(path != null ? ((Array)path).Length : 0);
					Marshal.Copy(path, 0, p, path != null ? ((Array)path).Length : 0);
					p2 = Marshal.AllocHGlobal((int)passwordLen);
					Marshal.Copy(pass, 0, p2, (int)passwordLen);
					// The path and password are each copied into their own unmanaged buffer, and
					// both are freed in the finally.
					status = SBAppleCommon.__Global.SB_SecKeychainCreate(p, passwordLen, p2, false, access_, ref keychainRef);
					if (status != 0 || keychainRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(20, status, "Unable to create keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(20, 3, "Unable to create keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
				}
				finally
				{
					Marshal.FreeHGlobal(p);
					Marshal.FreeHGlobal(p2);
					SBAppleCommon.__Global.FreeCF(access_);
					SBAppleCommon.__Global.FreeCF(keychainRef);
				}
			}

			/// <summary>
			/// Deletes provided keychain file
			/// </summary>
			/// <param name="keychainPath">
			/// </param>
			public virtual void DeleteKeychain(string keychainPath)
			{
				int status;
				IntPtr keychainRef = IntPtr.Zero, p = IntPtr.Zero;
				p = IntPtr.Zero;
				
				keychainRef = IntPtr.Zero;
				try
				{
					byte[] bytes = SBAppleCommon.__Global.ConvertToSecString(keychainPath);
					p = Marshal.AllocHGlobal(bytes != null ? ((Array)bytes).Length : 0);
					Marshal.Copy(bytes, 0, p, bytes != null ? ((Array)bytes).Length : 0);
					// Every failure in this method is reported with code 19, including a failed
					// open or status check.
					status = SBAppleCommon.__Global.SB_SecKeychainOpen(p, ref keychainRef);
					if (status != 0 || keychainRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(19, 3, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}
					IntPtr status2 = IntPtr.Zero;
					status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref status2);
					if (status != 0 || status2 == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(19, 3, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					// The keychain is deleted through the reference opened above; the finally then
					// releases that reference.
					status = SBAppleCommon.__Global.SB_SecKeychainDelete(keychainRef);
					if (status != 0)
					{
						throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				finally
				{
					Marshal.FreeHGlobal(p);
					SBAppleCommon.__Global.FreeCF(keychainRef);
				}
			}

			/// <summary>
			/// Deletes provided keychain file
			/// </summary>
			/// <param name="keychainPath">
			/// </param>
			/// <param name="password">
			/// Password for keychain 
			/// </param>
			public virtual void DeleteKeychain(string keychainPath, string password)
			{
				int status;
				IntPtr keychainRef, p = default(IntPtr), pass = IntPtr.Zero, str;
				SBAppleCommon.SB_SecKeychainStatus ks;
				byte[] bytes, pwdata;
				IntPtr p2 = IntPtr.Zero;
				
				p2 = IntPtr.Zero;
				pass = IntPtr.Zero;
				keychainRef = IntPtr.Zero;
				try
				{
					bytes = SBAppleCommon.__Global.ConvertToSecString(keychainPath);
					p2 = Marshal.AllocHGlobal(bytes != null ? ((Array)bytes).Length : 0);
					Marshal.Copy(bytes, 0, p2, bytes != null ? ((Array)bytes).Length : 0);
					status = SBAppleCommon.__Global.SB_SecKeychainOpen(p2, ref keychainRef);
					if (status != 0 || keychainRef == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(19, 3, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					str = IntPtr.Zero;
					status = SBAppleCommon.__Global.SB_SecKeychainGetStatus(keychainRef, ref str);
					if (status != 0 || str == IntPtr.Zero)
					{
						if (status != 0)
						{
							throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
						else
						{
							throw new EElCertStorageError(19, 3, "Unable to delete keychain due to Apple Security Framework error: No result objects from Apple Security Framework API");
						}
					}

					// The status reference returned by the status call is read as a keychain
					// status value and compared with combinations of the unlock and permission
					// flags below.
					ks = (SBAppleCommon.SB_SecKeychainStatus)(int)str;
					if (ks != SBAppleCommon.SB_SecKeychainStatus.SB_kSecUnlockStateStatus
						|| ks != (SBAppleCommon.SB_SecKeychainStatus.SB_kSecUnlockStateStatus | SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus)
						|| ks != (SBAppleCommon.SB_SecKeychainStatus.SB_kSecUnlockStateStatus | SBAppleCommon.SB_SecKeychainStatus.SB_kSecReadPermStatus | SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus))
					{
						// The password is converted and copied into unmanaged memory like the
						// path, then passed to the unlock call with its byte length. An unlock
						// failure raises code 19, and the delete is not attempted.
						pwdata = SBAppleCommon.__Global.ConvertToSecString(password);
						p = Marshal.AllocHGlobal(pwdata != null ? ((Array)pwdata).Length : 0);
						pass = p;
						Marshal.Copy(pwdata, 0, pass, pwdata != null ? ((Array)pwdata).Length : 0);
						status = SBAppleCommon.__Global.SB_SecKeychainUnlock(keychainRef, (uint)(pwdata != null ? ((Array)pwdata).Length : 0), pass, true);
						if (status != 0)
						{
							throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
					}

					if (ks != SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus
						|| ks != (SBAppleCommon.SB_SecKeychainStatus.SB_kSecUnlockStateStatus | SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus)
						|| ks != (SBAppleCommon.SB_SecKeychainStatus.SB_kSecUnlockStateStatus | SBAppleCommon.SB_SecKeychainStatus.SB_kSecReadPermStatus | SBAppleCommon.SB_SecKeychainStatus.SB_kSecWritePermStatus))
					{
						// User interaction is enabled before the delete. A failure raises code 19.
						status = SBAppleCommon.__Global.SB_SecKeychainSetUserInteractionAllowed(true);
						if (status != 0)
						{
							throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
						}
					}

					// The delete runs last, on the opened reference, after any unlock and
					// interaction change.
					status = SBAppleCommon.__Global.SB_SecKeychainDelete(keychainRef);
					if (status != 0)
					{
						throw new EElCertStorageError(19, status, "Unable to delete keychain due to Apple Security Framework error: " + SBAppleCommon.__Global.GetOSStatusString(status));
					}
				}
				finally
				{
					// p stays zero when no password buffer was allocated, which FreeHGlobal
					// accepts.
					Marshal.FreeHGlobal(p2);
					Marshal.FreeHGlobal(p);
					SBAppleCommon.__Global.FreeCF(keychainRef);
				}
			}

            /// <summary>
            /// The single shared instance behind every static keychain operation and behind
            /// GetMetaClass.
            /// </summary>
            internal static readonly TElAppleCertStorage.MetaClass fInstance;

            public MetaClass()
            {
            }

            static MetaClass()
            {
                // Created once when MetaClass is first used.
                fInstance = new TElAppleCertStorage.MetaClass();
            }

        public static TElAppleCertStorage.MetaClass Instance
        {
            get
            {
                // Gives callers the same shared instance that the static members use.
                return fInstance;
            }
        }

        public override Type ActualType
        {
            get
            {
                // Reports the storage class that this MetaClass's factory methods construct.
                return typeof(TElAppleCertStorage);
            }
        }

    }
	}
}
