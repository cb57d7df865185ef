using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBPKCS11Common;
using SBConstants;
using SBSharedResource;
namespace SBPKCS11Base {
	public class EElPKCS11Error : ESecureBlackboxError {
		public EElPKCS11Error(string Message) : base(Message) {	}
		public EElPKCS11Error(string Message, int Code, int Fake = 0) : base(Message, Code, Fake) { }
	}
	
#if KEPT_OUT_REPEAT // a repeat of 061's TElPKCS11ModuleList, which is built
	public class TElPKCS11ModuleList : IDisposable {
		private bool FDisposed;
		internal ArrayList FList;
		internal SBSharedResource.TElSharedResource FRes;
		protected void Dispose(bool Disposing) {
			if (!FDisposed) {
				try {
					if (Disposing) {
						ClearList();
						object Obj = FList;
						SBUtils.__Global.FreeAndNil(ref Obj);
						this.FList = Obj as ArrayList;
						Obj = FRes;
						SBUtils.__Global.FreeAndNil(ref Obj);
						this.FRes = Obj as TElSharedResource;
					}
					this.FDisposed = true;
				}
				finally {}
			}
		}
		static TElPKCS11ModuleList() {
			__Global.PKCS11NotifyCallbackEvent = new TPKCS11NotifyCallback(__Global.PKCS11NotifyCallback);
		}
		
		protected internal int GetModuleCount() {
			return FList.Count;
		}
		
		protected internal void ClearList() {
			while (FList.Count > 0) {
				UnloadModule((TElPKCS11Module)FList[0]);
			}
		}
		
		protected internal TElPKCS11Module GetModules(int Index) {
			return (TElPKCS11Module)FList[Index];
		}
		
		public TElPKCS11ModuleList() : base() {
			FList = new ArrayList();
			FRes = new TElSharedResource();
			FDisposed = false;
		}

		public void Dispose() {
			Dispose(true);
		}
		
		public TElPKCS11Module LoadModule(string ModuleName, bool TrySingleThreadedMode = true) {
			IntPtr hLib = new IntPtr();
			int rv;
			TElPKCS11Module Result;
			TPKCS11Info Info = new TPKCS11Info();
			TElPKCS11SlotInfo SlotInfo;
			uint ulSlotCount;
			uint[] pSlotList;
			GCHandle hSlotList;

			FRes.WaitToWrite();
			try {
				int _6 = FList.Count - 1;
				rv = 0;
				if (rv <= _6) {
					_6++;
					do {
						if (String.Compare(((TElPKCS11Module)FList[rv]).Name, ModuleName, true) == 0) {
							Result = (TElPKCS11Module)FList[rv];
							int _7 = Result.SlotCount - 1;
							ulSlotCount = 0;
							if (ulSlotCount <= _7) {
								_7++;
								do {
									Result.get_Slot((int)(ulSlotCount)).Refresh();
									ulSlotCount++;
								}
								while( ulSlotCount != _7);
							}
							Result.UseCount = (int)(Result.UseCount + 1);
							return Result;
						}
						rv++;
					}
					while(rv != _6);
				}
			}
			finally { FRes.Done(); }
			rv = (int)(__Global.LoadExternalModule(ModuleName, ref hLib));
			if ((hLib == new IntPtr(0)) || (rv != 0)) {
				if (rv == -2) {
					throw new EElCertStorageError(Convert.ToString("PKCS#11 provider DLL could not be found or loaded"), Marshal.GetLastWin32Error(), 0);
				}
				else {
					throw new EElCertStorageError(Convert.ToString("PKCS#11 provider DLL function returned fatal error"), rv, 0);
				}
			}
			Result = new TElPKCS11Module();
			try {
				Result.FInit = true;
				Result.FHLib = hLib;
				__Global.C_GetInfo(Result.HLib, ref Info);
				Result.FProviderDescription = __Global.GetPKCS11String(Info.libraryDescription, 32);
				ulSlotCount = 0;
				pSlotList = null;
				__Global.PKCS11CheckError(4, __Global.C_GetSlotList(Result.HLib, 0, new IntPtr(0), ref ulSlotCount));
				if (ulSlotCount > 0) {
					SBUtils.__Global.SetLength(ref pSlotList, (int)(ulSlotCount));
					hSlotList = GCHandle.Alloc(pSlotList, GCHandleType.Pinned);
					try {
						__Global.PKCS11CheckError(4, __Global.C_GetSlotList(Result.HLib, 0, Marshal.UnsafeAddrOfPinnedArrayElement(pSlotList, 0), ref ulSlotCount));
					}
					finally { hSlotList.Free(); }
					int _8 = (int)(ulSlotCount - 1);
					rv = 0;
					if (rv <= _8) {
						_8++;
						do {
							SlotInfo = new TElPKCS11SlotInfo();
							Result.FSlotList.Add(SlotInfo);
							SlotInfo.FModule = Result;
							SlotInfo.FSlotID = pSlotList[rv];
							SlotInfo.Refresh();
							rv++;
						}
						while(rv != _8);
					}
				}
				Result.Name = ModuleName;
				Result.UseCount = 1;
				FRes.WaitToWrite();
				try {
					FList.Add(Result);
					if (FList.Count == 1) {
						__Global.PKCS11NotifyCallbackEventPin = GCHandle.Alloc(__Global.PKCS11NotifyCallbackEvent);
					}
				}
				finally { FRes.Done(); }
			}
			catch {
				Result.Dispose();
				throw;
			}
			return Result;
		}
		
