/*
 * Presents the keys on a PKCS#11 token as an SSH key storage. Open loads the provider library into
 * FModule, and OpenSession opens sessions on its slots, kept in FSessionList. Each session's key
 * objects are wrapped into TElPKCS11SSHKey contexts held in FKeyCtxList, and each context points
 * back to its session, so closing a session frees its keys. Callers must set DLLName and options,
 * then call Open, then OpenSession, before Add or Remove. Close closes every session and unloads
 * the module. Slot events from a monitoring thread and session notifications from the module are
 * passed on to the public events.
 */
using System;
using System.IO;
using SBSSHUtils;
using SBSSHKeyStorage;
using SBSSHCommon;
using SBSSHConstants;
using SBConstants;
using SBStrUtils;
using SBX509;
using SBUtils;
using SBRDN;
using SBBlowfish;
using SBTypes;
using SBCustomCrypto;
using SBRandom;
using SBRC4;
using SBRC2;
using SBTwofish;
using SBPKCS11;
using SBPKCS11Base;
using SBPublicKeyCrypto;
using SBDSA;
using SBECC;
using SBAES;
using SBHashFunction;
using SBASN1Tree;
using SBPKCS8;
using SBASN1;
using SBPKCS7;
using SBCryptoProv;
using SBThreading;
using SBCryptoProvPKCS11;
using SBCryptoProvUtils;
using SBPEM;

