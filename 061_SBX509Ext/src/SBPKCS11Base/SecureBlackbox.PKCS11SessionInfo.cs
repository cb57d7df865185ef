/*
 * Wraps one PKCS#11 session on a slot. It opens and closes the session, logs users in and out, and
 * keeps a list of wrappers for the token's objects. Objects enter the list by enumeration through
 * RefreshObjectList, by creation through C_CreateObject, by copying, or by wrapping an existing
 * handle. AddObjectToList picks each wrapper's class from the object's class attribute. In
 * on-demand mode the native session exists only between AcquireSession and ReleaseSession, which
 * nest by a counter and replay a stored PIN on every reopen. Login state is counted per slot, so
 * only the first login and the last logout reach the token.
 */
using System;
using System.Security;
using System.Collections;
using System.Runtime.CompilerServices;
using SBSharedResource;
using SBPKCS11Common;
using SBUtils;

namespace SBPKCS11Base
{
	[SBTypes.PopulateAsyncMethods(true)]
	public partial class TElPKCS11SessionInfo: TSBDisposableBase
	{
		// precalculated token properties
		protected internal bool[] FTokenProps = new bool[6] ;
		protected internal TElPKCS11Consumer FConsumer;
		protected internal TElPKCS11SlotInfo FSlot;
		protected internal TElPKCS11Module FModule;
		/// <summary>
		/// Native session handle. Close sets it to 0 and returns false when it is already 0.
		/// </summary>
		protected internal uint FHandle;
		protected internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
		/// <summary>
		/// Wrappers owned by this session. ClearObjectInstances and Destroy free them, and
		/// ReleaseObject leaves anything found here alive.
		/// </summary>
		protected internal ArrayList FObjectList;
		/// <summary>
		/// Write lock taken by ClearObjectInstances while it frees and clears the object list.
		/// </summary>
		protected internal TElSharedResource FSharedResource;
		protected internal TSBPKCS11TokenAccessMode FTokenAccessMode;
		/// <summary>
		/// When true, AcquireSession and ReleaseSession open and close the native session. When
		/// false, both return at once and Close ends the session directly.
		/// </summary>
		protected internal bool FOnDemandMode;
		protected internal bool FOpened;
		/// <summary>
		/// Nesting depth of AcquireSession calls in on-demand mode. Only the move from 0 to 1 opens
		/// the session, and only the release at depth 1 closes it.
		/// </summary>
		protected internal int FAcquiredCount;
		/// <summary>
		/// Whether this session has logged in. In on-demand mode it makes AcquireSession log in
		/// again on each reopen.
		/// </summary>
		protected internal bool FLoggedIn;
		/// <summary>
		/// PIN from the last on-demand Login, which AcquireSession replays. Logout sets it to
		/// empty.
		/// </summary>
		protected internal string FLastPIN;
		protected internal int FUserType;
		/// <summary>
		/// Flags passed unchanged to C_OpenSession by AcquireSession.
		/// </summary>
		protected internal uint FOpenFlags;
		/// <summary>
		/// Chooses whether AcquireSession registers the module's notification callback. The
		/// constructor sets it to true.
		/// </summary>
		protected internal bool FRequestNotifications;
		
		/// <summary>
		/// Returns the assigned provider, or the shared PKCS#11 provider from the global helper
		/// when none is set.
		/// </summary>
		[SecuritySafeCritical]
		protected internal SBCryptoProv.TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			if (FCryptoProvider != null)
			{
				return FCryptoProvider;
			}
			else
			{
				return SBCryptoProvPKCS11.__Global.PKCS11CryptoProvider();
			}
		}
		
		/// <summary>
		/// Resets all six token flags, then sets some of them from the slot's token model and
		/// manufacturer strings. Index 0 is set for two models compared exactly, indices 1 to 4
		/// together for one model found as a substring, and index 5 for another substring. Within
		/// this class, index 4 is the only one read directly, where it adds an attribute in the
		/// full AddObject overload.
		/// </summary>
		[SecuritySafeCritical]
		protected internal void UpdateTokenInfo()
		{
			int i;
			for (i = 0; i <= 5; i++)
				FTokenProps[i] = false;
			if (SBUtils.__Global.CompareStr(FSlot.TokenModel, "Certgate microSD") == 0)
				FTokenProps[0] = true;
			if ((SBUtils.__Global.CompareStr(FSlot.SlotManufacturerID, "KOBIL Systems GmbH") == 0) && (SBUtils.__Global.CompareStr(FSlot.TokenModel, "4.3B") == 0))
				FTokenProps[0] = true;
			if (SBStrUtils.__Global.StringIndexOf(Slot.TokenModel, "eToken CardOS") >= 0)
			{
				FTokenProps[1] = true;
				FTokenProps[2] = true;
				FTokenProps[3] = true;
				FTokenProps[4] = true;
			}
			if (SBStrUtils.__Global.StringIndexOf(Slot.TokenModel, "ACOS5-64") >= 0)
				FTokenProps[5] = true;
		}
		