		public void UnloadModule(TElPKCS11Module aModule) {
			FRes.WaitToWrite();
			try {
				aModule.UseCount = (int)(aModule.UseCount - 1);
				if (aModule.UseCount == 0) {
					if (aModule.FInit) {
						aModule.ReleaseSlots();
						__Global.C_Finalize(aModule.HLib, 0);
						aModule.FInit = false;
					}
					IntPtr hLib = aModule.HLib;
					FList.Remove(aModule);
					object Obj = aModule;
					SBUtils.__Global.FreeAndNil(ref Obj);
					aModule = Obj as TElPKCS11Module;
					__Global.UnloadExternalModule(hLib);
					if (FList.Count == 0) {
						__Global.PKCS11NotifyCallbackEventPin.Free();
					}
				}
			}
			finally { FRes.Done(); }
		}
		
		public int ModuleCount {
			get {
				return GetModuleCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Modules")]
		public TElPKCS11Module this[int Index] {
			get {
				return GetModules(Index);
			}
		}
	}
	
#endif

	public class TElPKCS11Module : IDisposable {
		internal long FHLib;
		internal int UseCount;
		internal string Name;
		internal bool FInit;
		internal ArrayList FSessionList;
		internal ArrayList FSlotList;
		internal byte[] FUniqueID;
		internal GCHandle gchSelf;
		private bool FDisposed;
		protected internal string FProviderDescription;
		protected internal TSBPKCS11ProcAccess FProcAccess;
		protected internal bool FAutoRefreshSlotInfo;
		protected internal bool FNoImplicitSlotInfoUpdates;
		protected internal bool FOnDemandMode;
		/// <summary>
		/// The widths the module's records are laid out with; the loader reports them.
		/// </summary>
		public int PlatformPointerSize = __Global.PlatformPointerSize;
		public int PlatformLongIntSize = __Global.PlatformLongIntSize;
		public int PlatformAlignment = __Global.PlatformAlignment;
		public bool AutoDetectStructAlignment;

		/// <summary>
		/// Initializes the library again; an on-demand module is finalized between uses.
		/// </summary>
		protected internal void InitModule() {
			uint rv = __Global.C_Initialize(FHLib);
			if (rv != 0x191)
				__Global.PKCS11CheckError(FHLib, 0, rv);
			FInit = true;
		}

		protected internal void FinalModule() {
			__Global.C_Finalize(FHLib, 0);
			FInit = false;
		}

		public TElPKCS11SessionInfo GetSessionByHandle(uint Handle) {
			for (int i = 0; i < FSessionList.Count; i++)
				if (((TElPKCS11SessionInfo)FSessionList[i]).Handle == Handle)
					return (TElPKCS11SessionInfo)FSessionList[i];
			return null;
		}

		/// <summary>
		/// Opens a session on the slot; with RequestNotifications the module may call back with
		/// events for it, which go to Consumer. An on-demand module opens it on each use.
		/// </summary>
		public TElPKCS11SessionInfo OpenSessionEx(int SlotIndex, bool ReadOnly, TElPKCS11Consumer Consumer, bool RequestNotifications) {
			if ((SlotIndex < 0) || (SlotIndex > FSlotList.Count - 1))
				throw new EElPKCS11ModuleError("Index out of bounds");
			TElPKCS11SlotInfo Slot = (TElPKCS11SlotInfo)FSlotList[SlotIndex];
			TElPKCS11SessionInfo Result = new TElPKCS11SessionInfo();
			Result.FSlot = Slot;
			Result.FModule = this;
			Result.FConsumer = Consumer;
			Result.FOnDemandMode = FOnDemandMode;
			Result.FRequestNotifications = RequestNotifications;
			Result.FOpenFlags = ReadOnly ? 4u : 6u; // CKF_SERIAL_SESSION, CKF_RW_SESSION
			Slot.FReadOnly = ReadOnly;
			if (!FOnDemandMode) {
				try {
					if (RequestNotifications)
						__Global.PKCS11CheckError(FHLib, 12, __Global.C_OpenSession(FHLib, Slot.FSlotID, Result.FOpenFlags, GCHandle.ToIntPtr(gchSelf), __Global.PKCS11NotifyCallbackEvent, ref Result.FHandle));
					else
						__Global.PKCS11CheckError(FHLib, 12, __Global.C_OpenSession(FHLib, Slot.FSlotID, Result.FOpenFlags, IntPtr.Zero, IntPtr.Zero, ref Result.FHandle));
				}
				catch (EElPKCS11ModuleError E) {
					if (E.ErrorCode == 226) // CKR_TOKEN_WRITE_PROTECTED
						Slot.FReadOnly = true;
					Result.Free();
					throw;
				}
			}
			Result.UpdateTokenInfo();
			FSessionList.Add(Result);
			return Result;
		}
		protected internal TElPKCS11SessionInfo GetSession(int Index) {
			return (TElPKCS11SessionInfo)FSessionList[Index];
		}
		
		protected internal int GetSessionCount() {
			return FSessionList.Count;
		}
		
		protected internal TElPKCS11SlotInfo GetSlot(int Index) {
			return (TElPKCS11SlotInfo)FSlotList[Index];
		}
		
		protected internal int GetSlotCount() {
			return FSlotList.Count;
		}
		
		protected internal void ReleaseSlots() {
			while (FSlotList.Count > 0) {
				((TElPKCS11SlotInfo)FSlotList[0]).Dispose();
				FSlotList.RemoveAt(0);
			}
		}
		
		protected internal virtual void Dispose(bool Disposing) {
			if (!FDisposed) {
				try {
					if (Disposing) {
						ReleaseSlots();
						object Obj = FSlotList;
						SBUtils.__Global.FreeAndNil(ref Obj);
						this.FSlotList = Obj as ArrayList;
						Obj = FSessionList;
						SBUtils.__Global.FreeAndNil(ref Obj);
						this.FSessionList = Obj as ArrayList;
					}
					GC.SuppressFinalize(this);
					this.FDisposed = true;
				}
				finally {}
			}
		}
		
		public TElPKCS11Module() : base() {
			FSlotList = new ArrayList();
			FSessionList = new ArrayList();
			FUniqueID = new byte[16];
			SBRandom.__Global.SBRndGenerate(ref FUniqueID, (FUniqueID == null ? 0 : FUniqueID.Length));
			FDisposed = false;
			gchSelf = GCHandle.Alloc(this);
		}
		
		public void Dispose() {
			Dispose(true);
		}
		
		public bool CloseSession(TElPKCS11SessionInfo SessionInfo) {
			bool Result = SessionInfo.Close();
			FSessionList.Remove(SessionInfo);
			object Obj = SessionInfo;
			SBUtils.__Global.FreeAndNil(ref Obj);
			SessionInfo = Obj as TElPKCS11SessionInfo;
			return Result;
		}
		
		public TElPKCS11SessionInfo OpenSession(int SlotIndex, bool ReadOnly, TElPKCS11Consumer Consumer) {
			TElPKCS11SlotInfo Slot;
			TElPKCS11SessionInfo Result;
			uint flags;
			TPKCS11SessionInfo Info = new TPKCS11SessionInfo(PlatformAlignment, PlatformPointerSize, PlatformLongIntSize);

			if ((SlotIndex < 0) || (SlotIndex > FSlotList.Count - 1)) {
				throw new EElPKCS11Error(Convert.ToString("Index out of bounds"), Marshal.GetLastWin32Error(), 0);
			}
			Slot = (TElPKCS11SlotInfo)FSlotList[SlotIndex];
			flags = 4;
			if (!ReadOnly) {
				flags |= 2;
			}
			Result = new TElPKCS11SessionInfo();
			try {
				FSessionList.Add(Result);
				Result.FSlot = Slot;
				Result.FModule = this;
				Slot.FReadOnly = ReadOnly;
				try {
					__Global.PKCS11CheckError(12, __Global.C_OpenSession(HLib, Slot.FSlotID, flags, GCHandle.ToIntPtr(gchSelf), __Global.PKCS11NotifyCallbackEvent, ref Result.FHandle));
				}
				catch (EElPKCS11Error E) {
					if (E.ErrorCode == 226) {
						Slot.FReadOnly = true;
					}
					throw;
				}
				__Global.PKCS11CheckError(15, __Global.C_GetSessionInfo(HLib, Result.Handle, Info.GetPointer()));
				Result.FConsumer = Consumer;
			}
			catch  {
				FSessionList.Remove(Result);
				throw;
			}
			return Result;
		}
		
		public string ProviderDescription {
			get {
				return FProviderDescription;
			}
			set {
				FProviderDescription = value;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Session")]
		public TElPKCS11SessionInfo this[int Index] {
			get {
				return GetSession(Index);
			}
		}

		public int SessionCount {
			get {
				return GetSessionCount();
			}
		}

		public TElPKCS11SlotInfo get_Slot(int Index) {
			return GetSlot(Index);
		}

		public int SlotCount {
			get {
				return GetSlotCount();
			}
		}

		public byte[] UniqueID {
			get {
				return FUniqueID;
			}
		}

		public long HLib {
			get {
				return FHLib;
			}
		}
	}
}
