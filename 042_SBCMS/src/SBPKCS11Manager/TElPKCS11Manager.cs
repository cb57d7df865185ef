/*
 * Wraps one loaded PKCS#11 module and one open session, keeping a cached list of the token's
 * objects. The order of use is: set DLLName, Open to load the module, OpenSession to start a
 * session and fill FObjects, read or change objects, then CloseSession and Close; Dispose calls
 * Close itself. RefreshObjects builds each cached object as a subclass chosen from its class
 * attribute and then calls LoadProperties on it. FPKCS11Consumer points back to this manager and
 * is added to the session's slot while a session is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBPKCS11Base;
using SBPKCS11;
using SBPKCS11Common;
using System.ComponentModel;
using SBMath;
using SBDSA;
using SBX509;
using SBRDN;

namespace SBPKCS11Manager
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[ToolboxItem(true)]
	public class TElPKCS11Manager : SBUtils.TSBControlBase
	{
		protected internal bool FDisposed;
		protected internal TElPKCS11Module FModule;
		protected internal TElPKCS11SessionInfo FSession;
		/// <summary>
		/// Cached objects of the current session. RefreshObjects rebuilds this list and AddObject
		/// appends to it.
		/// </summary>
		protected internal System.Collections.ArrayList FObjects;
		protected internal bool FOpened;
		protected internal string FDLLName;
		protected internal TElPKCSNotifyEvent FOnNotification;
		protected internal TElPKCS11ConsumerManager FPKCS11Consumer;
		/// <summary>
		/// Normal (not pinned) handle to this manager, allocated in the constructor and freed in
		/// Dispose.
		/// </summary>
		protected internal GCHandle gchSelf;
		
		/// <summary>
		/// Returns 0 and does nothing for any session other than FSession. Otherwise event 0
		/// becomes notification flag 1 and any other event becomes flag 0. The result is 1 only if
		/// a handler set AbortOperation.
		/// </summary>
		protected internal uint HandleNotification(uint hSession, uint aEvent)
		{
			uint Result = 0;
			uint flag;
			bool AbortOperation;
			
			if (hSession != FSession.Handle)
			{
				return Result;
			}
			
			if (aEvent == 0)
				flag = 1;
			else
				flag = 0;
			
			AbortOperation = false;
			DoNotification(FSession, flag, ref AbortOperation );
			if (AbortOperation)
			{
				Result = 1;
			}
			
			return Result;
		}
		
		protected internal virtual void DoNotification(TElPKCS11SessionInfo SessionInfo, uint NotificationFlag, ref bool AbortOperation)
		{
			if (FOnNotification != null)
				FOnNotification(this, SessionInfo, NotificationFlag, ref AbortOperation);
		}
		
		/// <summary>
		/// Changing the name while a module is loaded first closes the module along with its
		/// session; the new name takes effect on the next Open. Setting the same name does nothing.
		/// </summary>
		protected internal void SetDLLName(string Value)
		{
			if (FDLLName != Value)
			{
				if (FOpened)
				{
					Close();
				}
				FDLLName = Value;
			}
		}
		
		/// <summary>
		/// Reads an attribute in two calls. The first C_GetAttributeValue, with a null pointer,
		/// reports the value's length; a buffer of that size is then pinned and the second call
		/// fills it. A zero length skips the second call, and a failure in the first call goes to
		/// PKCS11CheckError with code 24.
		/// </summary>
		protected internal byte[] GetObjectAttribute(uint hSession, uint hObject, uint Attribute)
		{
			uint Result;
			TPKCS11Attribute Attr = new TPKCS11Attribute(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize);
			GCHandle gch;
			
			Attr._type = Attribute;
			Attr.ulValueLen = 0;
			Attr.pValue = IntPtr.Zero;
			Result = SBPKCS11Base.__Global.C_GetAttributeValue(FModule.HLib, hSession, hObject, ref Attr, 1);
			byte[] Buffer = null;
			if (Result == CKR.CKR_OK)
			{
				SBUtils.__Global.SetLength(ref Buffer, (int)Attr.ulValueLen);
				if ((Buffer != null ? Buffer.Length : 0) > 0)
				{
					gch = GCHandle.Alloc(Buffer,GCHandleType.Pinned);
					Attr.pValue = Marshal.UnsafeAddrOfPinnedArrayElement(Buffer, 0);
					try
					{					
						SBPKCS11Base.__Global.PKCS11CheckError(24, SBPKCS11Base.__Global.C_GetAttributeValue(FModule.HLib, hSession, hObject, ref Attr, 1));
					}
					finally
					{
						gch.Free();
					}
				}
			}
			else if (Result != CKR.CKR_OK)
			{
				SBPKCS11Base.__Global.PKCS11CheckError(24, Result);
			}
			return Buffer;
		}
		/// <summary>
		/// Searches with a template of class (as a 4-byte value) and CKA_ID, and returns the first
		/// match's handle. It returns 0 when nothing matches or the search fails. Status 18 or 19
		/// from the init step also returns 0 without going to PKCS11CheckError.
		/// </summary>
		protected internal uint GetObjectByID(uint hSession, uint ObjectClass, byte[] ID)
		{
			uint Result;
			TPKCS11Attribute[] Template = new TPKCS11Attribute[2];
			Template[0]._type = CKA.CKA_CLASS;
			Template[0].ulValueLen = 4;
			uint hObject = 0;
			uint objectCount = 0;
			GCHandle gch = GCHandle.Alloc(ObjectClass,GCHandleType.Pinned);
			Template[0].pValue = gch.AddrOfPinnedObject();
			
			Template[1]._type = CKA.CKA_ID;
			Template[1].ulValueLen = (uint)(ID != null ? ID.Length : 0);
			GCHandle gch2 = GCHandle.Alloc(ID,GCHandleType.Pinned);
			Template[1].pValue = Marshal.UnsafeAddrOfPinnedArrayElement(ID, 0);
			GCHandle gch3 = GCHandle.Alloc(Template, GCHandleType.Pinned);
			
			Result = SBPKCS11Base.__Global.C_FindObjectsInit(FModule.HLib, hSession, Marshal.UnsafeAddrOfPinnedArrayElement(Template, 0), 2);
			
			gch.Free();
			gch2.Free();
			gch3.Free();
			
			if (Result == CKR.CKR_OK)
			{
				Result = SBPKCS11Base.__Global.C_FindObjects(FModule.HLib, hSession, ref hObject, 1, ref objectCount);
				
				uint Temp = hObject;
				if (Result != CKR.CKR_OK || objectCount == 0)
					Temp = 0;
				
				// The search is finalized on both the found and not-found paths, so the session
				// can start another search.
				SBPKCS11Base.__Global.C_FindObjectsFinal(FModule.HLib, hSession);
				
				return Temp;
			}
			else if ((Result != 18) && (Result != 19))
			{
				SBPKCS11Base.__Global.PKCS11CheckError(26, Result);
			}
			return 0;
		}
		/// <summary>
		/// Same search as GetObjectByID, with CKA_SUBJECT added as a third attribute to match.
		/// </summary>
		protected internal uint GetObjectBySubjectID(uint hSession, uint ObjectClass, byte[] Subject, byte[] ID)
		{
			uint Result;
			TPKCS11Attribute[] Template = new TPKCS11Attribute[3];
			Template[0]._type = CKA.CKA_CLASS;
			Template[0].ulValueLen = 4;
			uint hObject = 0;
			uint objectCount = 0;
			GCHandle gch = GCHandle.Alloc(ObjectClass,GCHandleType.Pinned);
			Template[0].pValue = gch.AddrOfPinnedObject();
			
			Template[1]._type = CKA.CKA_ID;
			Template[1].ulValueLen = (uint)(ID != null ? ID.Length : 0);
			GCHandle gch2 = GCHandle.Alloc(ID,GCHandleType.Pinned);
			Template[1].pValue = Marshal.UnsafeAddrOfPinnedArrayElement(ID, 0);
			
			Template[2]._type = CKA.CKA_SUBJECT;
			Template[2].ulValueLen = (uint)(Subject != null ? Subject.Length : 0);
			GCHandle gch3 = GCHandle.Alloc(Subject,GCHandleType.Pinned);
			Template[2].pValue = Marshal.UnsafeAddrOfPinnedArrayElement(Subject, 0);

			GCHandle gch4 = GCHandle.Alloc(Template, GCHandleType.Pinned);
			
			Result = SBPKCS11Base.__Global.C_FindObjectsInit(FModule.HLib, hSession, Marshal.UnsafeAddrOfPinnedArrayElement(Template, 0),3);
			
			gch.Free();
			gch2.Free();
			gch3.Free();
			gch4.Free();
			
			if (Result == CKR.CKR_OK)
			{
				Result = SBPKCS11Base.__Global.C_FindObjects(FModule.HLib, hSession, ref hObject, 1, ref objectCount);
				
				uint Temp = hObject;
				if (Result != CKR.CKR_OK || objectCount == 0)
					Temp = 0;
				
				SBPKCS11Base.__Global.C_FindObjectsFinal(FModule.HLib, hSession);
				
				return Temp;
			}
			else if ((Result != 18) && (Result != 19))
			{
				SBPKCS11Base.__Global.PKCS11CheckError(26, Result);
			}
			return 0;
		}
		protected internal byte[] GetObjectID(uint hSession, uint hObject)
		{
			return GetObjectAttribute(hSession, hObject, CKA.CKA_ID);
		}
		
		protected internal TElPKCS11Object GetObjects(int Index)
		{
			return (TElPKCS11Object)(FObjects[Index]);
		}
		protected internal int GetCount()
		{
			return FObjects.Count;
		}
		/// <summary>
		/// Frees each cached object and empties the list, starting from the last entry.
		/// </summary>
		protected internal void ClearObjects()
		{
			while (FObjects.Count > 0)
			{
				object temp = (TElPKCS11Object)(FObjects[FObjects.Count - 1]);
				SBUtils.__Global.FreeAndNil(ref temp);
				FObjects.RemoveAt(FObjects.Count - 1);
			}
		}
		
		/// <summary>
		/// On explicit disposal, closes the module and session, frees the consumer and the list,
		/// releases gchSelf and suppresses finalization. base.Dispose runs in finally even if one
		/// of these steps throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						Close();
						object temp0 = FPKCS11Consumer;
						SBUtils.__Global.FreeAndNil(ref temp0);
						FPKCS11Consumer = temp0 as TElPKCS11ConsumerManager;
						object temp = FObjects;
						SBUtils.__Global.FreeAndNil(ref temp);
						FObjects = temp as System.Collections.ArrayList;
						gchSelf.Free();
						GC.SuppressFinalize(this);
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Creates the empty object list, a handle to itself and the consumer, which gets this
		/// manager as its owner. Nothing is loaded until Open.
		/// </summary>
		public TElPKCS11Manager(System.ComponentModel.Component Owner) : base()
		{
			FObjects = new System.Collections.ArrayList();
			gchSelf = GCHandle.Alloc(this);
			FPKCS11Consumer = new TElPKCS11ConsumerManager();
			FPKCS11Consumer.FOwner = this;
		}
		
		public TElPKCS11Manager() : this(null) {}
		
		/// <summary>
		/// Does nothing when not opened. Otherwise it closes any session, unloads the module and
		/// clears FModule, so Open can load again.
		/// </summary>
		public void Close()
		{
			if (FOpened)
			{
				if (FSession != null)
					CloseSession();
				SBPKCS11Base.__Global.ModuleList.UnloadModule(FModule);
				FModule = null;
				FOpened = false;
			}
		}
		
		/// <summary>
		/// The license check runs on every call, even when already open. A null or empty DLL name
		/// throws; otherwise the module is loaded and FOpened is set.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey();
			if (FOpened)
				return;
			if ((FDLLName != null? FDLLName.Length : 0) == 0)
				throw new EPKCS11ManagerError("No PKCS#11 provider DLL has been specified");
			FModule = SBPKCS11Base.__Global.ModuleList.LoadModule(FDLLName, true);
			FOpened = true;
		}
		
		/// <summary>
		/// Throws if Open has not run. A non-null session becomes FSession and has the consumer
		/// added to its slot. RefreshObjects then rebuilds the object list from FSession.
		/// </summary>
		public TElPKCS11SessionInfo OpenSession(int SlotIndex, bool ReadOnly)
		{
			TElPKCS11SessionInfo Result;
			
			if (!FOpened)
				throw new EPKCS11ManagerError("PKCS#11 storage is not opened", -1, 0);
				
			Result = FModule.OpenSession(SlotIndex, ReadOnly, FPKCS11Consumer);
			
			if (Result != null)
			{
				FSession = Result;
				Result.Slot.AddConsumer(FPKCS11Consumer);
			}

			RefreshObjects();
			
			return Result;
		}
		
		/// <summary>
		/// Undoes OpenSession in reverse: removes the consumer from the slot, closes the session in
		/// the module, then clears FSession. It uses FSession directly, so a session must be open.
		/// </summary>
		public void CloseSession()
		{
			if (!FOpened)
				throw new EPKCS11ManagerError("PKCS#11 storage is not opened", -1, 0);
				
			FSession.Slot.RemoveConsumer(FPKCS11Consumer);
			FModule.CloseSession(FSession);
			FSession = null;
		}
		
		/// <summary>
		/// Linear search for the first cached object with this token handle; returns -1 if there is
		/// none.
		/// </summary>
		public int IndexOfObject(uint Handle)
		{
			int Result;
			int I;
			
			Result = -1;
			for (I = 0; I <= FObjects.Count - 1; I++)
			{
				if (((TElPKCS11Object)(FObjects[I])).Handle == Handle)
				{
					Result = I;
					break;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Matches by reference, not by handle.
		/// </summary>
		public int IndexOfObject(TElPKCS11Object AnObject)
		{
			int Result;
			int I;
			
			Result = -1;
			for (I = 0; I <= FObjects.Count - 1; I++)
			{
				if (FObjects[I] == AnObject)
				{
					Result = I;
					break;
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Destroys the object on the token but leaves FObjects as it is, so the cached entry stays
		/// until RefreshObjects rebuilds the list.
		/// </summary>
		public void RemoveObject(uint Handle)
		{
			SBPKCS11Base.__Global.PKCS11CheckError(22, SBPKCS11Base.__Global.C_DestroyObject(FModule.HLib, FSession.Handle, Handle));
		}
		public void RemoveObject(TElPKCS11Object AnObject)
		{
			// A null object or handle 0 is ignored.
			if ((AnObject == null) || (AnObject.Handle == 0))
				return;
			RemoveObject(AnObject.Handle);
		}
		/// <summary>
		/// Rebuilds FObjects from every object the session can see, using an empty template.
		/// Handles arrive in batches of 16, and each object's type is chosen from its class
		/// attribute. The list is cleared first, so a failed search leaves it empty. Status 18 or
		/// 19 from init is passed over without error.
		/// </summary>
		public void RefreshObjects()
		{
			uint Result;
			uint[] Handles = new uint[16];
			uint ObjectCount = 0;
			uint Len;
			uint Class;
			byte[] temp;
			TElPKCS11Object NewObj;

			if (!FOpened)
				throw new EElCertStorageError("PKCS#11 storage is not opened", -1, 0);
				
			ClearObjects();
			Result = SBPKCS11Base.__Global.C_FindObjectsInit(FModule.HLib, FSession.Handle, IntPtr.Zero, 0);
			if (Result == CKR.CKR_OK)
			{
				while (true)
				{
					GCHandle gch = GCHandle.Alloc(Handles,GCHandleType.Pinned);
					Result = SBPKCS11Base.__Global.C_FindObjects(FModule.HLib, FSession.Handle, Handles, (uint)Handles.Length, ref ObjectCount);
					gch.Free();
					if ((Result != CKR.CKR_OK) || (ObjectCount == 0))
						break;
					for (int i = 0, loopTo = (int)(ObjectCount - 1); i <= loopTo; i++)
					{
						temp = GetObjectAttribute(FSession.Handle, Handles[i], CKA.CKA_CLASS);
						Len = (uint)(temp != null? temp.Length : 0);
						if (Len >= 4)
							Class = (uint)temp[3] << 24 | (uint)temp[2] << 16 | (uint)temp[1] << 8 | (uint)temp[0];
						else
							Class = CKO.CKO_VENDOR_DEFINED;
						
						switch (Class)
						{
							case CKO.CKO_DATA:
								NewObj = new TElPKCS11DataObject(this);
								break;
							case CKO.CKO_CERTIFICATE:
								NewObj = new TElPKCS11CertificateObject(this);
								break;
							case CKO.CKO_PUBLIC_KEY:
								NewObj = new TElPKCS11PublicKeyObject(this);
								break;
							case CKO.CKO_PRIVATE_KEY:
								NewObj = new TElPKCS11PrivateKeyObject(this);
								break;
							case CKO.CKO_SECRET_KEY:
								NewObj = new TElPKCS11SecretKeyObject(this);
								break;
							default:
								NewObj = new TElPKCS11Object(this);
								break;
						}
						
						NewObj.FHandle = Handles[i];
						NewObj.LoadProperties();
						
						FObjects.Add(NewObj);
					}
					// A short batch ends the search. With 20 objects, the calls return 16 then 4,
					// and 4 < 16 stops the loop. With exactly 16, the next call returns 0 and the
					// earlier check stops it.
					if (ObjectCount < Handles.Length)
						break;
				}
				SBPKCS11Base.__Global.C_FindObjectsFinal(FModule.HLib, FSession.Handle);
			}
			else if ((Result != 18) && (Result != 19))
			{
				SBPKCS11Base.__Global.PKCS11CheckError(26, Result);
			}
		}
		
		/// <summary>
		/// Checks that storage is open and that the index lies in 0..Count-1, then destroys that
		/// object on the token without removing it from the list.
		/// </summary>
		public void RemoveObject(int Index)
		{
			if (!FOpened)
				throw new EPKCS11ManagerError("PKCS#11 storage is not opened", -1, 0);
			
			if ((Index < 0) || (Index > FObjects.Count - 1))
				throw new EPKCS11ManagerError("Index out of bounds", Marshal.GetLastWin32Error(), 0);				
				
			RemoveObject(((TElPKCS11Object)(FObjects[Index])).Handle);
		}
		
		/// <summary>
		/// Only TElPKCS11DataObject is handled; any other object returns false and nothing is sent
		/// to the token. For a data object, the template holds the class, a token flag of true, the
		/// label, the application and a copy of the value. On success, the new handle is stored,
		/// properties are reloaded and the object is appended to FObjects.
		/// </summary>
		public bool AddObject(TElPKCS11Object AnObject)
		{
			bool Result = false;
			
			if (AnObject is TElPKCS11DataObject)
			{
				TPKCS11Attribute[] Template = new TPKCS11Attribute[0];
				byte _true = 1;
				ulong Temp;
				uint NewHandle = 0;
				
				Temp = CKO.CKO_DATA;
				GCHandle gch = GCHandle.Alloc(Temp, GCHandleType.Pinned);
				// The class is held in a ulong but sent with the module's long-int size as its
				// length.
				SBPKCS11Base.__Global.PKCS11AddAttribute(ref Template, CKA.CKA_CLASS, gch.AddrOfPinnedObject(), (uint)FModule.PlatformLongIntSize);
				GCHandle gch2 = GCHandle.Alloc(_true, GCHandleType.Pinned);
				SBPKCS11Base.__Global.PKCS11AddAttribute(ref Template, CKA.CKA_TOKEN, gch2.AddrOfPinnedObject(), 1);
				
				string label255 = ((TElPKCS11DataObject)(AnObject)).Label_;
				byte[] temp255 = SBUtils.__Global.BytesOfString(label255);
				GCHandle gch255 = GCHandle.Alloc(temp255, GCHandleType.Pinned);
				SBPKCS11Base.__Global.PKCS11AddAttribute(ref Template, CKA.CKA_LABEL, Marshal.UnsafeAddrOfPinnedArrayElement(temp255, 0), (System.UInt32)(temp255 != null ? temp255.Length : 0));
				
				string application255 = ((TElPKCS11DataObject)(AnObject)).Application;
				byte[] temp256 = SBUtils.__Global.BytesOfString(application255);
				GCHandle gch256 = GCHandle.Alloc(temp256, GCHandleType.Pinned);
				SBPKCS11Base.__Global.PKCS11AddAttribute(ref Template, CKA.CKA_APPLICATION, Marshal.UnsafeAddrOfPinnedArrayElement(temp256, 0), (System.UInt32)(temp256 != null ? temp256.Length : 0));
				
				int Len = (((TElPKCS11DataObject)(AnObject)).Value != null ? ((TElPKCS11DataObject)(AnObject)).Value.Length : 0);
				byte[] temp257 = new byte[0];
				SBUtils.__Global.SetLength(ref temp257, Len);
				SBUtils.__Global.Move(((TElPKCS11DataObject)(AnObject)).Value, 0, temp257, 0, Len);
				GCHandle gch257 = GCHandle.Alloc(temp257, GCHandleType.Pinned);
				SBPKCS11Base.__Global.PKCS11AddAttribute(ref Template, CKA.CKA_VALUE, Marshal.UnsafeAddrOfPinnedArrayElement(temp257, 0), (System.UInt32)Len);
				
				
				GCHandle gch258 = GCHandle.Alloc(Template);
				try
				{
					SBPKCS11Base.__Global.PKCS11CheckError(20, SBPKCS11Base.__Global.C_CreateObject(FModule.HLib, FSession.Handle, Template, (System.UInt32)(Template != null ? Template.Length : 0), ref NewHandle));
				}
				finally
				{
					gch258.Free();
				}
				((TElPKCS11DataObject)AnObject).FHandle = NewHandle;
				AnObject.LoadProperties();
				FObjects.Add(AnObject);
				
				// The attribute buffers stay pinned until after C_CreateObject and LoadProperties
				// have run.
				gch.Free();
				gch2.Free();
				gch255.Free();
				gch256.Free();
				gch257.Free();
				
				Result = true;
			}
			
			return Result;
		}
		
		/// <summary>
		/// Indexer exposed under the name Objects. An out-of-range index fails in ArrayList's own
		/// check.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Objects")]
		public TElPKCS11Object this[int Index]
		{
			get
			{
				return GetObjects(Index);
			}
		}
		
		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		
		public TElPKCS11Module Module
		{
			get
			{
				return FModule;
			}
		}
		
		public string DLLName
		{
			get
			{
				return FDLLName;
			}
			set
			{
				SetDLLName(value);
			}
		}
		
		/// <summary>
		/// Handlers are combined into FOnNotification, which DoNotification invokes with the abort
		/// flag passed by reference.
		/// </summary>
		public event TElPKCSNotifyEvent OnNotification
		{
			add
			{
				FOnNotification = (TElPKCSNotifyEvent)System.Delegate.Combine(FOnNotification, value);
			}
			remove
			{
				FOnNotification = (TElPKCSNotifyEvent)System.Delegate.Remove(FOnNotification, value);
			}
		}
	}
}