namespace SBSSHPKCS11KeyStorage
{
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElSSHPKCS11KeyStorage : SBSSHKeyStorage.TElSSHCustomKeyStorage
	{
		private const int LicenseProductID = 5;
		
		private const int LicensePackageSSHStorages = 1;
		
		/// <summary>
		/// Option* values are bit flags combined in PKCS11Options and tested with a bitwise AND,
		/// e.g. a value of 2 or 256 enables companion public keys and application locking.
		/// </summary>
		private const int OptionReadOnlyFirst = 1;
		
		private const int OptionCreateCompanionPublicKey = 2;
		
		private const int OptionOSThread = 4;
		
		private const int OptionAutolocateProviderPath = 16;
		
		private const int OptionSubscribeNotification = 64;
		
		private const int OptionOSLockingOK = 256;
		
		private const int OptionBlacklistDisabled = 512;
		
		/// <summary>
		/// The notification constants translate the module's session callback: the surrender event
		/// becomes flag 1, every other event becomes flag 0, and 1 is returned to request an abort.
		/// </summary>
		private const uint SurrenderEvent = 0;
		
		private const uint SurrenderNotificationFlag = 1;
		
		private const uint OtherNotificationFlag = 0;
		
		private const uint AbortNotificationResult = 1;
		
		/// <summary>
		/// KeyType* values go to TElPublicKeyCryptoFactory.CreateKeyInstance; KeyTypeUnknown marks
		/// token objects that get no context. SSHAlgorithm* values go to IntSetAlgorithm.
		/// </summary>
		private const int KeyTypeUnknown = 32767;
		
		private const int KeyTypeRSA = 29697;
		
		private const int KeyTypeDSA = 29698;
		
		private const int SSHAlgorithmRSA = 0;
		
		private const int SSHAlgorithmDSA = 1;
		
		private const int SSHAlgorithmUnknown = 65535;
		
		/// <summary>
		/// Set by OpenChecked and reset to null by Close.
		/// </summary>
		protected internal SBPKCS11Base.TElPKCS11Module FModule;
		
		/// <summary>
		/// Filled with 16 random bytes in the constructor.
		/// </summary>
		protected internal byte[] FUniqueID;
		
		protected internal bool FOpened;
		
		protected internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
		
		protected internal bool FTrySingleThreadedMode;
		
		protected internal SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode FSlotEventMonitoringMode;
		
		/// <summary>
		/// Delay handed to the monitoring thread when it is created; later changes reach only
		/// threads started afterwards.
		/// </summary>
		protected internal int FSlotEventMonitoringDelay;
		
		protected internal SBThreading.TElThread FMonitoringThread;
		
		protected internal bool FSynchronizeGUI;
		
		/// <summary>
		/// Defaults to OptionCreateCompanionPublicKey only.
		/// </summary>
		protected internal int FPKCS11Options;
		
		protected internal SBPKCS11Base.TSBPKCS11TokenAccessMode FTokenAccessMode;
		
		protected internal string FDLLName;

		public event SBPKCS11Base.TElPKCSSlotEventEvent OnSlotEvent
		{
			add
			{
				FOnSlotEvent = (SBPKCS11Base.TElPKCSSlotEventEvent) Delegate.Combine(FOnSlotEvent, value);
			}
			remove
			{
				FOnSlotEvent = (SBPKCS11Base.TElPKCSSlotEventEvent) Delegate.Remove(FOnSlotEvent, value);
			}
		}
		
		protected internal SBPKCS11Base.TElPKCSSlotEventEvent FOnSlotEvent;

		public event SBPKCS11Base.TElPKCSNotifyEvent OnNotification
		{
			add
			{
				FOnNotification = (SBPKCS11Base.TElPKCSNotifyEvent) Delegate.Combine(FOnNotification, value);
			}
			remove
			{
				FOnNotification = (SBPKCS11Base.TElPKCSNotifyEvent) Delegate.Remove(FOnNotification, value);
			}
		}
		
		protected internal SBPKCS11Base.TElPKCSNotifyEvent FOnNotification;
		
		/// <summary>
		/// Sessions opened through OpenSession. Every SessionIndex argument is a position in this
		/// list, so indices above a closed session shift down by one.
		/// </summary>
		protected internal System.Collections.ArrayList FSessionList;
		
		/// <summary>
		/// TElPKCS11SSHKey contexts. Count, GetKeys, Remove and IndexOf all index into this list,
		/// and each entry's FSession names the session that owns it.
		/// </summary>
		protected internal System.Collections.ArrayList FKeyCtxList;
		
		/// <summary>
		/// Incremented in OpenSession and decremented in CloseSession's finally, so it drops even
		/// when the module fails to close the session.
		/// </summary>
		protected internal int FSessionCount;
		
		/// <summary>
		/// Consumer registered with each opened session's slot; FOwner links it back to this
		/// storage.
		/// </summary>
		protected internal TElSSHPKCS11ConsumerKeyStorage FPKCS11Consumer;
		
		protected internal SBPKCS11Base.TElPKCS11NSSParams FNSSParams;
		
		/// <summary>
		/// The three platform sizes are passed to LoadModule and so only take effect at the next
		/// Open.
		/// </summary>
		protected internal int FPlatformPointerSize;
		
		protected internal int FPlatformLongIntSize;
		
		protected internal int FPlatformAlignment;
		
		protected internal override int GetCount()
		{
			return FKeyCtxList.Count;
		}

		/// <summary>
		/// A changed name closes an open storage, so the next Open loads the new library. Setting
		/// the same name does nothing.
		/// </summary>
		protected internal void SetDLLName(string S)
		{
			if (FDLLName != S)
			{
				if (FOpened)
				{
					Close();
				}
				FDLLName = S;
			}
		}

		/// <summary>
		/// Monitoring counts as on in both the nonblocking and the blocking mode.
		/// </summary>
		protected internal bool GetMonitorSlotEvents()
		{
			return FSlotEventMonitoringMode == SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmNonblocking || FSlotEventMonitoringMode == SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmBlocking;
		}

		/// <summary>
		/// Turning monitoring on chooses the nonblocking mode. If blocking mode is already active,
		/// setting true changes nothing because monitoring already reports as on.
		/// </summary>
		protected internal void SetMonitorSlotEvents(bool Value)
		{
			if (Value != GetMonitorSlotEvents())
			{
				if (Value)
				{
					SetSlotEventMonitoringMode(SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmNonblocking);
				}
				else
				{
					SetSlotEventMonitoringMode(SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmDisabled);
				}
			}
		}

		/// <summary>
		/// While closed the mode is only stored and OpenChecked starts the thread later. While open
		/// the thread is restarted in the new mode before the field is updated.
		/// </summary>
		protected internal void SetSlotEventMonitoringMode(SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode Value)
		{
			if (Value != FSlotEventMonitoringMode)
			{
				if (!FOpened)
				{
					FSlotEventMonitoringMode = Value;
				}
				else
				{
					StartMonitoringThread(Value);
					FSlotEventMonitoringMode = Value;
				}
			}
		}

		protected internal void SetCryptoProvider(SBCryptoProv.TElCustomCryptoProvider Value)
		{
			FCryptoProvider = Value;
		}

		protected internal void StartMonitoringThread(SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode Mode)
		{
			// Any running thread is stopped first, so at most one monitoring thread exists.
			if (FMonitoringThread != null)
			{
				StopMonitoringThread();
			}
			if (Mode == SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmDisabled)
			{
				return;
			}
			bool UseBlockingMode = Mode == SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmBlocking;
			// The thread frees itself when it terminates. Its slot events are routed to
			// HandleSlotEvent, and Resume starts it.
			FMonitoringThread = new SBPKCS11Base.TElSlotEventMonitoringThread(FModule, FSynchronizeGUI, UseBlockingMode, FSlotEventMonitoringDelay);
			FMonitoringThread.FreeOnTerminate = true;
			((SBPKCS11Base.TElSlotEventMonitoringThread) FMonitoringThread).OnSlotEvent += new SBPKCS11Base.TElSlotEventMonitoringThreadEvent(HandleSlotEvent);
			FMonitoringThread.Resume();
		}

		protected internal void StopMonitoringThread()
		{
			if (FMonitoringThread != null)
			{
				// Terminate only signals the thread; WaitFor blocks until it has exited, and the
				// reference is dropped afterwards.
				FMonitoringThread.Terminate();
				FMonitoringThread.WaitFor();
				FMonitoringThread = null;
			}
		}

		protected internal void HandleSlotEvent(object Sender, uint SlotID)
		{
			// Linear search that turns the module's slot ID into its slot object. With 3 slots,
			// stop becomes 3 after the increment and indices 0, 1 and 2 are visited. With 0 slots
			// stop is -1 and the loop is skipped.
			int SlotIndex = 0;
			SBPKCS11Base.TElPKCS11SlotInfo Slot = null;
			int stop = FModule.SlotCount - 1;
			SlotIndex = 0;
			if (SlotIndex <= stop)
			{
				stop++;
				do
				{
					if (FModule.get_Slot(SlotIndex).SlotID == SlotID)
					{
						Slot = FModule.get_Slot(SlotIndex);
						break;
					}
					SlotIndex++;
				}
				while (!(SlotIndex == stop));
			}
			// Events for slot IDs that match no slot, or arriving with no handler attached, are
			// dropped.
			if (Slot != null && FOnSlotEvent != null)
			{
				FOnSlotEvent(this, Slot);
			}
		}

		/// <summary>
		/// An explicitly assigned provider wins; otherwise the shared global PKCS#11 provider is
		/// used.
		/// </summary>
		protected internal SBCryptoProv.TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider result;
			if (FCryptoProvider != null)
			{
				result = FCryptoProvider;
			}
			else
			{
				result = SBCryptoProvPKCS11.__Global.PKCS11CryptoProvider();
			}
			return result;
		}

