using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;
using SBPKCS11Common;

namespace SBPKCS11Base
{
	/// <summary>
	/// The native PKCS#11 binding: a module is loaded with LoadLibrary / dlopen, its C_*
	/// functions are reached through its function list (or one by one by name), and every
	/// CK_ULONG crosses the boundary at the module's own width. HLib is the library handle.
	/// </summary>
	public class __Global
	{
		/// Keys of the parameter block that TElPKCS11ModuleList.LoadModule hands to LoadExternalModule.
		public static readonly byte[] SB_LOADEXTMODULEPAR_NSS_PARAMS = SBUtils.__Global.BytesOfString("nss-params");
		public static readonly byte[] SB_LOADEXTMODULEPAR_NO_IMPLICIT_SLOTINFOUPDATES = SBUtils.__Global.BytesOfString("no-implicit-slotinfo-updates");
		public static readonly byte[] SB_LOADEXTMODULEPAR_USE_SYSTEM_PROC_ADDRESSES = SBUtils.__Global.BytesOfString("proc-access");
		public static readonly byte[] SB_LOADEXTMODULEPAR_ALIGNMENT = SBUtils.__Global.BytesOfString("alignment");
		public static readonly byte[] SB_LOADEXTMODULEPAR_PTR_SIZE = SBUtils.__Global.BytesOfString("ptr-size");
		public static readonly byte[] SB_LOADEXTMODULEPAR_LONGINT_SIZE = SBUtils.__Global.BytesOfString("longint-size");

		public const uint CKA_CLASS = 0x0, CKA_TOKEN = 0x1, CKA_PRIVATE = 0x2, CKA_LABEL = 0x3, CKA_APPLICATION = 0x10,
			CKA_VALUE = 0x11, CKA_OBJECT_ID = 0x12, CKA_CERTIFICATE_TYPE = 0x80, CKA_ISSUER = 0x81, CKA_SERIAL_NUMBER = 0x82,
			CKA_OWNER = 0x84, CKA_TRUSTED = 0x86, CKA_CERTIFICATE_CATEGORY = 0x87, CKA_KEY_TYPE = 0x100, CKA_SUBJECT = 0x101,
			CKA_ID = 0x102, CKA_START_DATE = 0x110, CKA_END_DATE = 0x111, CKA_MODULUS = 0x120, CKA_MODULUS_BITS = 0x121,
			CKA_PUBLIC_EXPONENT = 0x122, CKA_PRIME = 0x130, CKA_SUBPRIME = 0x131, CKA_BASE = 0x132, CKA_VALUE_LEN = 0x161,
			CKA_MODIFIABLE = 0x170, CKA_EC_PARAMS = 0x180, CKA_EC_POINT = 0x181;
		public const uint CKC_X_509 = 0, CKC_X_509_ATTR_CERT = 1, CKC_WTLS = 2;

