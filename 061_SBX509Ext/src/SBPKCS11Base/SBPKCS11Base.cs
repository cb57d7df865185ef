/*
 * Keeps a reference-counted list of loaded PKCS#11 provider modules and describes per-mechanism
 * capabilities of a slot. LoadModule searches the list under the write lock and, on a name match,
 * bumps the use count and optionally refreshes slots; otherwise it loads the library outside the
 * lock, queries C_GetInfo and C_GetSlotList, builds slot objects, and then adds the module under
 * the lock again. UnloadModule decrements the count and, at zero, finalizes the module, removes
 * it, and unloads the library. The notify callback delegate is pinned while the list is non-empty.
 * TElPKCS11AlgorithmInfo is a read-only view whose fields are filled by other code in the
 * assembly.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBPKCS11Common;
using SBRDN;
using SBASN1Tree;


namespace SBPKCS11Base
{
    public class TElPKCS11ModuleList : TSBDisposableBase
    {
        /// <summary>
        /// Holds TElPKCS11Module instances; all additions and removals happen while FRes is held
        /// for writing.
        /// </summary>
        internal ArrayList FList;
        internal SBSharedResource.TElSharedResource FRes;
        [System.Security.SecuritySafeCritical]
        protected internal void ClearList()
        {
            // UnloadModule removes a module only when its use count reaches zero, so the loop
            // keeps unloading the head entry until it drops out. For example, a module loaded
            // three times takes three iterations before the next one is reached.
            while (FList.Count > 0)
            {
                UnloadModule(FList[0] as TElPKCS11Module);
            }
        }

        static TElPKCS11ModuleList()
        {
            // Assigned once per type so the same delegate instance is the one pinned and unpinned
            // in LoadModule and UnloadModule.
            __Global.PKCS11NotifyCallbackEvent = __Global.PKCS11NotifyCallback;
        }

        [System.Security.SecuritySafeCritical]
        protected internal int GetModuleCount()
        {
            return FList.Count;
        }

        [System.Security.SecuritySafeCritical]
        protected internal TElPKCS11Module GetModules(int Index)
        {
            return FList[Index] as TElPKCS11Module;
        }

        public TElPKCS11ModuleList() : base()
        {
            FDisposed = false;
            FList = new ArrayList();
            FRes = new SBSharedResource.TElSharedResource();
        }

        public override void Destroy()
        {
            // Modules must be finalized and unloaded before FRes is freed, because ClearList goes
            // through UnloadModule, which takes FRes.
            ClearList();
            object list = FList;
            SBUtils.__Global.FreeAndNil(ref list);
            FList = (ArrayList)list;
            object res = FRes;
            SBUtils.__Global.FreeAndNil(ref res);
            FRes = (SBSharedResource.TElSharedResource)res;
            base.Destroy();
        }

        [System.Security.SecurityCritical]
        public TElPKCS11Module LoadModule(string ModuleName, bool TrySingleThreadedMode)
        {
            // Each shorter overload forwards to the full one, defaulting OnDemandMode to false,
            // NSSParams to null, NoImplicitSlotInfoUpdates to false and all platform sizes to 0.
            return LoadModule(ModuleName, TSBPKCS11ProcAccess.ppaAuto, TrySingleThreadedMode);
        }

        [System.Security.SecurityCritical]
        public TElPKCS11Module LoadModule(string ModuleName, TSBPKCS11ProcAccess ProcAccess = TSBPKCS11ProcAccess.ppaAuto,
            bool TrySingleThreadedMode = true,
            bool AutoRefreshSlotInfo = true, bool AutoDetectStructAlignment = false)
        {
            return LoadModule(ModuleName, ProcAccess, TrySingleThreadedMode, AutoRefreshSlotInfo, false, false, AutoDetectStructAlignment);
        }

        [System.Security.SecurityCritical]
        public TElPKCS11Module LoadModule(string ModuleName, TSBPKCS11ProcAccess ProcAccess,
            bool TrySingleThreadedMode,
            bool AutoRefreshSlotInfo, bool PreserveSettingsIfExists, bool AutoDetectStructAlignment)
        {
            return LoadModule(ModuleName, ProcAccess, TrySingleThreadedMode, AutoRefreshSlotInfo,
                PreserveSettingsIfExists, false, AutoDetectStructAlignment);
        }

        [System.Security.SecurityCritical]
        public TElPKCS11Module LoadModule(string ModuleName, TSBPKCS11ProcAccess ProcAccess,
            bool TrySingleThreadedMode,
            bool AutoRefreshSlotInfo, bool PreserveSettingsIfExists, bool OnDemandMode,
            bool AutoDetectStructAlignment)
        {
            return LoadModule(ModuleName, ProcAccess, TrySingleThreadedMode, AutoRefreshSlotInfo,
                PreserveSettingsIfExists, OnDemandMode, null, false, 0, 0, 0, AutoDetectStructAlignment);
        }

        [System.Security.SecurityCritical]
        public TElPKCS11Module LoadModule(string ModuleName, TSBPKCS11ProcAccess ProcAccess, bool TrySingleThreadedMode, bool AutoRefreshSlotInfo, bool PreserveSettingsIfExists, bool OnDemandMode, TElPKCS11NSSParams NSSParams, bool NoImplicitSlotInfoUpdates, int PlatformPointerSize, int PlatformLongIntSize, int PlatformAlignment, bool AutoDetectStructAlignment = false)
        {
            long HLib = 0;
            TElPKCS11Module Result = null;
            int I;
            uint Ex;
            TSBPKCS11ProcAccess procAccess;
            TElPKCS11SlotInfo Slot;
            int rv;
            bool Added = false;
            byte[] parameters = null;
            byte[] parameters_buf = null;
            int Alignment = 0, PointerSize = 0, LongIntSize = 0;
            rv = 0;
            // The lock covers only the case-insensitive name search. It is released before the
            // library is loaded and taken again just to insert the new module.
            FRes.WaitToWrite();
            try
            {
                for (int i = 0; i <= FList.Count - 1; i++)
                {
                    if (String.Compare((FList[i] as TElPKCS11Module).Name, ModuleName, true) == 0)
                    {
                        Result = FList[i] as TElPKCS11Module;
                        // In on-demand mode the module is kept finalized between uses, so it is
                        // initialized around the slot pass and finalized again in the finally
                        // block.
                        if (Result.FOnDemandMode)
                            Result.InitModule();
                        try
                        {
                            for (int j = 0; j <= Result.SlotCount - 1; j++)
                            {
                                // When PreserveSettingsIfExists is true, the slots keep the
                                // auto-refresh flag from their earlier load.
                                if (!PreserveSettingsIfExists)
                                    Result.get_Slot(j).FAutoRefreshSupportedAlgorithms = AutoRefreshSlotInfo;
                                if (!Result.FNoImplicitSlotInfoUpdates && !Result.FOnDemandMode)
                                {
                                    Result.get_Slot(j).Refresh();
                                    if (Result.FOnDemandMode && !Result.get_Slot(j).FAutoRefreshSupportedAlgorithms)
                                        try
                                        {
                                            Result.get_Slot(j).RefreshSupportedAlgorithms();
                                        }
                                        catch (Exception E)
                                        {
                                            // do not fail loading the module if the mechanism support could not be loaded                  

                                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                                throw;
                                        }
                                }
                            }
                        }
                        finally
                        {
                            if (Result.FOnDemandMode)
                                Result.FinalModule();
                        }

                        // Every successful return from this lookup needs a matching UnloadModule,
                        // which decrements this count.
                        Result.UseCount = Result.UseCount + 1;
                        return Result;
                    }
                }
            }
            finally
            {
                FRes.Done();
            }

            try
            {
                // && binds tighter than ||, so the parameter blob is built when NSS mode is on,
                // when implicit slot updates are disabled, or when any non-automatic proc access
                // is requested.
                if (NSSParams != null && NSSParams.UseNSSMode || NoImplicitSlotInfoUpdates || ProcAccess != TSBPKCS11ProcAccess.ppaAuto)
                {
                    // Only the listed access modes are passed on. Any other value maps to ppaAuto,
                    // which then adds no proc-access entry to the blob.
                    if (ProcAccess == TSBPKCS11ProcAccess.ppaGetProcAddr)
                        procAccess = TSBPKCS11ProcAccess.ppaGetProcAddr;
                    else if (ProcAccess == TSBPKCS11ProcAccess.ppaManual)
                        procAccess = TSBPKCS11ProcAccess.ppaManual;
                    else if (ProcAccess == TSBPKCS11ProcAccess.ppaSystemModule || ProcAccess == TSBPKCS11ProcAccess.paAppLocks || ProcAccess == TSBPKCS11ProcAccess.paNoLocks)
                        procAccess = ProcAccess;
                    else
                        procAccess = TSBPKCS11ProcAccess.ppaAuto;

                    // The optional load parameters are gathered as typed name/value pairs and
                    // serialized as an ASN.1 SEQUENCE. The alignment, pointer-size and
                    // long-int-size entries are always included, even when they are 0.
                    TElRelativeDistinguishedName r = new TElRelativeDistinguishedName();
                    try
                    {
                        if (NSSParams != null && NSSParams.UseNSSMode)
                        {
                            parameters = NSSParams.Save();
                            r.Add(__Global.SB_LOADEXTMODULEPAR_NSS_PARAMS, parameters, SBASN1Tree.__Global.SB_ASN1_OCTETSTRING);
                        }

                        if (NoImplicitSlotInfoUpdates)
                        {
                            r.Add(__Global.SB_LOADEXTMODULEPAR_NO_IMPLICIT_SLOTINFOUPDATES, SBCryptoProvUtils.__Global.GetBufferFromBool(true), 0);
                        }

                        if (procAccess != TSBPKCS11ProcAccess.ppaAuto)
                            r.Add(__Global.SB_LOADEXTMODULEPAR_USE_SYSTEM_PROC_ADDRESSES,
                                SBCryptoProvUtils.__Global.GetBufferFromInteger((int)procAccess), 0);

                        r.Add(__Global.SB_LOADEXTMODULEPAR_ALIGNMENT, SBCryptoProvUtils.__Global.GetBufferFromInteger(PlatformAlignment), 0);
                        r.Add(__Global.SB_LOADEXTMODULEPAR_PTR_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(PlatformPointerSize), 0);
                        r.Add(__Global.SB_LOADEXTMODULEPAR_LONGINT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(PlatformLongIntSize), 0);
                        TElASN1ConstrainedTag seq = TElASN1ConstrainedTag.CreateInstance();
                        try
                        {
                            seq.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
                            r.SaveToTag(seq);
                            I = 0;
                            seq.SaveToBuffer(ref parameters_buf, 0, ref I);
                            SBUtils.__Global.SetLength(ref parameters_buf, I);
                            seq.SaveToBuffer(ref parameters_buf, 0, ref I);
                            SBUtils.__Global.SetLength(ref parameters_buf, I);
                        }
                        finally
                        {
                            object seqObj = seq;
                            SBUtils.__Global.FreeAndNil(ref seqObj);
                            seq = (TElASN1ConstrainedTag)seqObj;
                        }
                    }
                    finally
                    {
                        object rObj = r;
                        SBUtils.__Global.FreeAndNil(ref rObj);
                        r = (TElRelativeDistinguishedName)rObj;
                    }
                    // The buffer is pinned so its address stays fixed while the native loader
                    // reads it; the handle is freed even if the call throws.
                    GCHandle p = GCHandle.Alloc(parameters_buf, System.Runtime.InteropServices.GCHandleType.Pinned);
                    try
                    {
                        rv = (int)__Global.LoadExternalModule(ModuleName, ref HLib, Marshal.UnsafeAddrOfPinnedArrayElement(parameters_buf, 0), (uint)I, ref Alignment, ref PointerSize, ref LongIntSize);
                    }
                    finally
                    {
                        p.Free();
                    }
                }
                else
                    rv = (int)__Global.LoadExternalModule(ModuleName, ref HLib, IntPtr.Zero, 0, ref Alignment, ref PointerSize, ref LongIntSize);

                // A zero handle counts as failure even when rv is 0. rv of -2 is reported with the
                // last Win32 error as a library load failure, and any other nonzero value is
                // reported as a fatal provider error.
                if ((HLib == 0) || rv != 0)
                {
                    if (rv == -2)
                        throw new EElPKCS11ModuleError(Marshal.GetLastWin32Error(), "PKCS#11 provider DLL could not be found or loaded");
                    else
                        throw new EElPKCS11ModuleError(rv, "PKCS#11 provider DLL function returned fatal error");
                }

                Result = new TElPKCS11Module();
                Result.FProcAccess = ProcAccess;
                Result.AutoDetectStructAlignment = AutoDetectStructAlignment;
                Result.FAutoRefreshSlotInfo = AutoRefreshSlotInfo;
                Result.FNoImplicitSlotInfoUpdates = NoImplicitSlotInfoUpdates;
                Result.FOnDemandMode = OnDemandMode;
                Result.FInit = true;
                Result.FHLib = HLib;
                // A nonzero requested size turns on the value reported back by LoadExternalModule,
                // not the requested value itself. A zero request leaves the module's own default
                // in place.
                if (PlatformPointerSize != 0)
                    Result.PlatformPointerSize = PointerSize;
                if (PlatformLongIntSize != 0)
                    Result.PlatformLongIntSize = LongIntSize;
                if (PlatformAlignment != 0)
                    Result.PlatformAlignment = Alignment;
                // The CK_INFO buffer is laid out with the module's platform sizes; C_GetInfo fills
                // native memory, and Deserialize copies it into fields. The library description is
                // a fixed 32-character, space-padded PKCS#11 field.
                TPKCS11Info i = new TPKCS11Info(Result.PlatformAlignment, Result.PlatformPointerSize, Result.PlatformLongIntSize);
                try
                {
                    IntPtr p1 = i.GetPointer();
                    __Global.C_GetInfo(Result.HLib, p1);
                    i.Deserialize();
                    Result.FProviderDescription = __Global.GetPKCS11String(i.libraryDescription, 32);
                }
                finally
                {
                    object infoObj = i;
                    SBUtils.__Global.FreeAndNil(ref infoObj);
                    i = (TPKCS11Info)infoObj;
                }


                uint[] Slots = null;
                Ex = 0;
                // This is the standard PKCS#11 two-call pattern: a null list pointer returns only
                // the slot count in Ex, and the second call fills the pinned array and may update
                // Ex.
                __Global.PKCS11CheckError(Result.HLib, 4, __Global.C_GetSlotList(Result.HLib, 0, IntPtr.Zero, ref Ex));
                if (Ex > 0)
                {
                    SBUtils.__Global.SetLength(ref Slots, (int)Ex);
                    GCHandle p2 = GCHandle.Alloc(Slots, System.Runtime.InteropServices.GCHandleType.Pinned);
                    try
                    {
                        __Global.PKCS11CheckError(Result.HLib, 4, __Global.C_GetSlotList(Result.HLib, 0, Marshal.UnsafeAddrOfPinnedArrayElement(Slots, 0), ref Ex));
                    }
                    finally
                    {
                        p2.Free();
                    }
                    // Ex is unsigned, so Ex - 1 would wrap at zero; the enclosing Ex > 0 test
                    // prevents that.
                    for (I = 0; I <= Ex - 1; I++)
                    {
                        Slot = new TElPKCS11SlotInfo();
                        // The slot is linked back to its module before Refresh, because refreshing
                        // goes through the module's library handle.
                        Result.FSlotList.Add(Slot);
                        Slot.FModule = Result;
                        Slot.FSlotID = Slots[I];
                        Slot.FAutoRefreshSupportedAlgorithms = AutoRefreshSlotInfo;
                        if (!NoImplicitSlotInfoUpdates)
                        {
                            Slot.Refresh();
                        }
                    }
                }

                Result.Name = ModuleName;
                // A freshly loaded module starts at one use, matching the single UnloadModule
                // needed to release it.
                Result.UseCount = 1;

                FRes.WaitToWrite();
                try
                {
                    FList.Add(Result);
                    Added = true;
                    // Pinning happens only on the transition from an empty list to one module,
                    // which keeps the native callback delegate from being collected. UnloadModule
                    // frees the pin when the list becomes empty again.
                    if (FList.Count == 1)
                        __Global.PKCS11NotifyCallbackEventPin = System.Runtime.InteropServices.GCHandle.Alloc(__Global.PKCS11NotifyCallbackEvent);
                }
                finally
                {
                    FRes.Done();
                }

                // On-demand modules are finalized right after loading; the lookup path calls
                // InitModule again before using them.
                if (OnDemandMode)
                    Result.FinalModule();

                return Result;
            }
            catch
            {
                // Cleanup runs only if the module never reached the list. Once it is added, its
                // lifetime belongs to UnloadModule. C_Finalize is called only if a module object
                // exists, since the library may have loaded before any object was created.
                if (!Added && (HLib != 0))
                {
                    if (Result != null)
                    {
                        Result.ReleaseSlots();
                        __Global.C_Finalize(HLib, 0);
                        Result.FInit = false;
                    }
                    __Global.UnloadExternalModule(HLib);
                }
                throw;
            }
            finally
            {
                // This runs on both the success and failure paths of the load. The earlier lookup
                // return happens before this try, when both arrays are still null.
                SBUtils.__Global.ReleaseArrays(ref parameters, ref parameters_buf);
            }
        }

        [System.Security.SecuritySafeCritical]
        public void UnloadModule(TElPKCS11Module aModule)
        {
            FRes.WaitToWrite();
            try
            {
                // The whole decrement-and-teardown sequence runs under the write lock, so a
                // concurrent LoadModule cannot find a module halfway through removal.
                aModule.UseCount = aModule.UseCount - 1;
                if (aModule.UseCount == 0)
                {
                    // FInit guards against finalizing twice, for example when an on-demand module
                    // has already been finalized.
                    if (aModule.FInit)
                    {
                        aModule.ReleaseSlots();
                        __Global.C_Finalize(aModule.HLib, 0);
                        aModule.FInit = false;
                    }
                    // The handle is read before the module object is freed, and the library is
                    // unloaded only after the module and its slots are gone.
                    long HLib = aModule.HLib;
                    FList.Remove(aModule);
                    object moduleObj = aModule;
                    SBUtils.__Global.FreeAndNil(ref moduleObj);
                    aModule = (TElPKCS11Module)moduleObj;
                    __Global.UnloadExternalModule(HLib);
                    if (FList.Count == 0)
                        __Global.PKCS11NotifyCallbackEventPin.Free();
                }
            }
            finally
            {
                FRes.Done();
            }
        }

        public int ModuleCount { get { return GetModuleCount(); } }

        [System.Runtime.CompilerServices.IndexerName("Modules")]
        public TElPKCS11Module this[int Index]
        {
            get { return GetModules(Index); }
        }
    }

    /// <summary>
    /// Describes what a single PKCS#11 mechanism supports. Code elsewhere in the assembly sets the
    /// protected internal fields, and callers see them only through read-only properties.
    /// </summary>
    public class TElPKCS11AlgorithmInfo
    {

        /// <summary>
        /// Capability flags, one for each kind of operation the mechanism permits.
        /// </summary>
        protected internal bool FCanGenerate;
        protected internal bool FCanEncrypt;
        protected internal bool FCanSign;
        protected internal bool FCanSignRecover;
        protected internal bool FCanDigest;
        protected internal bool FCanWrap;
        protected internal bool FCanDerive;
        protected internal int FAlgorithm;
        /// <summary>
        /// The PKCS#11 mechanism identifier, kept next to the library's own algorithm and mode
        /// codes and the mechanism used for its keys.
        /// </summary>
        protected internal uint FMechanism;
        protected internal uint FKeyMechanism;
        protected internal int FMode;
        protected internal bool FPaddingUsed;
        protected internal int FSignHashAlgorithm;

        public int Algorithm { get { return FAlgorithm; } }
        public int Mode { get { return FMode; } }
        public uint Mechanism { get { return FMechanism; } }
        public uint KeyMechanism { get { return FKeyMechanism; } }
        public bool PaddingUsed { get { return FPaddingUsed; } }
        public bool CanGenerate { get { return FCanGenerate; } }
        public bool CanEncrypt { get { return FCanEncrypt; } }
        public bool CanSign { get { return FCanSign; } }
        public bool CanSignRecover { get { return FCanSignRecover; } }
        public bool CanDigest { get { return FCanDigest; } }
        public bool CanWrap { get { return FCanWrap; } }
        public bool CanDerive { get { return FCanDerive; } }
        public int SignHashAlgorithm { get { return FSignHashAlgorithm; } }
    }
}