		protected internal void RefreshObjectList(int SessionIndex)
		{
			if (!FOpened)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "PKCS#11 storage is not opened");
			}
			if (SessionIndex < 0 || SessionIndex > FSessionList.Count - 1)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "Index out of bounds");
			}
			// The cached object instances are cleared before re-enumerating, so RefreshKeyContexts
			// builds contexts from the token's current objects.
			SBPKCS11Base.TElPKCS11SessionInfo SI = (SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SessionIndex];
			SI.ClearObjectInstances();
			SI.RefreshObjectList();
			RefreshKeyContexts(SI);
		}

		protected internal void RefreshKeyContexts(SBPKCS11Base.TElPKCS11SessionInfo SessionInfo)
		{
			// Index i advances only when nothing was removed, because RemoveAt shifts the next
			// entry into slot i. Contexts of other sessions are left untouched.
			int i = 0;
			TElPKCS11SSHKey Key = default;
			while (i < FKeyCtxList.Count)
			{
				if (((TElPKCS11SSHKey) FKeyCtxList[i]).FSession == SessionInfo)
				{
					Key = (TElPKCS11SSHKey) FKeyCtxList[i];
					FKeyCtxList.RemoveAt(i);
					{
						object localVar = Key;
						SBUtils.__Global.FreeAndNil(ref localVar);
						Key = (TElPKCS11SSHKey) localVar;
					}
				}
				else
				{
					i++;
				}
			}
			int stop = SessionInfo.ObjectCount - 1;
			i = 0;
			if (i <= stop)
			{
				stop++;
				do
				{
					// Each key object is offered to AddKeyContext. A failure is rethrown only if
					// DefaultExceptionHandler returns true; otherwise that object is skipped and
					// the scan goes on.
					if (SessionInfo[i] is SBPKCS11Base.TElPKCS11KeyObject)
					{
						try
						{
							AddKeyContext(SessionInfo, SessionInfo[i]);
						}
						catch (Exception E)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(E))
							{
								throw;
							}
						}
					}
					i++;
				}
				while (!(i == stop));
			}
		}

		/// <summary>
		/// Callback from the module. The session is found by handle, and an unknown handle returns
		/// 0 without raising the event. For example, a surrender event on a known session reaches
		/// the handler with flag 1, and the method returns 1 only if the handler set
		/// AbortOperation.
		/// </summary>
		protected internal uint HandleNotification(uint hSession, uint aEvent)
		{
			bool AbortOperation = false;
			uint Flag = default;
			int SI = 0;
			SBPKCS11Base.TElPKCS11SessionInfo SessionInfo = null;
			uint result = 0;
			SessionInfo = null;
			int stop = FSessionList.Count - 1;
			SI = 0;
			if (SI <= stop)
			{
				stop++;
				do
				{
					if (hSession == ((SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SI]).Handle)
					{
						SessionInfo = (SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SI];
						break;
					}
					SI++;
				}
				while (!(SI == stop));
			}
			if (SessionInfo != null)
			{
				switch (aEvent)
				{
					case SurrenderEvent:
						Flag = SurrenderNotificationFlag;
						break;
					default:
						Flag = OtherNotificationFlag;
						break;
				}
				AbortOperation = false;
				DoNotification(SessionInfo, Flag, ref AbortOperation);
				if (AbortOperation)
				{
					result = AbortNotificationResult;
				}
			}
			return result;
		}

		/// <summary>
		/// Virtual hook; the default raises OnNotification, and a subclass can override it to
		/// decide AbortOperation itself.
		/// </summary>
		protected internal virtual void DoNotification(SBPKCS11Base.TElPKCS11SessionInfo SessionInfo, uint NotificationFlag, ref bool AbortOperation)
		{
			if (FOnNotification != null)
			{
				FOnNotification(this, SessionInfo, NotificationFlag, ref AbortOperation);
			}
		}

		/// <summary>
		/// A null session clears every context. Each context is freed before being removed, and i
		/// stays put after a removal because the list shifts.
		/// </summary>
		protected internal void ClearKeys(SBPKCS11Base.TElPKCS11SessionInfo Session)
		{
			FSharedResource.WaitToWrite();
			try
			{
				int i = 0;
				while (i < FKeyCtxList.Count)
				{
					if (Session != null ? ((TElPKCS11SSHKey) FKeyCtxList[i]).FSession == Session : true)
					{
						((SBUtils.TSBDisposableBase) FKeyCtxList[i]).Free();
						FKeyCtxList.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Public and private objects sharing a KeyID within one session are merged into a single
		/// context. Returns that context's index, or -1 for an object that is not a public or
		/// private key or has an unknown key type. For example, a private key with ID A creates
		/// context n with IsPrivate set and FPrivHandle filled. A later public key with ID A finds
		/// n, adds the public handle property and FPubHandle, and returns n.
		/// </summary>
		protected internal int AddKeyContext(SBPKCS11Base.TElPKCS11SessionInfo SessionInfo, SBPKCS11Base.TElPKCS11Object Obj)
		{
			TElPKCS11SSHKey Key = default;
			SBPublicKeyCrypto.TElPublicKeyMaterial Material = default;
			int KeyType = 0;
			SBPublicKeyCrypto.TElPublicKeyCryptoFactory PKF = default;
			byte[] KeyID = null;
			int idx = 0;
			bool IsPrivate = default;
			int result = -1;
			try
			{
				uint PubHandle = default;
				uint PrivHandle = default;
				try
				{
					PubHandle = 0;
					PrivHandle = 0;
					Key = null;
					if (Obj is SBPKCS11Base.TElPKCS11PublicKeyObject)
					{
						KeyID = ((SBPKCS11Base.TElPKCS11KeyObject) ((SBPKCS11Base.TElPKCS11PublicKeyObject) Obj)).KeyID;
						PubHandle = Obj.Handle;
					}
					else
					{
						if (Obj is SBPKCS11Base.TElPKCS11PrivateKeyObject)
						{
							KeyID = ((SBPKCS11Base.TElPKCS11KeyObject) ((SBPKCS11Base.TElPKCS11PrivateKeyObject) Obj)).KeyID;
							PrivHandle = Obj.Handle;
						}
						else
						{
							// Early returns still run the finally block that releases KeyID.
							return result;
						}
					}
					// Matches by KeyID content among the contexts of the same session only, so
					// objects with equal IDs in different sessions keep separate contexts.
					int stop = Count - 1;
					idx = 0;
					if (idx <= stop)
					{
						stop++;
						do
						{
							if (((TElPKCS11SSHKey) GetKeys(idx)).FSession == SessionInfo && SBUtils.__Global.CompareContent(((TElPKCS11SSHKey) GetKeys(idx)).FKeyID, KeyID))
							{
								Key = (TElPKCS11SSHKey) GetKeys(idx);
								result = idx;
								break;
							}
							idx++;
						}
						while (!(idx == stop));
					}
					// No matching context exists yet, so a new key material and context are built.
					if (Key == null)
					{
						KeyType = ((SBPKCS11Base.TElPKCS11KeyObject) Obj).KeyType switch { 0 => KeyTypeRSA, 1 => KeyTypeDSA, _ => KeyTypeUnknown }; // CKK_RSA, CKK_DSA
						IsPrivate = false;
						if (KeyType != KeyTypeUnknown)
						{
							// The factory is needed only to create the material instance and is
							// freed at once.
							PKF = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory(SessionInfo.CryptoProvider);
							try
							{
								Material = PKF.CreateKeyInstance(KeyType);
							}
							finally
							{
								object localVar = PKF;
								SBUtils.__Global.FreeAndNil(ref localVar);
								PKF = (SBPublicKeyCrypto.TElPublicKeyCryptoFactory) localVar;
							}
							try
							{
								// The key handle property is set to the object's own handle
								// whatever its kind; a public key object also gets the public
								// handle property.
								Material.CryptoKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(Obj.Handle));
								if (Obj is SBPKCS11Base.TElPKCS11PublicKeyObject)
								{
									Material.CryptoKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PUBKEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(Obj.Handle));
								}
								else
								{
									if (Obj is SBPKCS11Base.TElPKCS11PrivateKeyObject)
									{
										IsPrivate = true;
									}
								}
							}
							catch (Exception)
							{
								// If setting a property fails, the new material is freed before
								// rethrowing, so it does not outlive the failed call.
								object localVar = Material;
								SBUtils.__Global.FreeAndNil(ref localVar);
								Material = (SBPublicKeyCrypto.TElPublicKeyMaterial) localVar;
								throw;
							}
							Key = new TElPKCS11SSHKey();
							Key.FSession = SessionInfo;
							Key.FKeyID = KeyID;
							Key.IntSetKeyMaterial(Material);
							Key.IntSetIsPrivate(IsPrivate);
							// Only RSA and DSA reach this point, since unknown types returned
							// earlier; the final branch just maps any other value.
							if (KeyType == KeyTypeRSA)
							{
								Key.IntSetAlgorithm(SSHAlgorithmRSA);
							}
							else if (KeyType == KeyTypeDSA)
							{
								Key.IntSetAlgorithm(SSHAlgorithmDSA);
							}
							else
							{
								Key.IntSetAlgorithm(SSHAlgorithmUnknown);
							}
							if (PubHandle != 0)
							{
								Key.FPubHandle = PubHandle;
							}
							if (PrivHandle != 0)
							{
								Key.FPrivHandle = PrivHandle;
							}
							// Update runs only after material, flags and handles are set; the
							// context is added to FKeyCtxList only after that.
							Key.Update();
							result = FKeyCtxList.Add(Key);
						}
						else
						{
							return result;
						}
					}
					else
					{
						// The context exists, so only the new object's handle and, for a private
						// object, the private flag are added to it.
						if (Obj is SBPKCS11Base.TElPKCS11PublicKeyObject)
						{
							Key.KeyMaterial.CryptoKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PUBKEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(Obj.Handle));
						}
						else
						{
							if (Obj is SBPKCS11Base.TElPKCS11PrivateKeyObject)
							{
								Key.KeyMaterial.CryptoKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(Obj.Handle));
								Key.IntSetIsPrivate(true);
							}
						}
						if (PubHandle != 0)
						{
							Key.FPubHandle = PubHandle;
						}
						if (PrivHandle != 0)
						{
							Key.FPrivHandle = PrivHandle;
						}
						Key.Update();
					}
				}
				catch (Exception E)
				{
					// If the handler swallows the error, the method returns whatever result held:
					// -1, or the matched index.
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					{
						throw;
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref KeyID);
			}
			return result;
		}

		/// <summary>
		/// Imports a key pair into the token through the session's provider and returns the index
		/// of the resulting context, or -1. The attribute set makes the object persistent and
		/// private. It adds the label and ID only when they are non-empty, marks the key sensitive
		/// when it is not exportable, and asks for a companion public object when
		/// OptionCreateCompanionPublicKey is set.
		/// </summary>
		protected internal int AddAsymmetricKeyPair(int SessionIndex, SBCustomCrypto.TElKeyMaterial KeyMaterial, byte[] KeyLabel, byte[] KeyID, bool Exportable)
		{
			SBCryptoProv.TElCPParameters CK = default;
			byte[] P = null;
			byte[] G = null;
			SBPKCS11Base.TElPKCS11SessionInfo SessionInfo = default;
			SBCryptoProv.TElCustomCryptoKey IK = default;
			int Size = 0;
			byte[] Secret = null;
			byte[] Buffer = default;
			int Handle = default;
			int result = default;
			try
			{
				result = -1;
				CK = new SBCryptoProv.TElCPParameters();
				try
				{
					CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PERSISTENT, SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
					if (KeyLabel != null && KeyLabel.Length > 0)
					{
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_LABEL, KeyLabel, 0);
					}
					if (KeyID != null && KeyID.Length > 0)
					{
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_ID, KeyID, 0);
					}
					CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SENSITIVE, SBCryptoProvUtils.__Global.GetBufferFromBool(!Exportable), 0);
					CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PRIVATE, SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
					CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_CREATE_PUBLIC, SBCryptoProvUtils.__Global.GetBufferFromBool((OptionCreateCompanionPublicKey & PKCS11Options) == OptionCreateCompanionPublicKey), 0);
					// Diffie-Hellman material also needs its domain parameters P and G passed as
					// attributes.
					if (KeyMaterial is SBPublicKeyCrypto.TElDHKeyMaterial)
					{
						P = ((SBPublicKeyCrypto.TElDHKeyMaterial) KeyMaterial).P;
						G = ((SBPublicKeyCrypto.TElDHKeyMaterial) KeyMaterial).G;
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_DH_P, P, 0);
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_DH_G, G, 0);
					}
					// SessionIndex is not range-checked here; AddChecked validates it before
					// calling.
					SessionInfo = (SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SessionIndex];
					// Two-call sizing: the first SaveSecret call with Size 0 reports the needed
					// length, the buffer is sized to it, and the second call fills it. The final
					// SetLength trims the buffer to the bytes actually written.
					Size = 0;
					((SBPublicKeyCrypto.TElPublicKeyMaterial) KeyMaterial).SaveSecret(ref Secret, 0, ref Size);
					SBUtils.__Global.SetLength(ref Secret, Size);
					((SBPublicKeyCrypto.TElPublicKeyMaterial) KeyMaterial).SaveSecret(ref Secret, 0, ref Size);
					SBUtils.__Global.SetLength(ref Secret, Size);
					IK = SessionInfo.CryptoProvider.CreateKey(KeyMaterial.CryptoKey.Algorithm, 0, null);
					try
					{
						IK.ImportSecret(Secret, 0, Size, CK);
						// After the import, the private and public handles created on the token
						// are read back. Each nonzero handle gets a context, and a nonzero public
						// handle's result overwrites the private one's. When both objects share an
						// ID, AddKeyContext merges them into one context.
						Buffer = IK.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBUtils.__Global.EmptyArray());
						Handle = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Buffer, 0);
						if (Handle != 0)
						{
							result = AddKeyContext(SessionInfo, SessionInfo.GetObjectByHandle((uint) Handle));
						}
						Buffer = IK.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PUBKEY_HANDLE, SBUtils.__Global.EmptyArray());
						Handle = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Buffer, 0);
						if (Handle != 0)
						{
							result = AddKeyContext(SessionInfo, SessionInfo.GetObjectByHandle((uint) Handle));
						}
					}
					finally
					{
						// The temporary provider key is released whether or not the import
						// succeeded.
						SessionInfo.CryptoProvider.ReleaseKey(ref IK);
					}
				}
				finally
				{
					object localVar = CK;
					SBUtils.__Global.FreeAndNil(ref localVar);
					CK = (SBCryptoProv.TElCPParameters) localVar;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref P);
				SBUtils.__Global.ReleaseArray(ref G);
				SBUtils.__Global.ReleaseArray(ref Secret);
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
			return result;
		}

		/// <summary>
		/// Same flow as AddAsymmetricKeyPair, but it serializes and imports only the public part.
		/// It sets only the persistent, label, ID and DH attributes, so Exportable has no effect
		/// here.
		/// </summary>
		protected internal int AddAsymmetricPublicKey(int SessionIndex, SBCustomCrypto.TElKeyMaterial KeyMaterial, byte[] KeyLabel, byte[] KeyID, bool Exportable)
		{
			SBCryptoProv.TElCPParameters CK = default;
			byte[] P = null;
			byte[] G = null;
			SBPKCS11Base.TElPKCS11SessionInfo SessionInfo = default;
			SBCryptoProv.TElCustomCryptoKey IK = default;
			int Size = 0;
			byte[] Secret = null;
			byte[] Buffer = default;
			int Handle = default;
			int result = default;
			try
			{
				result = -1;
				CK = new SBCryptoProv.TElCPParameters();
				try
				{
					CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PERSISTENT, SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
					if (KeyLabel != null && KeyLabel.Length > 0)
					{
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_LABEL, KeyLabel, 0);
					}
					if (KeyID != null && KeyID.Length > 0)
					{
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_ID, KeyID, 0);
					}
					if (KeyMaterial is SBPublicKeyCrypto.TElDHKeyMaterial)
					{
						P = ((SBPublicKeyCrypto.TElDHKeyMaterial) KeyMaterial).P;
						G = ((SBPublicKeyCrypto.TElDHKeyMaterial) KeyMaterial).G;
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_DH_P, P, 0);
						CK.Add(SBCryptoProv.__Global.SB_KEYPROP_DH_G, G, 0);
					}
					SessionInfo = (SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SessionIndex];
					Size = 0;
					((SBPublicKeyCrypto.TElPublicKeyMaterial) KeyMaterial).SavePublic(ref Secret, 0, ref Size);
					SBUtils.__Global.SetLength(ref Secret, Size);
					((SBPublicKeyCrypto.TElPublicKeyMaterial) KeyMaterial).SavePublic(ref Secret, 0, ref Size);
					SBUtils.__Global.SetLength(ref Secret, Size);
					IK = SessionInfo.CryptoProvider.CreateKey(KeyMaterial.CryptoKey.Algorithm, 0, null);
					try
					{
						IK.ImportPublic(Secret, 0, Size, CK);
						Buffer = IK.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBUtils.__Global.EmptyArray());
						Handle = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Buffer, 0);
						if (Handle != 0)
						{
							result = AddKeyContext(SessionInfo, SessionInfo.GetObjectByHandle((uint) Handle));
						}
						Buffer = IK.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_PUBKEY_HANDLE, SBUtils.__Global.EmptyArray());
						Handle = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Buffer, 0);
						if (Handle != 0)
						{
							result = AddKeyContext(SessionInfo, SessionInfo.GetObjectByHandle((uint) Handle));
						}
					}
					finally
					{
						SessionInfo.CryptoProvider.ReleaseKey(ref IK);
					}
				}
				finally
				{
					object localVar = CK;
					SBUtils.__Global.FreeAndNil(ref localVar);
					CK = (SBCryptoProv.TElCPParameters) localVar;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref P);
				SBUtils.__Global.ReleaseArray(ref G);
				SBUtils.__Global.ReleaseArray(ref Secret);
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
			return result;
		}
		
		protected internal override SBSSHKeyStorage.TElSSHKey GetKeys(int Index)
		{
			return FKeyCtxList[Index] as SBSSHKeyStorage.TElSSHKey;
		}
		
		/// <summary>
		/// Defaults: single-threaded mode tried first, monitoring disabled with a 1000 ms delay,
		/// GUI synchronisation on, companion public keys on, local token access, and the process's
		/// own pointer size.
		/// </summary>
		public TElSSHPKCS11KeyStorage() : base()
		{
			FTrySingleThreadedMode = true;
			FSessionList = new System.Collections.ArrayList();
			FKeyCtxList = new System.Collections.ArrayList();
			FSlotEventMonitoringMode = SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode.smmDisabled;
			FSlotEventMonitoringDelay = 1000;
			FSynchronizeGUI = true;
			FPKCS11Options = OptionCreateCompanionPublicKey;
			FTokenAccessMode = SBPKCS11Base.TSBPKCS11TokenAccessMode.tamLocal;
			FPKCS11Consumer = new TElSSHPKCS11ConsumerKeyStorage();
			FPKCS11Consumer.FOwner = this;
			SBUtils.__Global.SetLength(ref FUniqueID, 16);
			SBRandom.__Global.SBRndGenerate(ref FUniqueID, FUniqueID != null ? FUniqueID.Length : 0);
			FNSSParams = new SBPKCS11Base.TElPKCS11NSSParams();
			FPlatformAlignment = 1;
			FPlatformPointerSize = IntPtr.Size;
			FPlatformLongIntSize = 4;
		}
		
		/// <summary>
		/// The thread is stopped before Close, and Close closes sessions and unloads the module
		/// before the lists are freed, because both steps read those lists.
		/// </summary>
		public override void Destroy()
		{
			StopMonitoringThread();
			Close();
			{
				object localVar = FSessionList;
				SBUtils.__Global.FreeAndNil(ref localVar);
				FSessionList = (System.Collections.ArrayList) localVar;
			}
			{
				object localVar = FKeyCtxList;
				SBUtils.__Global.FreeAndNil(ref localVar);
				FKeyCtxList = (System.Collections.ArrayList) localVar;
			}
			{
				object localVar = FNSSParams;
				SBUtils.__Global.FreeAndNil(ref localVar);
				FNSSParams = (SBPKCS11Base.TElPKCS11NSSParams) localVar;
			}
			base.Destroy();
		}
		
		/// <summary>
		/// Licence check first; the actual loading is done in OpenChecked.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey(LicenseProductID);
			if (!SBUtils.__Global.SwSPackageIncluded(LicensePackageSSHStorages))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			OpenChecked();
		}

		/// <summary>
		/// Open past its licence checks.
		/// </summary>
		internal void OpenChecked()
		{
			// Calling it on an open storage does nothing.
			if (FOpened)
			{
				return;
			}
			// A null or empty library name is rejected before anything is loaded.
			if ((FDLLName != null ? FDLLName.Length : 0) == 0)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError("No PKCS#11 provider DLL has been specified");
			}
			// With OptionOSLockingOK set the module is told to use application locks; otherwise no
			// locking is requested.
			SBPKCS11Base.TSBPKCS11ProcAccess Access;
			if ((PKCS11Options & OptionOSLockingOK) == OptionOSLockingOK)
			{
				Access = SBPKCS11Base.TSBPKCS11ProcAccess.paAppLocks;
			}
			else
			{
				Access = SBPKCS11Base.TSBPKCS11ProcAccess.paNoLocks;
			}
			// Each option bit becomes one LoadModule flag: read-only first, OS thread,
			// notification subscription and blacklist disabled. The NSS parameters and platform
			// sizes are passed as well.
			FModule = SBPKCS11Base.__Global.ModuleList.LoadModule(FDLLName, Access, FTrySingleThreadedMode, (OptionReadOnlyFirst & PKCS11Options) == OptionReadOnlyFirst, false, (OptionOSThread & PKCS11Options) == OptionOSThread, FNSSParams, (OptionSubscribeNotification & PKCS11Options) == OptionSubscribeNotification, FPlatformPointerSize, FPlatformLongIntSize, FPlatformAlignment, (OptionBlacklistDisabled & PKCS11Options) == OptionBlacklistDisabled);
			// The library path is also given to the provider as UTF-8 bytes.
			GetSuitableCryptoProvider().SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH, SBStrUtils.__Global.StrToUTF8(FDLLName));
			// Monitoring starts only once the module is loaded, and FOpened is set last, so a
			// failure in LoadModule leaves the storage closed.
			StartMonitoringThread(FSlotEventMonitoringMode);
			FOpened = true;
		}
		
		public void Close()
		{
			if (FOpened)
			{
				// The monitoring thread stops before the sessions close. Errors while closing
				// sessions go to DefaultExceptionHandler, and the module is still unloaded if the
				// handler swallows them.
				StopMonitoringThread();
				try
				{
					if (FSessionCount > 0)
					{
						CloseAllSessions(null);
					}
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
					{
						throw;
					}
				}
				SBPKCS11Base.__Global.ModuleList.UnloadModule(FModule);
				FModule = null;
				FOpened = false;
			}
		}
		
		public SBPKCS11Base.TElPKCS11SessionInfo OpenSession(int SlotIndex, bool ReadOnly)
		{
			if (!FOpened)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "PKCS#11 storage is not opened");
			}
			// The last argument is true unless OptionAutolocateProviderPath is set.
			SBPKCS11Base.TElPKCS11SessionInfo Result = FModule.OpenSessionEx(SlotIndex, ReadOnly, FPKCS11Consumer, (OptionAutolocateProviderPath & FPKCS11Options) == 0);
			if (Result != null)
			{
				// Each session gets its own clone of the provider, bound to the session handle, so
				// keys created through it refer to this session.
				FSessionList.Add(Result);
				FSessionCount++;
				Result.Slot.AddConsumer(FPKCS11Consumer);
				Result.CryptoProvider = GetSuitableCryptoProvider().Clone();
				Result.CryptoProvider.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SESSION_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(Result.Handle));
			}
			try
			{
				// Loading the session's objects right away makes its keys visible through Count
				// and GetKeys as soon as OpenSession returns.
				RefreshObjectList(FSessionList.IndexOf(Result));
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
				{
					throw;
				}
			}
			return Result;
		}
		
		public void CloseSession(int SessionIndex)
		{
			if (!FOpened)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "PKCS#11 storage is not opened");
			}
			if (SessionIndex < 0 || SessionIndex > FSessionList.Count - 1)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "Index out of bounds");
			}
			// The order matters: the slot consumer is detached and the session's key contexts are
			// freed before the module closes the session handle they refer to.
			FSharedResource.WaitToWrite();
			try
			{
				SBPKCS11Base.TElPKCS11SessionInfo Session = (SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SessionIndex];
				Session.Slot.RemoveConsumer(FPKCS11Consumer);
				ClearKeys(Session);
				FSessionList.Remove(Session);
				try
				{
					FModule.CloseSession(Session);
				}
				finally
				{
					FSessionCount--;
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// A null slot closes every session. SI does not advance after a close because CloseSession
		/// removes the entry and the next session moves into position SI.
		/// </summary>
		public void CloseAllSessions(SBPKCS11Base.TElPKCS11SlotInfo Slot)
		{
			int SI = 0;
			FSharedResource.WaitToWrite();
			try
			{
				while (SI < FSessionList.Count)
				{
					if (Slot != null ? ((SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SI]).Slot == Slot : true)
					{
						try
						{
							SBPKCS11Base.TElPKCS11SessionInfo SessionInfo = (SBPKCS11Base.TElPKCS11SessionInfo) FSessionList[SI];
							try
							{
								// A logout failure is handled separately, so the close is still
								// attempted.
								SessionInfo.Logout();
							}
							catch (Exception E)
							{
								if (SBUtils.__Global.DefaultExceptionHandler(E))
								{
									throw;
								}
							}
							CloseSession(SI);
						}
						catch (Exception E)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(E))
							{
								throw;
							}
						}
					}
					else
					{
						SI++;
					}
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// Writes to session 0, copies the private key when possible, makes it non-exportable, and
		/// uses the default label and ID.
		/// </summary>
		public override void Add(SBSSHKeyStorage.TElSSHKey Key)
		{
			Add(0, Key, true, false, SBUtils.__Global.EmptyArray(), SBUtils.__Global.EmptyArray());
		}
		
		/// <summary>
		/// Licence check first; the work is done in AddChecked.
		/// </summary>
		public void Add(int SessionIndex, SBSSHKeyStorage.TElSSHKey Key, bool CopyPrivateKey, bool Exportable, byte[] ID, byte[] KeyLabel)
		{
			SBUtils.__Global.CheckLicenseKey(LicenseProductID);
			if (!SBUtils.__Global.SwSPackageIncluded(LicensePackageSSHStorages))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			AddChecked(SessionIndex, Key, CopyPrivateKey, Exportable, ID, KeyLabel);
		}

		/// <summary>
		/// Add past its licence checks.
		/// </summary>
		internal void AddChecked(int SessionIndex, SBSSHKeyStorage.TElSSHKey Key, bool CopyPrivateKey, bool Exportable, byte[] ID, byte[] KeyLabel)
		{
			byte[] _KeyLabel = default;
			byte[] _ID = default;
			byte[] FPB = null;
			if (!FOpened)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "PKCS#11 storage is not opened");
			}
			if (SessionIndex < 0 || SessionIndex > FSessionList.Count - 1)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "Index out of bounds");
			}
			FSharedResource.WaitToWrite();
			try
			{
				// An empty label defaults to the key's comment in UTF-8.
				if ((KeyLabel != null ? KeyLabel.Length : 0) == 0)
				{
					_KeyLabel = SBStrUtils.__Global.StrToUTF8(Key.Comment);
				}
				else
				{
					_KeyLabel = KeyLabel;
				}
				// An empty ID defaults to bytes derived from the key's SHA-1 fingerprint, so the
				// same key gets the same ID each time it is added.
				if ((ID != null ? ID.Length : 0) == 0)
				{
					FPB = SBUtils.__Global.DigestToBinary160(Key.FingerprintSHA1);
					_ID = SBUtils.__Global.BytesOfString(SBUtils.__Global.BinaryToString(FPB));
				}
				else
				{
					_ID = ID;
				}
				// The full pair is written only when the caller asks for it and the key is both
				// private and extractable. Otherwise only the public part is written, and only if
				// OptionCreateCompanionPublicKey is set; when neither holds, nothing is written.
				if (CopyPrivateKey && Key.IsPrivate && Key.IsExtractable)
				{
					AddAsymmetricKeyPair(SessionIndex, Key.KeyMaterial, _KeyLabel, _ID, Exportable);
				}
				else
				{
					if ((PKCS11Options & OptionCreateCompanionPublicKey) == OptionCreateCompanionPublicKey)
					{
						AddAsymmetricPublicKey(SessionIndex, Key.KeyMaterial, _KeyLabel, _ID, Exportable);
					}
				}
			}
			finally
			{
				// The write lock is released before the temporary arrays are released.
				FSharedResource.Done();
				SBUtils.__Global.ReleaseArray(ref _KeyLabel);
				SBUtils.__Global.ReleaseArray(ref _ID);
				SBUtils.__Global.ReleaseArray(ref FPB);
			}
		}
		
		/// <summary>
		/// Deletes the token objects behind the context at Index, both private and public when
		/// present, then drops and disposes the context. This changes the token, not just the list.
		/// </summary>
		public override void Remove(int Index)
		{
			if (!FOpened)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "PKCS#11 storage is not opened");
			}
			if (Index < 0 || Index > FKeyCtxList.Count - 1)
			{
				throw new SBSSHKeyStorage.EElSSHKeyStorageError(88104, "Index out of bounds");
			}
			FSharedResource.WaitToWrite();
			try
			{
				TElPKCS11SSHKey Key = (TElPKCS11SSHKey) FKeyCtxList[Index];
				SBPKCS11Base.TElPKCS11SessionInfo Session = Key.FSession;
				if (Key.FPrivHandle != 0)
				{
					Session.RemoveObjectByHandle(Key.FPrivHandle);
				}
				if (Key.FPubHandle != 0)
				{
					Session.RemoveObjectByHandle(Key.FPubHandle);
				}
				FKeyCtxList.Remove(Key);
				Key.Dispose();
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// Each Remove(0) deletes token objects, so Clear empties the token's visible keys. It
		/// throws when the storage is closed and keys remain.
		/// </summary>
		public override void Clear()
		{
			while (Count > 0)
			{
				Remove(0);
			}
		}
		
		/// <summary>
		/// A match needs both the MD5 and the SHA-1 fingerprints to be equal; -1 is returned when
		/// no context matches.
		/// </summary>
		public override int IndexOf(SBSSHKeyStorage.TElSSHKey Key)
		{
			int idx = 0;
			byte[] FPA1 = default, FPA2 = default;
			byte[] FPB1 = null, FPB2 = null;
			int result = default;
			try
			{
				result = -1;
				FPA1 = SBUtils.__Global.DigestToBinary128(Key.FingerprintMD5);
				FPA2 = SBUtils.__Global.DigestToBinary160(Key.FingerprintSHA1);
				int stop = Count - 1;
				idx = 0;
				if (idx <= stop)
				{
					stop++;
					do
					{
						FPB1 = SBUtils.__Global.DigestToBinary128(GetKeys(idx).FingerprintMD5);
						FPB2 = SBUtils.__Global.DigestToBinary160(GetKeys(idx).FingerprintSHA1);
						if (SBUtils.__Global.CompareContent(FPA1, FPB1) && SBUtils.__Global.CompareContent(FPA2, FPB2))
						{
							result = idx;
							break;
						}
						idx++;
					}
					while (!(idx == stop));
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref FPA1);
				SBUtils.__Global.ReleaseArray(ref FPA2);
				SBUtils.__Global.ReleaseArray(ref FPB1);
				SBUtils.__Global.ReleaseArray(ref FPB2);
			}
			return result;
		}
		
		/// <summary>
		/// Loading from or saving to streams or files is unsupported and always throws.
		/// </summary>
		public override int LoadPublic(System.IO.Stream F, int Count = 0)
		{
			throw new SBSSHKeyStorage.EElSSHKeyStorageError("Component does not support serialization");
		}
		
		public override int LoadPublic(string Filename)
		{
			throw new SBSSHKeyStorage.EElSSHKeyStorageError("Component does not support serialization");
		}
		
		public override int SavePublic(System.IO.Stream F)
		{
			throw new SBSSHKeyStorage.EElSSHKeyStorageError("Component does not support serialization");
		}
		
		public override int SavePublic(string Filename)
		{
			throw new SBSSHKeyStorage.EElSSHKeyStorageError("Component does not support serialization");
		}
		
		/// <summary>
		/// Null until Open and again after Close.
		/// </summary>
		public SBPKCS11Base.TElPKCS11Module Module
		{
			get { return FModule; }
		}
		
		public bool Opened
		{
			get { return FOpened; }
		}
		
		/// <summary>
		/// Random per instance, set in the constructor.
		/// </summary>
		public byte[] UniqueID
		{
			get { return FUniqueID; }
		}
		
		public string DLLName
		{
			get { return FDLLName; }
			set
			{
				SetDLLName(value);
			}
		}
		
		/// <summary>
		/// Read only when Open loads the module.
		/// </summary>
		public bool TrySingleThreadedMode
		{
			get { return FTrySingleThreadedMode; }
			set { FTrySingleThreadedMode = value; }
		}
		
		public bool MonitorSlotEvents
		{
			get
			{
				return GetMonitorSlotEvents();
			}
			set
			{
				SetMonitorSlotEvents(value);
			}
		}
		
		public SBPKCS11Base.TSBPKCS11SlotEventMonitoringMode SlotEventMonitoringMode
		{
			get { return FSlotEventMonitoringMode; }
			set
			{
				SetSlotEventMonitoringMode(value);
			}
		}
		
		public int SlotEventMonitoringDelay
		{
			get { return FSlotEventMonitoringDelay; }
			set { FSlotEventMonitoringDelay = value; }
		}
		
		/// <summary>
		/// Passed to the monitoring thread when it is created.
		/// </summary>
		public bool SynchronizeGUI
		{
			get { return FSynchronizeGUI; }
			set { FSynchronizeGUI = value; }
		}
		
		/// <summary>
		/// Null means the global PKCS#11 provider. Each session takes its own clone at OpenSession
		/// time, so a later change does not affect sessions already open.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
			set
			{
				SetCryptoProvider(value);
			}
		}
		
		/// <summary>
		/// Bits are read at different times: loading flags in Open, autolocation in OpenSession,
		/// and the companion public key in Add and AddAsymmetricKeyPair.
		/// </summary>
		public int PKCS11Options
		{
			get { return FPKCS11Options; }
			set { FPKCS11Options = value; }
		}
		
		public SBPKCS11Base.TSBPKCS11TokenAccessMode TokenAccessMode
		{
			get { return FTokenAccessMode; }
			set { FTokenAccessMode = value; }
		}
		
		public SBPKCS11Base.TElPKCS11NSSParams NSSParams
		{
			get { return FNSSParams; }
		}
		
		public int PlatformPointerSize
		{
			get { return FPlatformPointerSize; }
			set { FPlatformPointerSize = value; }
		}
		
		public int PlatformLongIntSize
		{
			get { return FPlatformLongIntSize; }
			set { FPlatformLongIntSize = value; }
		}
		
		public int PlatformAlignment
		{
			get { return FPlatformAlignment; }
			set { FPlatformAlignment = value; }
		}
	}
}