		static readonly string[] FunctionNames = {
			"C_Initialize", "C_Finalize", "C_GetInfo", "C_GetFunctionList", "C_GetSlotList", "C_GetSlotInfo",
			"C_GetTokenInfo", "C_GetMechanismList", "C_GetMechanismInfo", "C_InitToken", "C_InitPIN", "C_SetPIN",
			"C_OpenSession", "C_CloseSession", "C_CloseAllSessions", "C_GetSessionInfo", "C_GetOperationState",
			"C_SetOperationState", "C_Login", "C_Logout", "C_CreateObject", "C_CopyObject", "C_DestroyObject",
			"C_GetObjectSize", "C_GetAttributeValue", "C_SetAttributeValue", "C_FindObjectsInit", "C_FindObjects",
			"C_FindObjectsFinal", "C_EncryptInit", "C_Encrypt", "C_EncryptUpdate", "C_EncryptFinal", "C_DecryptInit",
			"C_Decrypt", "C_DecryptUpdate", "C_DecryptFinal", "C_DigestInit", "C_Digest", "C_DigestUpdate", "C_DigestKey",
			"C_DigestFinal", "C_SignInit", "C_Sign", "C_SignUpdate", "C_SignFinal", "C_SignRecoverInit", "C_SignRecover",
			"C_VerifyInit", "C_Verify", "C_VerifyUpdate", "C_VerifyFinal", "C_VerifyRecoverInit", "C_VerifyRecover",
			"C_DigestEncryptUpdate", "C_DecryptDigestUpdate", "C_SignEncryptUpdate", "C_DecryptVerifyUpdate",
			"C_GenerateKey", "C_GenerateKeyPair", "C_WrapKey", "C_UnwrapKey", "C_DeriveKey", "C_SeedRandom",
			"C_GenerateRandom", "C_GetFunctionStatus", "C_CancelFunction", "C_WaitForSlotEvent" };

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnP(IntPtr a);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnU(nuint a);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUP(nuint a, IntPtr b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUU(nuint a, nuint b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnBPP(byte a, IntPtr b, IntPtr c);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUPP(nuint a, IntPtr b, IntPtr c);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUUP(nuint a, nuint b, IntPtr c);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUPU(nuint a, IntPtr b, nuint c);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUUPU(nuint a, nuint b, IntPtr c, nuint d);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUPUP(nuint a, IntPtr b, nuint c, IntPtr d);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUUPP(nuint a, nuint b, IntPtr c, IntPtr d);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUUPPP(nuint a, nuint b, IntPtr c, IntPtr d, IntPtr e);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUUPUP(nuint a, nuint b, IntPtr c, nuint d, IntPtr e);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUPUPP(nuint a, IntPtr b, nuint c, IntPtr d, IntPtr e);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint FnUPUPU(nuint a, IntPtr b, nuint c, IntPtr d, nuint e);

		/// <summary>
		/// A loaded module: its handle, its functions and the width of its CK_ULONG.
		/// </summary>
		class TPKCS11Library
		{
			public IntPtr Handle;
			public IntPtr[] Functions = new IntPtr[FunctionNames.Length];
			public Delegate[] Delegates = new Delegate[FunctionNames.Length];
			public int LongIntSize, PointerSize, Alignment;
			public byte[] NSSParams;
			public bool NoLocks;
		}

		static readonly Dictionary<long, TPKCS11Library> Libraries = new Dictionary<long, TPKCS11Library>();

		static TElPKCS11ModuleList FModuleList;

		/// <summary>
		/// The modules loaded in this process; each is loaded once and counted.
		/// </summary>
		public static TElPKCS11ModuleList ModuleList
		{
			get
			{
				lock (Libraries)
				{
					if (FModuleList == null)
						FModuleList = new TElPKCS11ModuleList();
					return FModuleList;
				}
			}
		}

		internal static TPKCS11NotifyCallback PKCS11NotifyCallbackEvent;
		internal static GCHandle PKCS11NotifyCallbackEventPin;

		/// <summary>
		/// Called by the module for session events; pApplication is the module's handle, and the
		/// event goes to the consumer of the session it names.
		/// </summary>
		internal static uint PKCS11NotifyCallback(uint hSession, uint aEvent, IntPtr pApplication)
		{
			if (pApplication == IntPtr.Zero)
				return 0;
			TElPKCS11Module Module = GCHandle.FromIntPtr(pApplication).Target as TElPKCS11Module;
			TElPKCS11SessionInfo Session = (Module == null) ? null : Module.GetSessionByHandle(hSession);
			if ((Session == null) || (Session.Consumer == null))
				return 0;
			return Session.Consumer.HandleNotification(hSession, aEvent);
		}

		static bool IsWindows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

		[DllImport("kernel32", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern IntPtr LoadLibrary(string Name);
		[DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
		static extern IntPtr GetProcAddress(IntPtr Lib, string Name);
		[DllImport("kernel32", EntryPoint = "FreeLibrary")]
		static extern bool FreeLibrary(IntPtr Lib);
		[DllImport("libdl.so.2", EntryPoint = "dlopen")]
		static extern IntPtr dlopen2(string Name, int Flags);
		[DllImport("libdl.so.2", EntryPoint = "dlsym")]
		static extern IntPtr dlsym2(IntPtr Lib, string Name);
		[DllImport("libdl.so.2", EntryPoint = "dlclose")]
		static extern int dlclose2(IntPtr Lib);
		[DllImport("libc", EntryPoint = "dlopen")]
		static extern IntPtr dlopenc(string Name, int Flags);
		[DllImport("libc", EntryPoint = "dlsym")]
		static extern IntPtr dlsymc(IntPtr Lib, string Name);
		[DllImport("libc", EntryPoint = "dlclose")]
		static extern int dlclosec(IntPtr Lib);

		static IntPtr LibOpen(string Name)
		{
			if (IsWindows)
				return LoadLibrary(Name);
			try { return dlopen2(Name, 2); } // RTLD_NOW
			catch (DllNotFoundException) { return dlopenc(Name, 2); }
		}

		static IntPtr LibSymbol(IntPtr Lib, string Name)
		{
			if (IsWindows)
				return GetProcAddress(Lib, Name);
			try { return dlsym2(Lib, Name); }
			catch (DllNotFoundException) { return dlsymc(Lib, Name); }
		}

		static void LibClose(IntPtr Lib)
		{
			if (IsWindows)
				FreeLibrary(Lib);
			else
				try { dlclose2(Lib); }
				catch (DllNotFoundException) { dlclosec(Lib); }
		}

		/// The widths this process's modules use: CK_ULONG is a C long (4 bytes on Windows), and
		/// Windows builds pack their records to one byte.
		internal static int PlatformPointerSize { get { return IntPtr.Size; } }
		internal static int PlatformLongIntSize { get { return IsWindows ? 4 : IntPtr.Size; } }
		internal static int PlatformAlignment { get { return IsWindows ? 1 : IntPtr.Size; } }

		/// <summary>
		/// Loads the module, finds its functions and initializes it. Returns 0, a CKR_ code of
		/// C_Initialize, or -2 when the library can't be loaded or isn't a PKCS#11 module.
		/// </summary>
		public static int LoadExternalModule(string ModuleName, ref long HLib, IntPtr Params, uint ParamsLen,
			ref int Alignment, ref int PointerSize, ref int LongIntSize)
		{
			HLib = 0;
			TPKCS11Library Lib = new TPKCS11Library();
			Lib.PointerSize = PlatformPointerSize;
			Lib.LongIntSize = PlatformLongIntSize;
			Lib.Alignment = PlatformAlignment;
			TSBPKCS11ProcAccess Access = TSBPKCS11ProcAccess.ppaAuto;
			if ((Params != IntPtr.Zero) && (ParamsLen > 0))
			{
				byte[] buf = new byte[ParamsLen];
				Marshal.Copy(Params, buf, 0, (int)ParamsLen);
				SBRDN.TElRelativeDistinguishedName r = new SBRDN.TElRelativeDistinguishedName();
				if (r.LoadFromBuffer(buf, 0, buf.Length))
				{
					Lib.NSSParams = r.GetFirstValueByOID(SB_LOADEXTMODULEPAR_NSS_PARAMS);
					Access = (TSBPKCS11ProcAccess)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(r.GetFirstValueByOID(SB_LOADEXTMODULEPAR_USE_SYSTEM_PROC_ADDRESSES), 0);
					Lib.NoLocks = Access == TSBPKCS11ProcAccess.paNoLocks;
				}
			}
			Lib.Handle = LibOpen(ModuleName);
			if (Lib.Handle == IntPtr.Zero)
				return -2;
			IntPtr getList = LibSymbol(Lib.Handle, "C_GetFunctionList");
			if ((Access != TSBPKCS11ProcAccess.ppaGetProcAddr) && (getList != IntPtr.Zero))
			{
				IntPtr pList = Marshal.AllocHGlobal(IntPtr.Size);
				try
				{
					Marshal.WriteIntPtr(pList, IntPtr.Zero);
					FnP f = (FnP)Marshal.GetDelegateForFunctionPointer(getList, typeof(FnP));
					if ((uint)f(pList) == 0)
					{
						// CK_FUNCTION_LIST: a two-byte CK_VERSION, then the function pointers in
						// the order of FunctionNames.
						IntPtr list = Marshal.ReadIntPtr(pList);
						int offset = Math.Max(2, Math.Min(Lib.Alignment, IntPtr.Size));
						for (int i = 0; i < FunctionNames.Length; i++)
							Lib.Functions[i] = Marshal.ReadIntPtr(list, offset + i * IntPtr.Size);
					}
				}
				finally
				{
					Marshal.FreeHGlobal(pList);
				}
			}
			if (Lib.Functions[0] == IntPtr.Zero)
				for (int i = 0; i < FunctionNames.Length; i++)
					Lib.Functions[i] = LibSymbol(Lib.Handle, FunctionNames[i]);
			if (Lib.Functions[0] == IntPtr.Zero)
			{
				LibClose(Lib.Handle);
				return -2;
			}
			long h = Lib.Handle.ToInt64();
			lock (Libraries)
				Libraries[h] = Lib;
			uint rv = C_Initialize(h);
			if ((rv != 0) && (rv != 0x191)) // CKR_CRYPTOKI_ALREADY_INITIALIZED
			{
				lock (Libraries)
					Libraries.Remove(h);
				LibClose(Lib.Handle);
				return (int)rv;
			}
			HLib = h;
			Alignment = Lib.Alignment;
			PointerSize = Lib.PointerSize;
			LongIntSize = Lib.LongIntSize;
			return 0;
		}

		public static void UnloadExternalModule(long HLib)
		{
			TPKCS11Library Lib;
			lock (Libraries)
			{
				if (!Libraries.TryGetValue(HLib, out Lib))
					return;
				Libraries.Remove(HLib);
			}
			LibClose(Lib.Handle);
		}

		static TPKCS11Library GetLibrary(long HLib)
		{
			TPKCS11Library Lib;
			lock (Libraries)
				if (!Libraries.TryGetValue(HLib, out Lib))
					throw new EElPKCS11ModuleError(0x190, "PKCS#11 module is not loaded"); // CKR_CRYPTOKI_NOT_INITIALIZED
			return Lib;
		}

		static T Fn<T>(long HLib, int Index) where T : class
		{
			TPKCS11Library Lib = GetLibrary(HLib);
			if (Lib.Delegates[Index] == null)
			{
				if (Lib.Functions[Index] == IntPtr.Zero)
					throw new EElPKCS11ModuleError(0x54, "PKCS#11 module has no " + FunctionNames[Index]); // CKR_FUNCTION_NOT_SUPPORTED
				Lib.Delegates[Index] = Marshal.GetDelegateForFunctionPointer(Lib.Functions[Index], typeof(T));
			}
			return Lib.Delegates[Index] as T;
		}

		static int LongSize(long HLib) { return GetLibrary(HLib).LongIntSize; }

		/// A CK_ULONG cell of the module's width, for a function to fill.
		static IntPtr NewULong(long HLib, uint Value)
		{
			IntPtr p = Marshal.AllocHGlobal(8);
			Marshal.WriteInt64(p, 0);
			WriteULong(p, LongSize(HLib), Value);
			return p;
		}

		static void WriteULong(IntPtr p, int Size, uint Value)
		{
			if (Size == 8)
				Marshal.WriteInt64(p, Value);
			else
				Marshal.WriteInt32(p, (int)Value);
		}

		static uint ReadULong(IntPtr p, int Size)
		{
			return (Size == 8) ? (uint)Marshal.ReadInt64(p) : (uint)Marshal.ReadInt32(p);
		}

		static uint FreeULong(long HLib, IntPtr p)
		{
			uint v = ReadULong(p, LongSize(HLib));
			Marshal.FreeHGlobal(p);
			return v;
		}

		/// A CK_RV as a 32-bit code (a 4-byte C long leaves the upper half of the register undefined).
		static uint RV(nuint rv) { return (uint)(ulong)rv; }

		/// <summary>
		/// Initializes the module, letting it use the system's locks (CKF_OS_LOCKING_OK) unless
		/// it was loaded with paNoLocks, or without arguments where it can't lock.
		/// </summary>
		public static uint C_Initialize(long HLib)
		{
			TPKCS11Library Lib = GetLibrary(HLib);
			TPKCS11InitializeArgsNSS Args = new TPKCS11InitializeArgsNSS(Lib.Alignment, Lib.PointerSize, Lib.LongIntSize);
			IntPtr Nss = IntPtr.Zero;
			try
			{
				Args.flags = Lib.NoLocks ? 0u : 2u;
				if ((Lib.NSSParams != null) && (Lib.NSSParams.Length > 0))
				{
					Nss = Marshal.AllocHGlobal(Lib.NSSParams.Length + 1);
					Marshal.Copy(Lib.NSSParams, 0, Nss, Lib.NSSParams.Length);
					Marshal.WriteByte(Nss, Lib.NSSParams.Length, 0);
					Args.LibraryParams = Nss;
				}
				uint rv = RV(Fn<FnP>(HLib, 0)(Args.GetPointer()));
				if (rv == 0xA) // CKR_CANT_LOCK
					rv = RV(Fn<FnP>(HLib, 0)(IntPtr.Zero));
				return rv;
			}
			finally
			{
				Args.Free();
				if (Nss != IntPtr.Zero)
					Marshal.FreeHGlobal(Nss);
			}
		}

		public static uint C_Finalize(long HLib, int Reserved) { return RV(Fn<FnP>(HLib, 1)(IntPtr.Zero)); }

		public static uint C_GetInfo(long HLib, IntPtr pInfo) { return RV(Fn<FnP>(HLib, 2)(pInfo)); }

		public static uint C_GetSlotList(long HLib, int TokenPresent, IntPtr pSlotList, ref uint Count)
		{
			// The list is read into cells of the module's width and handed back as 32-bit IDs.
			int size = LongSize(HLib);
			IntPtr pCount = NewULong(HLib, Count);
			IntPtr list = (pSlotList == IntPtr.Zero) ? IntPtr.Zero : Marshal.AllocHGlobal((int)Count * size + 1);
			try
			{
				uint rv = RV(Fn<FnBPP>(HLib, 4)((byte)TokenPresent, list, pCount));
				uint n = ReadULong(pCount, size);
				if ((rv == 0) && (list != IntPtr.Zero))
					for (int i = 0; i < Math.Min(n, Count); i++)
						Marshal.WriteInt32(pSlotList, i * 4, (int)ReadULong(list + i * size, size));
				Count = n;
				return rv;
			}
			finally
			{
				Marshal.FreeHGlobal(pCount);
				if (list != IntPtr.Zero)
					Marshal.FreeHGlobal(list);
			}
		}

		public static uint C_GetSlotInfo(long HLib, uint SlotID, IntPtr pInfo) { return RV(Fn<FnUP>(HLib, 5)(SlotID, pInfo)); }

		public static uint C_GetTokenInfo(long HLib, uint SlotID, IntPtr pInfo) { return RV(Fn<FnUP>(HLib, 6)(SlotID, pInfo)); }

		/// <summary>
		/// The mechanisms of a slot; null when the slot can't report them.
		/// </summary>
		public static uint[] C_GetMechanismList(long HLib, uint SlotID)
		{
			int size = LongSize(HLib);
			IntPtr pCount = NewULong(HLib, 0);
			try
			{
				if (RV(Fn<FnUPP>(HLib, 7)(SlotID, IntPtr.Zero, pCount)) != 0)
					return null;
				uint n = ReadULong(pCount, size);
				IntPtr list = Marshal.AllocHGlobal((int)n * size + 1);
				try
				{
					if (RV(Fn<FnUPP>(HLib, 7)(SlotID, list, pCount)) != 0)
						return null;
					uint[] Result = new uint[ReadULong(pCount, size)];
					for (int i = 0; i < Result.Length; i++)
						Result[i] = ReadULong(list + i * size, size);
					return Result;
				}
				finally
				{
					Marshal.FreeHGlobal(list);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(pCount);
			}
		}

		public static uint C_GetMechanismInfo(long HLib, uint SlotID, uint Mechanism, IntPtr pInfo) { return RV(Fn<FnUUP>(HLib, 8)(SlotID, Mechanism, pInfo)); }

		static uint WithText(string S, Func<IntPtr, nuint, nuint> Call)
		{
			byte[] b = Encoding.UTF8.GetBytes(S ?? "");
			IntPtr p = Marshal.AllocHGlobal(b.Length + 1);
			try
			{
				Marshal.Copy(b, 0, p, b.Length);
				return RV(Call(p, (nuint)b.Length));
			}
			finally
			{
				Marshal.FreeHGlobal(p);
			}
		}

		public static uint C_InitPIN(long HLib, uint hSession, string Pin, uint Len)
		{
			return WithText(Pin, (p, l) => Fn<FnUPU>(HLib, 10)(hSession, p, l));
		}

		public static uint C_SetPIN(long HLib, uint hSession, string OldPin, uint OldLen, string NewPin, uint NewLen)
		{
			return WithText(OldPin, (p, l) => (nuint)WithText(NewPin, (q, m) => Fn<FnUPUPU>(HLib, 11)(hSession, p, l, q, m)));
		}

		public static uint C_OpenSession(long HLib, uint SlotID, uint Flags, IntPtr pApplication, TPKCS11NotifyCallback Notify, ref uint hSession)
		{
			return C_OpenSession(HLib, SlotID, Flags, pApplication, (Notify == null) ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(Notify), ref hSession);
		}

		public static uint C_OpenSession(long HLib, uint SlotID, uint Flags, IntPtr pApplication, IntPtr Notify, ref uint hSession)
		{
			IntPtr ph = NewULong(HLib, 0);
			uint rv = RV(Fn<FnUUPPP>(HLib, 12)(SlotID, Flags, pApplication, Notify, ph));
			hSession = FreeULong(HLib, ph);
			return rv;
		}

		public static uint C_CloseSession(long HLib, uint hSession) { return RV(Fn<FnU>(HLib, 13)(hSession)); }

		public static uint C_GetSessionInfo(long HLib, uint hSession, IntPtr pInfo) { return RV(Fn<FnUP>(HLib, 15)(hSession, pInfo)); }

		public static uint C_Login(long HLib, uint hSession, int UserType, string Pin, uint Len)
		{
			return WithText(Pin, (p, l) => Fn<FnUUPU>(HLib, 18)(hSession, (nuint)(uint)UserType, p, l));
		}

		public static uint C_Logout(long HLib, uint hSession) { return RV(Fn<FnU>(HLib, 19)(hSession)); }

		public static uint C_CreateObject(long HLib, uint hSession, IntPtr pTemplate, uint Count, ref uint hObject)
		{
			IntPtr ph = NewULong(HLib, 0);
			uint rv = RV(Fn<FnUPUP>(HLib, 20)(hSession, pTemplate, Count, ph));
			hObject = FreeULong(HLib, ph);
			return rv;
		}

		/// <summary>
		/// Creates an object from a template of attribute records.
		/// </summary>
		public static uint C_CreateObject(long HLib, uint hSession, TPKCS11Attribute[] Template, uint Count, ref uint hObject)
		{
			uint h = hObject;
			uint rv = WithTemplate(HLib, Template, p => C_CreateObject(HLib, hSession, p, Count, ref h));
			hObject = h;
			return rv;
		}

		public static uint C_CopyObject(long HLib, uint hSession, uint hObject, IntPtr pTemplate, uint Count, ref uint hNewObject)
		{
			IntPtr ph = NewULong(HLib, 0);
			uint rv = RV(Fn<FnUUPUP>(HLib, 21)(hSession, hObject, pTemplate, Count, ph));
			hNewObject = FreeULong(HLib, ph);
			return rv;
		}

		public static uint C_DestroyObject(long HLib, uint hSession, uint hObject) { return RV(Fn<FnUU>(HLib, 22)(hSession, hObject)); }

		public static uint C_GetObjectSize(long HLib, uint hSession, uint hObject, ref uint Size)
		{
			IntPtr p = NewULong(HLib, 0);
			uint rv = RV(Fn<FnUUP>(HLib, 23)(hSession, hObject, p));
			Size = FreeULong(HLib, p);
			return rv;
		}

		public static uint C_GetAttributeValue(long HLib, uint hSession, uint hObject, IntPtr pTemplate, uint Count)
		{
			return RV(Fn<FnUUPU>(HLib, 24)(hSession, hObject, pTemplate, Count));
		}

		/// <summary>
		/// Reads one attribute into Attr: with a zero pValue only its length comes back.
		/// </summary>
		public static uint C_GetAttributeValue(long HLib, uint hSession, uint hObject, ref TPKCS11Attribute Attr, uint Count)
		{
			IntPtr p = Attr.GetPointer();
			uint rv = C_GetAttributeValue(HLib, hSession, hObject, p, 1);
			Attr.Deserialize();
			return rv;
		}

		/// <summary>
		/// The value of one attribute of an object; throws when the module refuses it.
		/// </summary>
		public static byte[] GetAttributeValue(long HLib, uint hSession, uint hObject, uint AttrType)
		{
			TPKCS11Library Lib = GetLibrary(HLib);
			TPKCS11Attribute Attr = new TPKCS11Attribute(Lib.Alignment, Lib.PointerSize, Lib.LongIntSize);
			try
			{
				Attr._type = AttrType;
				PKCS11CheckError(24, C_GetAttributeValue(HLib, hSession, hObject, ref Attr, 1));
				if (Attr.ulValueLen == uint.MaxValue) // CK_UNAVAILABLE_INFORMATION
					throw new EElPKCS11Error("PKCS#11 attribute is sensitive", 0x11, 0); // CKR_ATTRIBUTE_SENSITIVE
				byte[] Result = new byte[Attr.ulValueLen];
				if (Result.Length == 0)
					return Result;
				GCHandle h = GCHandle.Alloc(Result, GCHandleType.Pinned);
				try
				{
					Attr.pValue = h.AddrOfPinnedObject();
					PKCS11CheckError(24, C_GetAttributeValue(HLib, hSession, hObject, ref Attr, 1));
				}
				finally
				{
					h.Free();
				}
				return SBUtils.__Global.Copy(Result, 0, (int)Attr.ulValueLen);
			}
			finally
			{
				Attr.Free();
			}
		}

		public static uint C_SetAttributeValue(long HLib, uint hSession, uint hObject, IntPtr pTemplate, uint Count)
		{
			return RV(Fn<FnUUPU>(HLib, 25)(hSession, hObject, pTemplate, Count));
		}

		public static uint C_FindObjectsInit(long HLib, uint hSession, IntPtr pTemplate, uint Count)
		{
			return RV(Fn<FnUPU>(HLib, 26)(hSession, pTemplate, Count));
		}

		/// <summary>
		/// phObject receives MaxCount handles of the module's width.
		/// </summary>
		public static uint C_FindObjects(long HLib, uint hSession, IntPtr phObject, uint MaxCount, ref uint Count)
		{
			IntPtr pc = NewULong(HLib, 0);
			uint rv = RV(Fn<FnUPUP>(HLib, 27)(hSession, phObject, MaxCount, pc));
			Count = FreeULong(HLib, pc);
			return rv;
		}

		/// <summary>
		/// Finds up to MaxCount handles into 32-bit cells.
		/// </summary>
		public static uint C_FindObjects(long HLib, uint hSession, uint[] Handles, uint MaxCount, ref uint Count)
		{
			int size = LongSize(HLib);
			IntPtr p = Marshal.AllocHGlobal((int)MaxCount * size + 1);
			try
			{
				uint rv = C_FindObjects(HLib, hSession, p, MaxCount, ref Count);
				for (int i = 0; (rv == 0) && (i < Count); i++)
					Handles[i] = ReadULong(p + i * size, size);
				return rv;
			}
			finally
			{
				Marshal.FreeHGlobal(p);
			}
		}

		public static uint C_FindObjects(long HLib, uint hSession, ref uint hObject, uint MaxCount, ref uint Count)
		{
			uint[] h = new uint[1];
			uint rv = C_FindObjects(HLib, hSession, h, 1, ref Count);
			hObject = h[0];
			return rv;
		}

		public static uint C_FindObjectsFinal(long HLib, uint hSession) { return RV(Fn<FnU>(HLib, 28)(hSession)); }

		public static uint C_EncryptInit(long HLib, uint hSession, IntPtr pMechanism, uint hKey) { return RV(Fn<FnUPU>(HLib, 29)(hSession, pMechanism, hKey)); }

		public static uint C_Encrypt(long HLib, uint hSession, IntPtr pData, uint Len, IntPtr pOut, ref uint OutLen) { return OneShot(HLib, 30, hSession, pData, Len, pOut, ref OutLen); }

		public static uint C_DecryptInit(long HLib, uint hSession, IntPtr pMechanism, uint hKey) { return RV(Fn<FnUPU>(HLib, 33)(hSession, pMechanism, hKey)); }

		public static uint C_Decrypt(long HLib, uint hSession, IntPtr pData, uint Len, IntPtr pOut, ref uint OutLen) { return OneShot(HLib, 34, hSession, pData, Len, pOut, ref OutLen); }

		public static uint C_SignInit(long HLib, uint hSession, IntPtr pMechanism, uint hKey) { return RV(Fn<FnUPU>(HLib, 42)(hSession, pMechanism, hKey)); }

		public static uint C_Sign(long HLib, uint hSession, IntPtr pData, uint Len, IntPtr pOut, ref uint OutLen) { return OneShot(HLib, 43, hSession, pData, Len, pOut, ref OutLen); }

		/// <summary>
		/// Waits for a slot event (CKF_DONT_BLOCK in Flags: only asks); SlotID gets the slot's ID.
		/// </summary>
		public static uint C_WaitForSlotEvent(long HLib, uint Flags, ref uint SlotID)
		{
			IntPtr p = NewULong(HLib, 0);
			uint rv = RV(Fn<FnUPP>(HLib, 67)(Flags, p, IntPtr.Zero));
			SlotID = FreeULong(HLib, p);
			return rv;
		}

		static uint OneShot(long HLib, int Index, uint hSession, IntPtr pData, uint Len, IntPtr pOut, ref uint OutLen)
		{
			IntPtr pl = NewULong(HLib, OutLen);
			uint rv = RV(Fn<FnUPUPP>(HLib, Index)(hSession, pData, Len, pOut, pl));
			OutLen = FreeULong(HLib, pl);
			return rv;
		}

		/// <summary>
		/// Lays Template out as the module's CK_ATTRIBUTE array for the length of Call.
		/// </summary>
		static uint WithTemplate(long HLib, TPKCS11Attribute[] Template, Func<IntPtr, uint> Call)
		{
			TPKCS11Library Lib = GetLibrary(HLib);
			TElAttributes Attrs = new TElAttributes(Lib.Alignment, Lib.PointerSize, Lib.LongIntSize, Template);
			int size = 0;
			Attrs.Serialize(IntPtr.Zero, ref size);
			IntPtr p = Marshal.AllocHGlobal(size + 1);
			try
			{
				Attrs.Serialize(p, ref size);
				return Call(p);
			}
			finally
			{
				Marshal.FreeHGlobal(p);
				Attrs.Free();
			}
		}

		/// <summary>
		/// Appends an attribute to a template; the value must stay in place until the template is used.
		/// </summary>
		public static void PKCS11AddAttribute(ref TPKCS11Attribute[] Template, uint AttrType, IntPtr pValue, uint Len)
		{
			TPKCS11Attribute Attr = new TPKCS11Attribute(PlatformAlignment, PlatformPointerSize, PlatformLongIntSize);
			Attr._type = AttrType;
			Attr.pValue = pValue;
			Attr.ulValueLen = Len;
			int n = (Template == null) ? 0 : Template.Length;
			Array.Resize(ref Template, n + 1);
			Template[n] = Attr;
		}

		static string ErrorText(int Func, uint rv)
		{
			string name = ((Func >= 0) && (Func < FunctionNames.Length)) ? FunctionNames[Func] : "PKCS#11 function";
			return name + " failed with error 0x" + rv.ToString("X8");
		}

		/// <summary>
		/// Throws EElPKCS11Error with the CKR_ code as its ErrorCode when rv isn't CKR_OK;
		/// Func is the function's index in the function list.
		/// </summary>
		public static void PKCS11CheckError(int Func, uint rv)
		{
			if (rv != 0)
				throw new EElPKCS11Error(ErrorText(Func, rv), (int)rv, 0);
		}

		public static void PKCS11CheckError(long HLib, int Func, uint rv)
		{
			if (rv != 0)
				throw new EElPKCS11ModuleError((int)rv, ErrorText(Func, rv));
		}

		/// <summary>
		/// A blank-padded UTF-8 text field of a PKCS#11 record, without its padding.
		/// </summary>
		public static string GetPKCS11String(byte[] Buffer, int MaxLen)
		{
			if (Buffer == null)
				return "";
			int n = Math.Min(Buffer.Length, MaxLen);
			int z = Array.IndexOf(Buffer, (byte)0, 0, n);
			if (z >= 0)
				n = z;
			return Encoding.UTF8.GetString(Buffer, 0, n).TrimEnd(' ');
		}
	}
}