		/// <summary>
		/// Scans List for the first object of ObjectType whose subject or key ID equals the one
		/// asked for. A field that is empty on the object never counts against it, and a non-empty
		/// mismatching field rejects the object only when its MustMatch flag is set. Example:
		/// searching subject S and ID K, an object with an empty subject and ID K is accepted. One
		/// with subject T and ID K is rejected when SubjectMustMatch is true and accepted when it
		/// is false. Returns null when nothing qualifies.
		/// </summary>
		[SecuritySafeCritical]
		protected internal TElPKCS11Object InternalGetObjectBySubjectOrID(ArrayList List, TSBPKCS11ObjectType ObjectType, byte[] Subject, byte[] ID, bool SubjectMustMatch, bool IDMustMatch)
		{
			int i;
			byte[] objSubject, objKeyID;
			bool subjectMatches, idMatches, subjectEmpty, idEmpty, subjectAccepted, idAccepted;
			TElPKCS11Object result = null;
			for (i = 0; i <= List.Count - 1; i++)
			{
				if ((List[i] as TElPKCS11Object).FObjectType == ObjectType)
				{
					// Both fields start empty for each object, so a type without one of them, or a
					// failed read, leaves that field empty and therefore accepted.
					objSubject = SBUtils.__Global.EmptyArray();
					objKeyID = SBUtils.__Global.EmptyArray();
					try
					{
						switch (ObjectType)
						{
							case TSBPKCS11ObjectType.otX509Certificate:
								objSubject = (List[i] as TElPKCS11X509CertificateObject).Subject;
								break;
							case TSBPKCS11ObjectType.otWTLSCertificate:
								objSubject = (List[i] as TElPKCS11WTLSCertificateObject).Subject;
								break;
							case TSBPKCS11ObjectType.otPublicKey:
								objSubject = (List[i] as TElPKCS11PublicKeyObject).Subject;
								break;
							case TSBPKCS11ObjectType.otPrivateKey:
								objSubject = (List[i] as TElPKCS11PrivateKeyObject).Subject;
								break;
						}
						// A subject that is a single zero byte, or equal to the bytes of "0\0", is
						// treated as empty, so it neither matches nor rejects.
						if (SBUtils.__Global.CompareContent(objSubject, SBUtils.__Global.GetByteArrayFromByte(0)))
							objSubject = SBUtils.__Global.EmptyArray();
						else if (SBUtils.__Global.CompareContent(objSubject, SBUtils.__Global.BytesOfString("0\0")))
							objSubject = SBUtils.__Global.EmptyArray();
					}
					catch (Exception exception)
					{
						// The handler decides whether a failed attribute read is rethrown. When it
						// is not, the field stays empty and the search goes on.
						if (SBUtils.__Global.DefaultExceptionHandler(exception))
							throw;
					}
					try
					{
						// WTLS certificates have no key ID read here, so for them only the subject
						// can produce a match.
						switch (ObjectType)
						{
							case TSBPKCS11ObjectType.otX509Certificate:
								objKeyID = (List[i] as TElPKCS11X509CertificateObject).KeyID;
								break;
							case TSBPKCS11ObjectType.otPublicKey:
								objKeyID = (List[i] as TElPKCS11PublicKeyObject).KeyID;
								break;
							case TSBPKCS11ObjectType.otPrivateKey:
								objKeyID = (List[i] as TElPKCS11PrivateKeyObject).KeyID;
								break;
						}
					}
					catch (Exception exception)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(exception))
							throw;
					}
					// A null value counts as empty, the same as a zero-length one.
					subjectEmpty = (objSubject != null ? objSubject.Length : 0) == 0;
					idEmpty = (objKeyID != null ? objKeyID.Length : 0) == 0;
					subjectMatches = SBUtils.__Global.CompareContent(Subject, objSubject);
					idMatches = SBUtils.__Global.CompareContent(ID, objKeyID);
					subjectAccepted = subjectMatches ? true : subjectEmpty;
					idAccepted = idMatches ? true : idEmpty;
					// The last term demands an exact match on at least one field, so being
					// accepted through empty fields alone is never enough.
					if ((subjectAccepted || !SubjectMustMatch) && (idAccepted || !IDMustMatch) && (subjectMatches || idMatches))
					{
						result = List[i] as TElPKCS11Object;
						break;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Wraps the token object with this handle in the class of its CKA_CLASS (and, for a
		/// certificate, its CKA_CERTIFICATE_TYPE) and adds it to List; returns its index there.
		/// </summary>
		[SecuritySafeCritical]
		protected internal int AddObjectToList(uint Handle, ArrayList List)
		{
			// A failed read gives 0x80000000, which no case below matches, so the object gets the
			// base wrapper class.
			uint objClass = ReadULongAttribute(Handle, __Global.CKA_CLASS, 0x80000000);
			TElPKCS11Object.MetaClass objMeta;
			switch (objClass)
			{
				case 0: objMeta = TElPKCS11DataObject.MetaClass.Instance; break;
				case 1:
					// A certificate whose type cannot be read gets 0 as its type. Any type other
					// than the two listed gets the X.509 certificate wrapper.
					switch (ReadULongAttribute(Handle, __Global.CKA_CERTIFICATE_TYPE, 0))
					{
						case __Global.CKC_X_509_ATTR_CERT: objMeta = TElPKCS11X509AttributeCertificateObject.MetaClass.Instance; break;
						case __Global.CKC_WTLS: objMeta = TElPKCS11WTLSCertificateObject.MetaClass.Instance; break;
						default: objMeta = TElPKCS11X509CertificateObject.MetaClass.Instance; break;
					}
					break;
				case 2: objMeta = TElPKCS11PublicKeyObject.MetaClass.Instance; break;
				case 3: objMeta = TElPKCS11PrivateKeyObject.MetaClass.Instance; break;
				case 4: objMeta = TElPKCS11SecretKeyObject.MetaClass.Instance; break;
				case 6: objMeta = TElPKCS11DomainParametersObject.MetaClass.Instance; break;
				default: objMeta = TElPKCS11Object.MetaClass.Instance; break;
			}
			// The boolean is true only in tamCompatible access mode, read at the moment the
			// wrapper is built.
			TElPKCS11Object obj = objMeta.@new(FModule, this, FSlot, Handle, (FTokenAccessMode == TSBPKCS11TokenAccessMode.tamCompatible), FCryptoProvider) as TElPKCS11Object;
			// ArrayList.Add returns the new entry's position, which becomes this method's result.
			return List.Add(obj);
		}

		/// <summary>
		/// A CK_ULONG attribute (its low 32 bits), or Default when the token can't give it.
		/// </summary>
		uint ReadULongAttribute(uint Handle, uint AttrType, uint Default)
		{
			try
			{
				// FHandle is the session and Handle is the object. A value shorter than four bytes
				// yields Default. Otherwise only its first four bytes are read, in the host's byte
				// order, through BitConverter.
				byte[] v = __Global.GetAttributeValue(FModule.HLib, FHandle, Handle, AttrType);
				return (v.Length >= 4) ? BitConverter.ToUInt32(v, 0) : Default;
			}
			catch (EElPKCS11Error)
			{
				// Only PKCS#11 errors are mapped to Default; any other exception leaves the
				// method.
				return Default;
			}
		}

		/// <summary>
		/// Index goes straight to the ArrayList, so an out-of-range value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		[SecuritySafeCritical]
		protected internal TElPKCS11Object GetObjects(int Index)
		{
			return FObjectList[Index] as TElPKCS11Object;
		}
		
		[SecuritySafeCritical]
		protected internal int GetObjectCount()
		{
			return FObjectList.Count;
		}
		
		/// <summary>
		/// Valid indices are 0 to 5; others throw IndexOutOfRangeException. All flags read false
		/// until UpdateTokenInfo runs.
		/// </summary>
		[SecuritySafeCritical]
		protected internal bool GetTokenProp(int Index)
		{
			return FTokenProps[Index];
		}
		
		/// <summary>
		/// Starts closed, not logged in, not on-demand, in tamCompatible mode, with an empty object
		/// list and notifications requested. Slot, module and handle keep their default values
		/// here.
		/// </summary>
		public TElPKCS11SessionInfo() 
		{
			FCryptoProvider = null;
			FSharedResource = new TElSharedResource();
			FTokenAccessMode = TSBPKCS11TokenAccessMode.tamCompatible;
			FObjectList = new ArrayList();
			FOnDemandMode = false;
			FOpened = false;
			FLoggedIn = false;
			FAcquiredCount = 0;
			FRequestNotifications = true;
		}
		
		/// <summary>
		/// Frees the assigned crypto provider, so a provider set through CryptoProvider belongs to
		/// this session from then on. Wrappers are freed before the list holding them. The shared
		/// resource goes last because ClearObjectInstances locks it. Objects on the token itself
		/// are not destroyed.
		/// </summary>
		public override void Destroy()
		{
			object obj;
			if (FCryptoProvider != null)
			{
				obj = FCryptoProvider;
				SBUtils.__Global.FreeAndNil(ref obj);
				FCryptoProvider = (SBCryptoProv.TElCustomCryptoProvider)obj;
			}
			ClearObjectInstances();
			obj = FObjectList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FObjectList = (ArrayList)obj;
			obj = FSharedResource;
			SBUtils.__Global.FreeAndNil(ref obj);
			FSharedResource = (TElSharedResource)obj;
			base.Destroy();
		}
		
		/// <summary>
		/// Creates the object on the token through the ref overload below and appends its wrapper
		/// to the object list. Returns the new index, or -1 if no wrapper came back.
		/// </summary>
		[SecurityCritical]
		public int AddObject(TSBPKCS11ObjectType ObjectType, bool Token, bool Private, bool Modifiable, TElPKCS11AttributeList Attributes)
		{
			TElPKCS11Object newObj = null;
			AddObject(ObjectType, Token, Private, Modifiable, Attributes, ref newObj);
			int index;
			if (newObj != null)
				index = FObjectList.Add(newObj);
			else
				index = -1;
			return index;
		}
		
		/// <summary>
		/// Same as above, but goes through the overload that sets no private or modifiable
		/// attribute.
		/// </summary>
		[SecurityCritical]
		public int AddObject(TSBPKCS11ObjectType ObjectType, bool Token, TElPKCS11AttributeList Attributes)
		{
			TElPKCS11Object newObj = null;
			AddObject(ObjectType, Token, Attributes, ref newObj);
			int index;
			if (newObj != null)
				index = FObjectList.Add(newObj);
			else
				index = -1;
			return index;
		}
		
		/// <summary>
		/// Builds a template from a copy of Attributes, so the caller's list is left unchanged, and
		/// creates the object with C_CreateObject on this session. The template ends up as class,
		/// token flag, the caller's attributes, the certificate-type attribute for certificates,
		/// the private flag, and the modifiable flag when token flag 4 is set. Unsupported types
		/// throw before anything reaches the token. NewObj receives the wrapper, but the wrapper is
		/// not added to the object list.
		/// </summary>
		[SecurityCritical]
		public void AddObject(TSBPKCS11ObjectType ObjectType, bool Token, bool Private, bool Modifiable, TElPKCS11AttributeList Attributes, ref TElPKCS11Object NewObj)
		{
			TElPKCS11AttributeList attrs;
			uint objHandle = 0;
			TElPKCS11Object.MetaClass objClass;
			uint classValue;
			byte[] buffer = null;
			NewObj = null;
			attrs = new TElPKCS11AttributeList(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize);
			try
			{
				if (Attributes != null)
					attrs.Assign(Attributes);
				switch (ObjectType)
				{
					case TSBPKCS11ObjectType.otData:
						objClass = TElPKCS11DataObject.MetaClass.Instance;
						classValue = 0;
						break;
					case TSBPKCS11ObjectType.otCertificate:
					case TSBPKCS11ObjectType.otX509Certificate:
						objClass = TElPKCS11X509CertificateObject.MetaClass.Instance;
						classValue = 1;
						// Each certificate kind adds attribute 0x80 with its own value: 0 here, 2
						// for WTLS and 1 for attribute certificates.
						attrs.Add((uint)0x80, (uint)0);
						break;
					case TSBPKCS11ObjectType.otWTLSCertificate:
						objClass = TElPKCS11WTLSCertificateObject.MetaClass.Instance;
						classValue = 1;
						attrs.Add((uint)0x80, (uint)2);
						break;
					case TSBPKCS11ObjectType.otAttributeCertificate:
						objClass = TElPKCS11X509AttributeCertificateObject.MetaClass.Instance;
						classValue = 1;
						attrs.Add((uint)0x80, (uint)1);
						break;
					case TSBPKCS11ObjectType.otPublicKey:
						objClass = TElPKCS11PublicKeyObject.MetaClass.Instance;
						classValue = 2;
						break;
					case TSBPKCS11ObjectType.otPrivateKey:
						objClass = TElPKCS11PrivateKeyObject.MetaClass.Instance;
						classValue = 3;
						break;
					case TSBPKCS11ObjectType.otSecretKey:
						objClass = TElPKCS11SecretKeyObject.MetaClass.Instance;
						classValue = 4;
						break;
					case TSBPKCS11ObjectType.otDomainParameters:
						objClass = TElPKCS11DomainParametersObject.MetaClass.Instance;
						classValue = 6;
						break;
					case TSBPKCS11ObjectType.otHardwareFeature:
					case TSBPKCS11ObjectType.otMechanism:
					case TSBPKCS11ObjectType.otOTPKey:
						throw new EElPKCS11ModuleError("Unsupported object type");
					default:
						throw new EElPKCS11ModuleError("Unsupported object type");
				}
				// The token flag goes in at position 0, then the class value in front of it, so
				// class ends first and the token flag second.
				attrs.Insert(0, 1, Token);
				attrs.Insert(0, 0, classValue);
				attrs.Add(2, Private);
				// Added only when UpdateTokenInfo set flag 4 for this token model.
				if (FTokenProps[4])
					attrs.Add((uint)0x170, Modifiable);
				int size = 0;
				// The first call, with a null pointer, only reports the needed size. The second
				// call fills a buffer of that size.
				attrs.Serialize(IntPtr.Zero, ref size);
				SBUtils.__Global.SetLength(ref buffer, size);
				// The buffer is pinned so its address stays fixed while the serialized template
				// and C_CreateObject use it. The finally below unpins it on every path.
				System.Runtime.InteropServices.GCHandle bufferHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
				IntPtr bufferPtr;
				try
				{
					bufferPtr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0);
					attrs.Serialize(bufferPtr, ref size);
					int res = (int)__Global.C_CreateObject(FModule.HLib, Handle, bufferPtr, (uint)(attrs.Count), ref objHandle);
					// A result of 6 from the first attempt leads to exactly one more attempt with
					// the same template. Whatever the second attempt returns is then checked.
					if (res == 6)
						res = (int)__Global.C_CreateObject(FModule.HLib, Handle, bufferPtr, (uint)(attrs.Count), ref objHandle);
					__Global.PKCS11CheckError(FModule.HLib, 20, (uint)res);
				}
				finally
				{
					bufferHandle.Free();
				}
				// NewObj was cleared at the start, so it stays null if the check above raises.
				NewObj = objClass.@new(FModule, this, Slot, objHandle, (FTokenAccessMode == TSBPKCS11TokenAccessMode.tamCompatible), FCryptoProvider) as TElPKCS11Object;
			}
			finally
			{
				// The working template is freed on every path, including the unsupported-type
				// throw.
				object obj = attrs;
				SBUtils.__Global.FreeAndNil(ref obj);
				attrs = (TElPKCS11AttributeList)obj;
				buffer = null;
			}
		}
		
		/// <summary>
		/// Same steps as the overload above, but without the private and modifiable attributes. The
		/// template is class, token flag, the caller's attributes and, for certificates, the type
		/// attribute.
		/// </summary>
		[SecurityCritical]
		public void AddObject(TSBPKCS11ObjectType ObjectType, bool Token, TElPKCS11AttributeList Attributes, ref TElPKCS11Object NewObj)
		{
			TElPKCS11AttributeList attrs;
			uint objHandle = 0;
			TElPKCS11Object.MetaClass objClass;
			uint classValue;
			byte[] buffer = null;
			NewObj = null;
			attrs = new TElPKCS11AttributeList(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize);
			try
			{
				if (Attributes != null)
					attrs.Assign(Attributes);
				switch (ObjectType)
				{
					case TSBPKCS11ObjectType.otData:
						objClass = TElPKCS11DataObject.MetaClass.Instance;
						classValue = 0;
						break;
					case TSBPKCS11ObjectType.otCertificate:
					case TSBPKCS11ObjectType.otX509Certificate:
						objClass = TElPKCS11X509CertificateObject.MetaClass.Instance;
						classValue = 1;
						attrs.Add((uint)0x80, (uint)0);
						break;
					case TSBPKCS11ObjectType.otWTLSCertificate:
						objClass = TElPKCS11WTLSCertificateObject.MetaClass.Instance;
						classValue = 1;
						attrs.Add((uint)0x80, (uint)2);
						break;
					case TSBPKCS11ObjectType.otAttributeCertificate:
						objClass = TElPKCS11X509AttributeCertificateObject.MetaClass.Instance;
						classValue = 1;
						attrs.Add((uint)0x80, (uint)1);
						break;
					case TSBPKCS11ObjectType.otPublicKey:
						objClass = TElPKCS11PublicKeyObject.MetaClass.Instance;
						classValue = 2;
						break;
					case TSBPKCS11ObjectType.otPrivateKey:
						objClass = TElPKCS11PrivateKeyObject.MetaClass.Instance;
						classValue = 3;
						break;
					case TSBPKCS11ObjectType.otSecretKey:
						objClass = TElPKCS11SecretKeyObject.MetaClass.Instance;
						classValue = 4;
						break;
					case TSBPKCS11ObjectType.otDomainParameters:
						objClass = TElPKCS11DomainParametersObject.MetaClass.Instance;
						classValue = 6;
						break;
					case TSBPKCS11ObjectType.otHardwareFeature:
					case TSBPKCS11ObjectType.otMechanism:
					case TSBPKCS11ObjectType.otOTPKey:
						throw new EElPKCS11ModuleError("Unsupported object type");
					default:
						throw new EElPKCS11ModuleError("Unsupported object type");
				}
				attrs.Insert(0, 1, Token);
				attrs.Insert(0, 0, classValue);
				int size = 0;
				attrs.Serialize(IntPtr.Zero, ref size);
				SBUtils.__Global.SetLength(ref buffer, size);
				System.Runtime.InteropServices.GCHandle bufferHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
				IntPtr bufferPtr;
				try
				{
					bufferPtr = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0);
					attrs.Serialize(bufferPtr, ref size);
					int res = (int)__Global.C_CreateObject(FModule.HLib, Handle, bufferPtr, (uint)(attrs.Count), ref objHandle);
					if (res == 6)
						res = (int)__Global.C_CreateObject(FModule.HLib, Handle, bufferPtr, (uint)(attrs.Count), ref objHandle);
					__Global.PKCS11CheckError(FModule.HLib, 20, (uint)res);
				}
				finally
				{
					bufferHandle.Free();
				}
				NewObj = objClass.@new(FModule, this, Slot, objHandle, (FTokenAccessMode == TSBPKCS11TokenAccessMode.tamCompatible), FCryptoProvider) as TElPKCS11Object;
			}
			finally
			{
				object obj = attrs;
				SBUtils.__Global.FreeAndNil(ref obj);
				attrs = (TElPKCS11AttributeList)obj;
				buffer = null;
			}
		}
		
		/// <summary>
		/// Wraps a handle of an object already on the token, choosing the class from its
		/// attributes, and appends the wrapper. Duplicates are not checked, so two calls with one
		/// handle give two wrappers.
		/// </summary>
		[SecuritySafeCritical]
		public int AddGeneratedObject(uint Handle)
		{
			return AddObjectToList(Handle, FObjectList);
		}
		
		/// <summary>
		/// Destroys the object on the token through its owning session's handle, then unlists and
		/// frees the wrapper. The token call comes first, so if its check raises, the wrapper stays
		/// listed.
		/// </summary>
		[SecuritySafeCritical]
		public void RemoveObject(int Index)
		{
			TElPKCS11Object obj = FObjectList[Index] as TElPKCS11Object;
			__Global.PKCS11CheckError(FModule.HLib, 22, __Global.C_DestroyObject(FModule.HLib, ((TElPKCS11SessionInfo)(obj.FSession)).Handle, obj.FHandle));
			FObjectList.RemoveAt(Index);
			object freed = obj;
			SBUtils.__Global.FreeAndNil(ref freed);
			obj = (TElPKCS11Object)freed;
		}
		
		/// <summary>
		/// An unlisted wrapper is still destroyed on the token and freed when it belongs to this
		/// session, either as the same instance or through a session with the same handle.
		/// Otherwise nothing happens. The caller's reference is not cleared, since Obj is not
		/// passed by ref.
		/// </summary>
		[SecuritySafeCritical]
		public void RemoveObject(TElPKCS11Object Obj)
		{
			int index = FObjectList.IndexOf(Obj);
			if (index >= 0)
				RemoveObject(index);
			else if ((Obj.FSession == this) || ((Obj.FSession != null) && (((TElPKCS11SessionInfo)(Obj.FSession)).Handle == Handle)))
			{
				__Global.PKCS11CheckError(FModule.HLib, 22, __Global.C_DestroyObject(FModule.HLib, Handle, Obj.FHandle));
				object freed = Obj;
				SBUtils.__Global.FreeAndNil(ref freed);
				Obj = (TElPKCS11Object)freed;
			}
		}
		
		/// <summary>
		/// Removes and destroys only the first listed wrapper with this object handle. An unknown
		/// handle is ignored.
		/// </summary>
		[SecuritySafeCritical]
		public void RemoveObjectByHandle(uint Handle)
		{
			int i;
			int index = -1;
			for (i = 0; i <= FObjectList.Count - 1; i++)
			{
				if ((FObjectList[i] as TElPKCS11Object).FHandle == Handle)
				{
					index = i;
					break;
				}
			}
			if (index >= 0)
				RemoveObject(index);
		}
		
		/// <summary>
		/// Always removes index 0, because each removal shifts the rest down. Every listed object
		/// is destroyed on the token, unlike ClearObjectInstances, which frees wrappers only.
		/// </summary>
		[SecuritySafeCritical]
		public void ClearObjects()
		{
			while (ObjectCount > 0)
				RemoveObject(0);
		}
		
		/// <summary>
		/// The source wrapper makes the clone with the given flags and attributes, and the clone is
		/// appended to this session's list. Returns its index.
		/// </summary>
		[SecuritySafeCritical]
		public int CopyObject(int Index, bool Token, bool Private, bool Modifiable, TElPKCS11AttributeList Attributes)
		{
			TElPKCS11Object source = this[Index];
			TElPKCS11Object copy = source.Clone(Token, Private, Modifiable, Attributes);
			return FObjectList.Add(copy);
		}
		
		/// <summary>
		/// Throws when Obj is not in this session's list.
		/// </summary>
		[SecuritySafeCritical]
		public int CopyObject(TElPKCS11Object Obj, bool Token, bool Private, bool Modifiable, TElPKCS11AttributeList Attributes)
		{
			int index = FObjectList.IndexOf(Obj);
			if (index < 0)
				throw new EElPKCS11ModuleError("Object not found");
			return CopyObject(index, Token, Private, Modifiable, Attributes);
		}
		
		/// <summary>
		/// A listed Obj yields a listed copy. An unlisted Obj is cloned without adding the copy, so
		/// the caller owns it.
		/// </summary>
		[SecuritySafeCritical]
		public void CopyObject(TElPKCS11Object Obj, bool Token, bool Private, bool Modifiable, TElPKCS11AttributeList Attributes, ref TElPKCS11Object NewObj)
		{
			int index = FObjectList.IndexOf(Obj);
			if (index >= 0)
			{
				int newIndex = CopyObject(Obj, Token, Private, Modifiable, Attributes);
				NewObj = this[newIndex];
			}
			else
				NewObj = Obj.Clone(Token, Private, Modifiable, Attributes);
		}
		
		/// <summary>
		/// Scans only the listed wrappers and never queries the token. Returns the first wrapper
		/// with this handle, or null.
		/// </summary>
		[SecuritySafeCritical]
		public TElPKCS11Object GetObjectByHandle(uint Handle)
		{
			int i;
			TElPKCS11Object result = null;
			for (i = 0; i <= ObjectCount - 1; i++)
			{
				if (this[i].Handle == Handle)
				{
					result = this[i];
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Both fields must be matched or empty on the object.
		/// </summary>
		[SecuritySafeCritical]
		public TElPKCS11Object GetObjectBySubjectOrID(TSBPKCS11ObjectType ObjectType, byte[] Subject, byte[] ID)
		{
			return GetObjectBySubjectOrID(ObjectType, Subject, ID, true, true);
		}
		
		[SecuritySafeCritical]
		public TElPKCS11Object GetObjectBySubjectOrID(TSBPKCS11ObjectType ObjectType, byte[] Subject, byte[] ID, bool SubjectMustMatch, bool IDMustMatch)
		{
			return InternalGetObjectBySubjectOrID(FObjectList, ObjectType, Subject, ID, SubjectMustMatch, IDMustMatch);
		}
		
		/// <summary>
		/// Returns the listed wrapper if there is one. Otherwise it builds a new wrapper that is
		/// not put in the list. Pass the result to ReleaseObject, which frees it only in the second
		/// case.
		/// </summary>
		[SecuritySafeCritical]
		public TElPKCS11Object AcquireObject(uint Handle)
		{
			ArrayList tempList;
			TElPKCS11Object result = GetObjectByHandle(Handle);
			if (result == null)
			{
				tempList = new ArrayList();
				try
				{
					AddObjectToList(Handle, tempList);
					if (tempList.Count > 0)
						result = tempList[0] as TElPKCS11Object;
				}
				finally
				{
					object obj = tempList;
					SBUtils.__Global.FreeAndNil(ref obj);
					tempList = (ArrayList)obj;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Listed wrappers stay alive and the caller's reference is set to null. Any other wrapper
		/// is freed.
		/// </summary>
		[SecuritySafeCritical]
		public void ReleaseObject(ref TElPKCS11Object Obj)
		{
			int i;
			bool owned = false;
			for (i = 0; i <= FObjectList.Count - 1; i++)
			{
				if (FObjectList[i] == Obj)
				{
					owned = true;
					break;
				}
			}
			if (owned)
				Obj = null;
			else
			{
				object obj = Obj;
				SBUtils.__Global.FreeAndNil(ref obj);
				Obj = (TElPKCS11Object)obj;
			}
		}
		
		[SecuritySafeCritical]
		public TElPKCS11Object AcquireObjectBySubjectOrID(TSBPKCS11ObjectType ObjectType, byte[] Subject, byte[] ID)
		{
			return AcquireObjectBySubjectOrID(ObjectType, Subject, ID, true, true);
		}
		
		/// <summary>
		/// Searches the listed wrappers first. If none qualifies, it enumerates every token object
		/// into a temporary list, searches that, and frees every temporary wrapper except the
		/// match. A match found on the token is not in the object list, so release it with
		/// ReleaseObject.
		/// </summary>
		[SecuritySafeCritical]
		public TElPKCS11Object AcquireObjectBySubjectOrID(TSBPKCS11ObjectType ObjectType, byte[] Subject, byte[] ID, bool SubjectMustMatch, bool IDMustMatch)
		{
			ArrayList tempList;
			int i;
			TElPKCS11Object result = InternalGetObjectBySubjectOrID(FObjectList, ObjectType, Subject, ID, SubjectMustMatch, IDMustMatch);
			if (result == null)
			{
				tempList = new ArrayList();
				try
				{
					RefreshObjectList(tempList);
					result = InternalGetObjectBySubjectOrID(tempList, ObjectType, Subject, ID, SubjectMustMatch, IDMustMatch);
				}
				finally
				{
					for (i = 0; i <= tempList.Count - 1; i++)
					{
						if (tempList[i] != result)
							(tempList[i] as TElPKCS11Object).Free();
					}
					object obj = tempList;
					SBUtils.__Global.FreeAndNil(ref obj);
					tempList = (ArrayList)obj;
				}
			}
			return result;
		}
		
		/// <summary>
		/// In on-demand mode only the handle is cleared and C_CloseSession is not called. Otherwise
		/// it closes the native session when the handle is non-zero and returns false when it was
		/// already 0. If DefaultExceptionHandler does not rethrow a close error, the handle is
		/// still cleared.
		/// </summary>
		[SecuritySafeCritical]
		public bool Close()
		{
			bool result;
			if (FOnDemandMode)
			{
				FHandle = 0;
				result = true;
			}
			else if (Handle != 0)
			{
				try
				{
					__Global.PKCS11CheckError(FSlot.FModule.HLib, 13, __Global.C_CloseSession(FSlot.FModule.HLib, FHandle));
				}
				catch (Exception exception)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(exception))
						throw;
				}
				FHandle = 0;
				result = true;
			}
			else
				result = false;
			return result;
		}
		
		/// <summary>
		/// In on-demand mode a second Login throws, and the PIN and user type are kept for
		/// AcquireSession to replay. The slot keeps a shared login count. Only when that count is 0
		/// does C_Login run and each consumer of the slot rescan; otherwise the count just rises.
		/// Example: two sessions log in on one slot, giving 1 after a C_Login and then 2 with no
		/// token call.
		/// </summary>
		[SecuritySafeCritical]
		public void Login(int UserType, string PIN)
		{
			if (FOnDemandMode)
			{
				if (FLoggedIn)
					throw new EElPKCS11Error("Already logged in");
				AcquireSession();
				FLastPIN = PIN;
				FUserType = UserType;
			}
			try
			{
				if (FSlot.FLoggedIn == 0)
				{
					TPKCS11SessionInfo info;
					IntPtr infoPtr;
					string pinValue;
					int pinLength;
					int pinSize = (PIN != null) ? PIN.Length : 0;
					// The PIN is passed as given when the slot needs one or when it is non-empty.
					// Otherwise an empty string of length 0 is sent.
					if (FSlot.PinNeeded() || (pinSize > 0))
					{
						pinValue = PIN;
						pinLength = pinSize;
					}
					else
					{
						pinValue = "";
						pinLength = 0;
					}
					int i;
					int res = (int)__Global.C_Login(FSlot.FModule.HLib, FHandle, UserType, pinValue, (uint)(pinLength));
					// Results 0 and 256 both let the login proceed; any other goes to the error
					// check.
					if ((res != 0) && (res != 256))
						__Global.PKCS11CheckError(FSlot.FModule.HLib, 18, (uint)res);
					info = new TPKCS11SessionInfo(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize);
					try
					{
						infoPtr = info.GetPointer();
						// Reads the session info into a native structure that the finally frees.
						__Global.PKCS11CheckError(FSlot.FModule.HLib, 15, __Global.C_GetSessionInfo(FSlot.FModule.HLib, FHandle, infoPtr));
						info.Deserialize();
					}
					finally
					{
						object obj = info;
						SBUtils.__Global.FreeAndNil(ref obj);
						info = (TPKCS11SessionInfo)obj;
					}
					int last = FSlot.FConsumers.Count - 1;
					for (i = 0; i <= last; i++)
						(FSlot.FConsumers[i] as TElPKCS11Consumer).RescanContents(this);
				}
				// The count rises even when no token call was made.
				FSlot.FLoggedIn = FSlot.FLoggedIn + 1;
				FLoggedIn = true;
			}
			finally
			{
				// Balances the AcquireSession above. The "Already logged in" throw happens before
				// it, so nothing needs releasing there.
				if (FOnDemandMode)
					ReleaseSession();
			}
		}
		
		/// <summary>
		/// Lowers the slot's login count, and only when the count reaches 0 calls C_Logout and has
		/// consumers rescan. Example: 2 to 1 leaves the token logged in, while 1 to 0 logs it out.
		/// A count already at 0 is left alone, but this session is still marked logged out.
		/// </summary>
		[SecuritySafeCritical]
		public void Logout()
		{
			if (FOnDemandMode)
			{
				if (!FLoggedIn)
					throw new EElPKCS11Error("Not logged in");
				AcquireSession();
				FLastPIN = "";
			}
			try
			{
				if (FSlot.FLoggedIn > 0)
				{
					FSlot.FLoggedIn = FSlot.FLoggedIn - 1;
					if (FSlot.FLoggedIn == 0)
					{
						__Global.PKCS11CheckError(FSlot.FModule.HLib, 19, __Global.C_Logout(FSlot.FModule.HLib, FHandle));
						int i;
						int last = FSlot.FConsumers.Count - 1;
						for (i = 0; i <= last; i++)
							(FSlot.FConsumers[i] as TElPKCS11Consumer).RescanContents(this);
					}
				}
				FLoggedIn = false;
			}
			finally
			{
				if (FOnDemandMode)
					ReleaseSession();
			}
		}
		
		/// <summary>
		/// Frees every wrapper and empties the list under the write lock. Objects on the token are
		/// untouched.
		/// </summary>
		[SecuritySafeCritical]
		public void ClearObjectInstances()
		{
			FSharedResource.WaitToWrite();
			try
			{
				int i;
				int last = FObjectList.Count - 1;
				for (i = 0; i <= last; i++)
					(FObjectList[i] as TElPKCS11Object).Free();
				FObjectList.Clear();
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		/// <summary>
		/// Appends to the session's own list; wrappers already there stay.
		/// </summary>
		[SecurityCritical]
		public void RefreshObjectList()
		{
			RefreshObjectList(FObjectList);
		}
		
		/// <summary>
		/// Enumerates every object visible to the session and appends a wrapper for each handle to
		/// List; existing entries are kept. Handles arrive in batches of 16. Example: 40 objects
		/// give batches of 16, 16 and 8, and the short third batch ends the loop. With exactly 32
		/// objects, a further call finds 0 and ends it.
		/// </summary>
		[SecurityCritical]
		public void RefreshObjectList(ArrayList List)
		{
			uint res;
			TElUlongArray handles = null;
			byte[] buffer = null;
			uint found = 0;
			if (FOnDemandMode)
				AcquireSession();
			try
			{
				// The template is empty, so every object matches. Init results 18 and 19 skip
				// enumeration quietly, and any other failure goes to the error check.
				res = __Global.C_FindObjectsInit(FModule.HLib, Handle, IntPtr.Zero, 0);
				if (res == 0)
				{
					handles = new TElUlongArray(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize, 16);
					while (true)
					{
						// 16 handles take 128 bytes at 8 bytes each, or 64 bytes at 4 bytes each,
						// matching the batch size asked for below.
						if (handles.Is64)
							SBUtils.__Global.SetLength(ref buffer, 128);
						else
							SBUtils.__Global.SetLength(ref buffer, 64);
						System.Runtime.InteropServices.GCHandle bufferHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
						res = __Global.C_FindObjects(FModule.HLib, Handle, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0), 16, ref found);
						// The pin covers only the native call; the handles are read from the
						// managed array afterwards.
						bufferHandle.Free();
						if ((res != 0) || (found == 0))
							break;
						handles.Deserialize(buffer);
						int last = (int)(found - 1);
						int i;
						for (i = 0; i <= last; i++)
						{
							uint objHandle;
							// 64-bit handles keep only their low 32 bits, since handles are held
							// as uint.
							if (handles.Is64)
								objHandle = (uint)(handles.Buf64[i]);
							else
								objHandle = handles.Buf32[i];
							AddObjectToList(objHandle, List);
						}
						if (found < 16)
							break;
					}
				}
				else if ((res != 18) && (res != 19))
					__Global.PKCS11CheckError(FModule.HLib, 26, res);
			}
			finally
			{
				// Runs on every path, including when C_FindObjectsInit failed. It runs before the
				// on-demand release closes the session.
				__Global.C_FindObjectsFinal(FModule.HLib, Handle);
				object obj = handles;
				SBUtils.__Global.FreeAndNil(ref obj);
				handles = (TElUlongArray)obj;
				if (FOnDemandMode)
					ReleaseSession();
			}
		}
		
		/// <summary>
		/// Outside on-demand mode it does nothing. Nested calls only raise the count, and only the
		/// first call opens the session, initializing the module if needed. After opening, it hands
		/// the session handle to the crypto provider. If this session is logged in, it logs in
		/// again with the stored PIN and lets consumers update.
		/// </summary>
		[SecuritySafeCritical]
		public void AcquireSession()
		{
			if (!FOnDemandMode)
				return;
			if (FAcquiredCount > 0)
			{
				FAcquiredCount++;
				return;
			}
			if (!FModule.FInit)
				FModule.InitModule();
			try
			{
				// With notifications on, the module's GC handle is passed as the application
				// pointer together with the global callback.
				if (FRequestNotifications)
					__Global.PKCS11CheckError(FModule.HLib, 12, __Global.C_OpenSession(FModule.HLib, FSlot.FSlotID, FOpenFlags, (IntPtr)(FModule.gchSelf), __Global.PKCS11NotifyCallbackEvent, ref FHandle));
				else
					__Global.PKCS11CheckError(FModule.HLib, 12, __Global.C_OpenSession(FModule.HLib, FSlot.FSlotID, FOpenFlags, IntPtr.Zero, IntPtr.Zero, ref FHandle));
			}
			catch (EElPKCS11ModuleError e)
			{
				// Error 226 from opening marks the slot read-only before the error is rethrown,
				// and the count stays 0.
				if (e.ErrorCode == 226)
					FSlot.FReadOnly = true;
				throw;
			}
			FAcquiredCount = 1;
			// The provider receives the new handle as a 64-bit buffer.
			FCryptoProvider.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SESSION_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64((long)FHandle));
			if (FLoggedIn)
			{
				string pinValue;
				int pinLength;
				int pinSize = (FLastPIN != null) ? FLastPIN.Length : 0;
				if (FSlot.PinNeeded() || (pinSize > 0))
				{
					pinValue = FLastPIN;
					pinLength = pinSize;
				}
				else
				{
					pinValue = "";
					pinLength = 0;
				}
				// Unlike Login, every non-success result here goes to the error check.
				__Global.PKCS11CheckError(FSlot.FModule.HLib, 18, __Global.C_Login(FSlot.FModule.HLib, FHandle, FUserType, pinValue, (uint)(pinLength)));
				int last = FSlot.FConsumers.Count - 1;
				int i;
				for (i = 0; i <= last; i++)
					(FSlot.FConsumers[i] as TElPKCS11Consumer).UpdateContents(this);
			}
		}
		
		/// <summary>
		/// Only a call at a count of 1 or below closes the session; higher counts are just lowered.
		/// Closing also finalizes the module, so the next AcquireSession initializes it again.
		/// Example: Acquire, Acquire (count 2), Release (count 1), then Release closes.
		/// </summary>
		[SecuritySafeCritical]
		public void ReleaseSession()
		{
			if (!FOnDemandMode)
				return;
			if (FAcquiredCount > 1)
			{
				FAcquiredCount--;
				return;
			}
			try
			{
				__Global.PKCS11CheckError(FSlot.FModule.HLib, 13, __Global.C_CloseSession(FSlot.FModule.HLib, FHandle));
			}
			catch (Exception exception)
			{
				// If DefaultExceptionHandler does not rethrow a close error, the module is still
				// finalized and the count reset.
				if (SBUtils.__Global.DefaultExceptionHandler(exception))
					throw;
			}
			if (FModule.FInit)
				FModule.FinalModule();
			FAcquiredCount = 0;
		}
		
		/// <summary>
		/// A null or empty PIN is sent as an empty string of length 0. The length passed is the
		/// string's character count.
		/// </summary>
		[SecurityCritical]
		public void InitPIN(string Pin)
		{
			if (FOnDemandMode)
				AcquireSession();
			try
			{
				int pinLength = (Pin != null) ? Pin.Length : 0;
				string pinValue;
				if (pinLength > 0)
					pinValue = Pin;
				else
				{
					pinValue = "";
					pinLength = 0;
				}
				__Global.PKCS11CheckError(FSlot.FModule.HLib, 10, __Global.C_InitPIN(FSlot.FModule.HLib, FHandle, pinValue, (uint)(pinLength)));
			}
			finally
			{
				if (FOnDemandMode)
					ReleaseSession();
			}
		}
		
		/// <summary>
		/// Each PIN is treated as in InitPIN: a null or empty value is sent as an empty string of
		/// length 0.
		/// </summary>
		[SecurityCritical]
		public void SetPIN(string OldPin, string NewPin)
		{
			if (FOnDemandMode)
				AcquireSession();
			try
			{
				int oldLength = (OldPin != null) ? OldPin.Length : 0;
				string oldValue, newValue;
				if (oldLength > 0)
					oldValue = OldPin;
				else
				{
					oldValue = "";
					oldLength = 0;
				}
				int newLength = (NewPin != null) ? NewPin.Length : 0;
				if (newLength > 0)
					newValue = NewPin;
				else
				{
					newValue = "";
					newLength = 0;
				}
				__Global.PKCS11CheckError(FSlot.FModule.HLib, 11, __Global.C_SetPIN(FSlot.FModule.HLib, FHandle, oldValue, (uint)(oldLength), newValue, (uint)(newLength)));
			}
			finally
			{
				if (FOnDemandMode)
					ReleaseSession();
			}
		}
		
		public TElPKCS11Consumer Consumer
		{
			get
			{
				return FConsumer;
			}
		}
		
		public TElPKCS11SlotInfo Slot
		{
			get
			{
				return FSlot;
			}
		}
		
		public uint Handle
		{
			get
			{
				return FHandle;
			}
		}
		
		/// <summary>
		/// Destroy frees whatever provider is assigned here. The same provider goes to every
		/// wrapper created afterwards.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			set
			{
				FCryptoProvider = value;
			}
		}
		
		public int ObjectCount
		{
			get
			{
				return GetObjectCount();
			}
		}
		
		/// <summary>
		/// Read when each wrapper is created, and turned into the true/false flag passed to the
		/// wrapper's constructor.
		/// </summary>
		public TSBPKCS11TokenAccessMode TokenAccessMode
		{
			get
			{
				return FTokenAccessMode;
			}
			set
			{
				FTokenAccessMode = value;
			}
		}
		
		public bool IsOnDemandSession
		{
			get
			{
				return FOnDemandMode;
			}
		}
		
		/// <summary>
		/// Exposed as the Objects indexer, with the object list's index range.
		/// </summary>
		[IndexerName("Objects")]
		public TElPKCS11Object this[int Index]
		{
			get
			{
				return GetObjects(Index);
			}
		}
		
		/// <summary>
		/// Explicit getter for the token flags, for indices 0 to 5.
		/// </summary>
		[SpecialName]
		public bool get_TokenProps(int Index)
		{
			return GetTokenProp(Index);
		}
	}
}
