/*
 * Exposes the objects of one PKCS#11 session as a key container: keys, certificates and data
 * objects are added, generated, listed, acquired and removed on the token through the module and
 * session held by the owning TElPKCS11CryptoProvider. Handles travel as strings made from the
 * 64-bit handle value and are narrowed back to 32 bits when used. Open must run first, because it
 * sets FOpened and CheckOpened tests that flag at the start of most operations. Listing goes
 * through ConditionallyListObjects, which refreshes the session's object list and keeps the
 * objects that KeyObjectConditionFunc or NonKeyObjectConditionFunc accept, with paging by start
 * index and count. Secret keys, certificates and data go straight into a PKCS#11 attribute list,
 * while asymmetric keys and generated keys go through a temporary provider key built with PKCS#11
 * properties, from which only the resulting handles are kept.
 */
using System;
using System.IO;
using System.Collections;

using SBUtils;
using SBCryptoProv;
using SBPKCS11Base;
using SBStringList;
using SBRDN;
using SBSharedResource;
using SBCryptoProvUtils;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBConstants.__Global;

namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// Has no container ID of its own: Open accepts only a null or empty ID, GetID returns an empty
	/// string, and CreateNew, Delete and Clone all throw.
	/// </summary>
	public class TElPKCS11CryptoKeyContainer : TElCustomCryptoKeyContainer
	{
	    /// <summary>
	    /// Set by Open and cleared by Close; while it is false CheckOpened throws 88116.
	    /// </summary>
	    protected internal bool FOpened;

        /// <summary>
        /// Taken from the ReadOnly argument of Open; in this class only GetIsReadOnly reads it.
        /// </summary>
        protected internal bool FReadOnly;

        /// <summary>
        /// Read-write lock behind Lock and Unlock; created in the constructor and freed in Destroy.
        /// </summary>
        protected internal TElSharedResource FLock;
		protected internal override bool GetIsPersistent()
		{
			return true;
		}
		
		protected internal override bool GetIsReadOnly()
		{
			return FReadOnly;
		}
		
		/// <summary>
		/// Reports acOpenExisting whatever mode Open accepted.
		/// </summary>
		protected internal override TSBKeyContainerAccessMode GetAccessMode()
		{
			return TSBKeyContainerAccessMode.acOpenExisting;
		}
		
		protected internal override string GetID()
		{
			return "";
		}
		
		protected internal override void CreateNew(bool Persistent, string ID,
			TSBKeyContainerAccessMode AccessMode, TElCPParameters Params = null)
		{
            throw new EElPKCS11CryptoProviderError(88066, "Feature not available");
		}
		
		/// <summary>
		/// Only the default (null or empty) ID exists, so any other ID fails with 88114;
		/// acCreateNew and acOpenExisting are both accepted and treated alike, since Open creates
		/// nothing and only records the state.
		/// </summary>
		protected internal override void Open(string ID, TSBKeyContainerAccessMode AccessMode, bool ReadOnly,
			TElCPParameters Params = null)
		{
			if ((ID != null && !(ID == "")))
			{
				throw new EElPKCS11CryptoProviderError(88114, "Key container not found");
			}
			
			switch (AccessMode)
			{
				case TSBKeyContainerAccessMode.acCreateNew:
				case TSBKeyContainerAccessMode.acOpenExisting:
					break;
				default:
                    throw new EElPKCS11CryptoProviderError(88115, "Unsupported key container access mode");
			}
			
			FOpened = true;
			FReadOnly = ReadOnly;
		}
		
		/// <summary>
		/// Calls CheckOpened first, so a second Close on a closed container throws.
		/// </summary>
		protected internal override void Close(TElCPParameters Params = null)
		{
			CheckOpened();
			FOpened = false;
		}
		
		protected internal override void Delete(TElCPParameters Params = null)
		{
            throw new EElPKCS11CryptoProviderError(88066, "Feature not available");
		}
		
		/// <summary>
		/// Walks every object in the session and counts those ConditionFunc accepts; matches before
		/// StartIndex are skipped and at most MaxCount after it are recorded, with any negative
		/// MaxCount meaning no limit. Returns how many were recorded, not how many matched.
		/// Example: 7 matches, StartIndex 2, MaxCount 3 records matches 2, 3 and 4 (zero-based) and
		/// returns 3. A null HandleList still gets the count; a null ConditionFunc matches nothing
		/// and returns 0.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal int ConditionallyListObjects(TElStringList HandleList, byte[] ObjectType,
			string AssociatedWithHandle, int StartIndex, int MaxCount,
			TSBPKCS11ConditionalListFunc ConditionFunc, TElCPParameters Params = null)
		{
			CheckOpened();
			TElPKCS11Module Module;
			TElPKCS11Object AssociatedWithObj;
            ArrayList objectList;
            int i, j, result;
            long tmpHandle;
            // The cast expects the owning provider to be a TElPKCS11CryptoProvider.
            Module = (FCryptoProvider as TElPKCS11CryptoProvider).FModule;

            TElPKCS11SessionInfo session = Module.GetSessionByHandle((FCryptoProvider as TElPKCS11CryptoProvider).FSessionHandle);
            if (session == null)
            {
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
            }

            objectList = new ArrayList();
            try
            {
                // Refills objectList with fresh object wrappers; the outer finally frees every one
                // of them, so they live only for this call.
                session.RefreshObjectList(objectList);
                result = 0; // enumerated objects count
                j = 0; // returned objects count
                if (AssociatedWithHandle != null && AssociatedWithHandle.Length > 0)
                {
                    // The handle string is parsed back to a 64-bit value and narrowed to the
                    // 32-bit handle the session uses.
                    tmpHandle = GetInt64PropFromString(AssociatedWithHandle, 0);
                    AssociatedWithObj = session.AcquireObject((uint)tmpHandle);
                }
                else
                {
                    AssociatedWithObj = null;
                }
                try
                {
                    for (i = 0; i < objectList.Count; i++)
                    {
                        if (ConditionFunc != null && 
                            ConditionFunc(this, objectList[i] as TElPKCS11Object, ObjectType, 
                                AssociatedWithObj, null, Params))
                        {
                            if (result >= StartIndex
                                && (j < MaxCount || MaxCount < 0))
                            {
                                if (HandleList != null)
                                {
                                    HandleList.Add(GetStringFromInt64((long)((objectList[i] as TElPKCS11Object).Handle)));
                                }
                                j++;
                            }
                            result++;
                        }
                    }
                }
                finally
                {
                    // Released even when the loop throws, so the reference from AcquireObject does
                    // not outlive the listing.
                    session.ReleaseObject(ref AssociatedWithObj);
                }
            }
            finally
            {
                // Frees each wrapper made by RefreshObjectList; handles already copied into
                // HandleList stay usable because they are plain strings.
                for (i = 0; i < objectList.Count; i++)
                {
                    (objectList[i] as TElPKCS11Object).Free();
                }

                objectList.Clear();
            }
			
			return j;
		}
		
		/// <summary>
		/// Accepts key objects only when ObjType is empty, which is what ListKeys passes; any
		/// non-empty type rejects every object. Filters run in order and an empty parameter skips
		/// its test: key ID against SB_KEYPROP_ID, then, for public and private keys only, subject
		/// against SB_KEYPROP_SUBJECT, so secret keys are never tested on subject.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal bool KeyObjectConditionFunc(object Sender, TElPKCS11Object Obj, 
			byte[] ObjType, TElPKCS11Object AssociatedWithObj, 
			object Data, TElCPParameters Pars)
		{
			bool result;
			result = false;
			if ((ObjType == null || ObjType.Length <= 0))
			{
				result = Obj is TElPKCS11KeyObject;
				if (result && Pars != null)
				{
					byte[] V1;
					V1 = GetBufferTypeParameter(Pars, SB_KEYPROP_ID, EmptyArray());
					if (V1 != null && V1.Length > 0)
					{
						result = CompareContent((Obj as TElPKCS11KeyObject).KeyID, V1);
					}
					
					if (result && (Obj is TElPKCS11PublicKeyObject || Obj is TElPKCS11PrivateKeyObject))
					{
						V1 = GetBufferTypeParameter(Pars, SB_KEYPROP_SUBJECT, EmptyArray());
						if (V1 != null && V1.Length > 0)
						{
							if (Obj is TElPKCS11PublicKeyObject)
							{
								result = CompareContent((Obj as TElPKCS11PublicKeyObject).Subject, V1);
							}
							else if (Obj is TElPKCS11PrivateKeyObject)
							{
								result = CompareContent((Obj as TElPKCS11PrivateKeyObject).Subject, V1);
							}
						}
					}
				}
				
				// The associated object itself always matches; a public or private key matches
				// when its KeyID equals that of an associated public key, private key or
				// certificate; any other pairing is rejected, so a secret key matches only when it
				// is the associated object.
				if (result && AssociatedWithObj != null)
				{
					if (Obj.Handle == AssociatedWithObj.Handle)
					{
						result = true;
					}
					else if (Obj is TElPKCS11PublicKeyObject || Obj is TElPKCS11PrivateKeyObject)
					{
						if (AssociatedWithObj is TElPKCS11PublicKeyObject || AssociatedWithObj is TElPKCS11PrivateKeyObject)
						{
							result = CompareContent((Obj as TElPKCS11KeyObject).KeyID, (AssociatedWithObj as TElPKCS11KeyObject).KeyID);
						}
						else if (AssociatedWithObj is TElPKCS11X509CertificateObject)
						{
							result = CompareContent((Obj as TElPKCS11KeyObject).KeyID, (AssociatedWithObj as TElPKCS11X509CertificateObject).KeyID);
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Accepts non-key objects whose class fits ObjType: certificate objects for
		/// SB_OBJTYPE_X509CERTIFICATE, data objects for SB_OBJTYPE_DATA; an empty or any other type
		/// rejects all.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal bool NonKeyObjectConditionFunc(object Sender, TElPKCS11Object Obj, byte[] ObjType, TElPKCS11Object AssociatedWithObj, 
			object Data, TElCPParameters Pars)
		{
			bool result;
			byte[] V1;
			result = (!(Obj is TElPKCS11KeyObject)) && (ObjType != null && ObjType.Length > 0);
			if (result)
			{
				if (CompareContent(ObjType, SB_OBJTYPE_X509CERTIFICATE))
				{
					result = Obj is TElPKCS11X509CertificateObject;
				}
				else if (CompareContent(ObjType, SB_OBJTYPE_DATA))
				{
					result = Obj is TElPKCS11DataObject;
				}
				else
				{
					result = false;
				}
			}
			
			// Only certificates are filtered by parameters, in the order key ID, subject, issuer,
			// each skipped when its parameter is empty; data objects pass whatever Pars holds.
			if (result && Obj is TElPKCS11X509CertificateObject && Pars != null)
			{
				V1 = GetBufferTypeParameter(Pars, SB_KEYPROP_ID, EmptyArray());
				if (V1 != null && V1.Length > 0)
				{
					result = CompareContent((Obj as TElPKCS11X509CertificateObject).KeyID, V1);
				}
				
				if (result)
				{
					V1 = GetBufferTypeParameter(Pars, SB_KEYPROP_SUBJECT, EmptyArray());
					if (V1 != null && V1.Length > 0)
					{
						result = CompareContent((Obj as TElPKCS11X509CertificateObject).Subject, V1);
					}
					
					if (result)
					{
						V1 = GetBufferTypeParameter(Pars, SB_KEYPROP_ISSUER, EmptyArray());
						if (V1 != null && V1.Length > 0)
						{
							result = CompareContent((Obj as TElPKCS11X509CertificateObject).Issuer, V1);
						}
					}
				}
			}
			
			// A certificate associated with a key or another certificate matches on equal KeyID
			// and with any other object type it matches outright; a data object matches only when
			// it is the associated object.
			if (result && AssociatedWithObj != null)
			{
				if (Obj.Handle == AssociatedWithObj.Handle)
				{
					result = true;
				}
				else if (Obj is TElPKCS11X509CertificateObject)
				{
					if (AssociatedWithObj is TElPKCS11PublicKeyObject || AssociatedWithObj is TElPKCS11PrivateKeyObject)
					{
						result = CompareContent((Obj as TElPKCS11X509CertificateObject).KeyID, (AssociatedWithObj as TElPKCS11KeyObject).KeyID);
					}
					else if (AssociatedWithObj is TElPKCS11X509CertificateObject)
					{
						result = CompareContent((Obj as TElPKCS11X509CertificateObject).KeyID, (AssociatedWithObj as TElPKCS11X509CertificateObject).KeyID);
					}
					else
					{
						result = true;
					}
				}
				else
				{
					result = false;
				}
			}
            return result;
            
		}

		/// <summary>
		/// Tests only FOpened; it does not check that the provider's session still exists, which
		/// the methods below do separately.
		/// </summary>
		protected internal void CheckOpened()
		{
			if (!FOpened)
			{
                throw new EElPKCS11CryptoProviderError(88116, "Container not opened");
			}
		}
		
		/// <summary>
		/// Writes the raw key bytes to the token as a new secret key object and returns its handle
		/// string, or null when the session yields no object. The attribute list is sized with the
		/// module's platform alignment, pointer size and long size so it can be laid out for the
		/// loaded library.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal string AddSymmetricKey(TElCustomCryptoKey Key, TElCPParameters Params)
		{
			TElPKCS11Object Obj;
			byte[] V1;
			string result;
			TElPKCS11AttributeList objParams;
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11CryptoProvider provider;
			CheckOpened();
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			Obj = null;
			result = null;
			// Cloned so the attribute list holds its own copy of the key value rather than the
			// key's array.
			V1 = CloneArray(Key.Value);
			objParams = new TElPKCS11AttributeList(Module.PlatformAlignment, Module.PlatformPointerSize, Module.PlatformLongIntSize);
			try
			{
				// The two fixed attributes go in first; the optional ones below come only from
				// Params.
				objParams.Add(256u, 16u);
				objParams.Add(17u, V1);
				if (Params != null)
				{
					// The PKCS#11-specific label property wins and the generic label is read only
					// when it is missing or empty; the subject below follows the same rule.
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_PKCS11_LABEL);
					if (V1 == null || V1.Length == 0)
					{
						V1 = Params.GetFirstValueByOID(SB_KEYPROP_LABEL);
					}
					
					if (V1 != null && V1.Length > 0)
					{
						objParams.Add(3u, V1);
					}
					
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_PKCS11_SUBJECT);
					if (V1 == null || V1.Length == 0)
					{
						V1 = Params.GetFirstValueByOID(SB_KEYPROP_SUBJECT);
					}
					
					if (V1 != null && V1.Length > 0)
					{
						objParams.Add(257u, V1);
					}
				}
				
				// The event sees the finished attribute list and may change it before the object
				// is created.
				if (provider.FOnAttributesPrepared != null)
				{
					provider.FOnAttributesPrepared(this, Key, TSBPKCS11CryptoObjectOperation.pcooCreateSecretKey, objParams, null);
				}
				
				// Object creation runs inside the provider's critical section, and LeaveCS in the
				// finally keeps it from staying held when creation throws.
				provider.EnterCS();
				try
				{
					session.AddObject(TSBPKCS11ObjectType.otSecretKey, true, true, true, objParams, ref Obj);
					if (Obj != null)
					{
						try
						{
							result = GetStringFromInt64((long)(Obj.Handle));
						}
						finally
						{
							// Only the handle string is kept, so the session's reference to the
							// new object is released at once.
							session.ReleaseObject(ref Obj);
						}
					}
				}
				finally
				{
					provider.LeaveCS();
				}
			}
			finally
            {
                // FreeAndNil takes an object reference, so the list goes through a local and the
                // nulled value is copied back.
                object __dummy_0 = objParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); objParams = (TElPKCS11AttributeList)__dummy_0;
			}
			
			return result;
		}
		
		/// <summary>
		/// Copies an asymmetric private key to the token by exporting its secret and importing it
		/// into a temporary provider key built with PKCS#11 properties, then reads back the handles
		/// that key reports. PrivKey is required (88070 when null); PubKey serves only as the first
		/// source of domain parameters and may be null. Either out handle stays empty when the
		/// temporary key reports a zero handle.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal void AddPublicKeyPair(TElCustomCryptoKey PubKey, TElCustomCryptoKey PrivKey, 
			ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params)
		{
			TElCPParameters TmpParams;
			byte[] V1, V2, V3, V4;
			int L;
			uint H;
			TElCustomCryptoKey TmpPrivKey;
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11CryptoProvider provider;
			CheckOpened();
			V1 = null;
			V2 = null;
			V3 = null;
			V4 = null;
			PubKeyHandle = "";
			PrivKeyHandle = "";
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			if (PrivKey == null)
			{
				throw new EElPKCS11CryptoProviderError(88070, "Invalid key material");
			}
			
			TmpParams = new TElCPParameters();
			try
			{
				// Persistent and private are always set; whether a separate public key object is
				// requested follows the provider option CreatePublicKeyObjects.
				TmpParams.Add(SB_KEYPROP_PKCS11_PERSISTENT, GetBufferFromBool(true));
				TmpParams.Add(SB_KEYPROP_PKCS11_PRIVATE, GetBufferFromBool(true));
				TmpParams.Add(SB_KEYPROP_PKCS11_CREATE_PUBLIC, GetBufferFromBool((FCryptoProvider.Options as TElPKCS11CryptoProviderOptions).CreatePublicKeyObjects));
				
				if (Params != null)
				{
					// We need to take binary ID into account
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_PKCS11_ID);
					if (V1 == null || V1.Length == 0)
					{
						V1 = Params.GetFirstValueByOID(SB_KEYPROP_ID);
					}
					
					// ID precedence is SB_KEYPROP_PKCS11_ID, then SB_KEYPROP_ID, then a generated
					// ID when AutoGenerateKeyIDs is on; this block runs only for a non-null
					// Params, so a null Params gives no ID even with auto-generation on.
					if ((V1 == null || V1.Length == 0)
					&& FCryptoProvider.Options.AutoGenerateKeyIDs)
					{
						V1 = (FCryptoProvider as TElPKCS11CryptoProvider).GenerateKeyID();
					}
					
					if (V1 != null && V1.Length > 0)
					{
						TmpParams.Add(SB_KEYPROP_ID, V1);
					}
					
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_LABEL);
					if ((V1 != null && V1.Length > 0))
					{
						TmpParams.Add(SB_KEYPROP_LABEL, V1);
					}
					
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_SUBJECT);
					if ((V1 != null && V1.Length > 0))
					{
						TmpParams.Add(SB_KEYPROP_SUBJECT, V1);
					}
					
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_PKCS11_SENSITIVE);
					if ((V1 != null && V1.Length > 0))
					{
						TmpParams.Add(SB_KEYPROP_PKCS11_SENSITIVE, V1);
					}
				}
				
				// Domain values for 29703 (DH_P and DH_G) and the curve for 29701, 29702 and 29705
				// come from PubKey first and from PrivKey when PubKey lacks them.
				if (PrivKey.Algorithm == 29703)
				{
					V1 = CloneArray(GetBufferTypeProp(PubKey, PrivKey, SB_KEYPROP_DH_P));
					V2 = CloneArray(GetBufferTypeProp(PubKey, PrivKey, SB_KEYPROP_DH_G));
					TmpParams.Add(SB_KEYPROP_DH_P, V1);
					TmpParams.Add(SB_KEYPROP_DH_G, V2);
				}
				else if ((PrivKey.Algorithm == 29701)
				|| (PrivKey.Algorithm == 29702)
				|| (PrivKey.Algorithm == 29705))
				{
					V1 = CloneArray(GetBufferTypeProp(PubKey, PrivKey, SB_KEYPROP_EC_CURVE));
					TmpParams.Add(SB_KEYPROP_EC_CURVE, V1);
				}
				
				// Two-pass export: the first call with L = 0 only reports the needed size, the
				// buffer is sized to it, the second call fills it, and the last SetLength trims to
				// the length actually written.
				L = 0;
				PrivKey.ExportSecret(ref V3, 0, ref L, null);
				SetLength(ref V3, L);
				PrivKey.ExportSecret(ref V3, 0, ref L, null);
				SetLength(ref V3, L);
				// Created with the private key's algorithm so ImportSecret reads the exported blob
				// in the same format.
				TmpPrivKey = FCryptoProvider.CreateKey(PrivKey.Algorithm, 0, null);
				try
				{
					TmpPrivKey.ImportSecret(V3, 0, L, TmpParams);
					V4 = TmpPrivKey.GetKeyProp(SB_KEYPROP_PKCS11_KEY_HANDLE, EmptyArray());
					// The handle arrives as a buffer; it is read as a 64-bit value and narrowed to
					// 32 bits, and 0 means no handle was reported.
					H = (uint)(GetInt64PropFromBuffer(V4, 0));
					if (H != 0)
					{
						PrivKeyHandle = GetStringFromInt64((long)(H));
					}
					
					V4 = TmpPrivKey.GetKeyProp(SB_KEYPROP_PKCS11_PUBKEY_HANDLE, EmptyArray());
					H = (uint)(GetInt64PropFromBuffer(V4, 0));
					if (H != 0)
					{
						PubKeyHandle = GetStringFromInt64((long)(H));
					}
				}
				finally
				{
					// Only the temporary key is released; PrivKey and PubKey stay with the caller.
					FCryptoProvider.ReleaseKey(ref TmpPrivKey);
				}
			}
			finally
            {
                object __dummy_0 = TmpParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); TmpParams = (TElCPParameters)__dummy_0;
				// Clears the working buffers, including the exported secret held in V3.
				ReleaseArrays(ref V1, ref V2, ref V3, ref V4);
			}
		}
		
		/// <summary>
		/// Same route as AddPublicKeyPair for a lone public key: ExportPublic feeds ImportPublic on
		/// a temporary key, and the result is its key-handle property if non-zero, else its
		/// public-key-handle property, else an empty string. No private flag is set here, and
		/// DSA_P, DSA_Q and DSA_G are carried over for algorithm 29698.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal string AddPublicKey(TElCustomCryptoKey Key, TElCPParameters Params)
		{
			TElCPParameters TmpParams;
			byte[] V1, V2, V3, V4;
			int L;
			uint H;
			TElCustomCryptoKey TmpPubKey;
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11CryptoProvider provider;
			CheckOpened();
			V1 = null;
			V2 = null;
			V3 = null;
			V4 = null;
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			TmpParams = new TElCPParameters();
			try
			{
				TmpParams.Add(SB_KEYPROP_PKCS11_PERSISTENT, GetBufferFromBool(true));
				if (Params != null)
				{
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_PKCS11_ID);
					if (V1 == null || V1.Length == 0)
					{
						V1 = Params.GetFirstValueByOID(SB_KEYPROP_ID);
					}
					
					if ((V1 == null || V1.Length == 0)
					&& FCryptoProvider.Options.AutoGenerateKeyIDs)
					{
						V1 = (FCryptoProvider as TElPKCS11CryptoProvider).GenerateKeyID();
					}
					
					if (V1 != null && V1.Length > 0)
					{
						TmpParams.Add(SB_KEYPROP_ID, V1);
					}
					
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_LABEL);
					if ((V1 != null && V1.Length > 0))
					{
						TmpParams.Add(SB_KEYPROP_LABEL, V1);
					}
					
					V1 = Params.GetFirstValueByOID(SB_KEYPROP_SUBJECT);
					if ((V1 != null && V1.Length > 0))
					{
						TmpParams.Add(SB_KEYPROP_SUBJECT, V1);
					}
				}
				
				if (Key.Algorithm == 29703)
				{
					V1 = CloneArray(Key.GetKeyProp(SB_KEYPROP_DH_P, null));
					V2 = CloneArray(Key.GetKeyProp(SB_KEYPROP_DH_G, null));
					TmpParams.Add(SB_KEYPROP_DH_P, V1);
					TmpParams.Add(SB_KEYPROP_DH_G, V2);
				}
				else if (Key.Algorithm == 29698)
				{
					V1 = CloneArray(Key.GetKeyProp(SB_KEYPROP_DSA_P, null));
					V2 = CloneArray(Key.GetKeyProp(SB_KEYPROP_DSA_Q, null));
					V3 = CloneArray(Key.GetKeyProp(SB_KEYPROP_DSA_G, null));
					TmpParams.Add(SB_KEYPROP_DSA_P, V1);
					TmpParams.Add(SB_KEYPROP_DSA_Q, V2);
					TmpParams.Add(SB_KEYPROP_DSA_G, V3);
				}
				else if (
				(Key.Algorithm == 29701)
				|| (Key.Algorithm == 29702)
				|| (Key.Algorithm == 29705))
				{
					V1 = CloneArray(Key.GetKeyProp(SB_KEYPROP_EC_CURVE, null));
					TmpParams.Add(SB_KEYPROP_EC_CURVE, V1);
				}
				
				// Same two-pass size query as the secret export in AddPublicKeyPair.
				L = 0;
				Key.ExportPublic(ref V4, 0, ref L, null);
				SetLength(ref V4, L);
				Key.ExportPublic(ref V4, 0, ref L, null);
				SetLength(ref V4, L);
				TmpPubKey = FCryptoProvider.CreateKey(Key.Algorithm, 0, null);
				try
				{
					TmpPubKey.ImportPublic(V4, 0, L, TmpParams);
					V3 = TmpPubKey.GetKeyProp(SB_KEYPROP_PKCS11_KEY_HANDLE, EmptyArray());
					H = (uint)(GetInt64PropFromBuffer(V3, 0));
					if (H != 0)
					{
						return GetStringFromInt64((long)(H));
					}
					else
					{
						V3 = TmpPubKey.GetKeyProp(SB_KEYPROP_PKCS11_PUBKEY_HANDLE, EmptyArray());
						H = (uint)(GetInt64PropFromBuffer(V3, 0));
						if (H != 0)
						{
							return GetStringFromInt64((long)(H));
						}
						else
						{
							return "";
                        }
					}
				}
				finally
				{
					FCryptoProvider.ReleaseKey(ref TmpPubKey);
				}
			}
			finally
			{
				ReleaseArrays(ref V1, ref V3, ref V4, ref V2);
                object __dummy_0 = TmpParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); TmpParams = (TElCPParameters)__dummy_0;
			}
		}
		
		/// <summary>
		/// Has the provider generate a key of the given algorithm and bit size and returns the
		/// handle of the resulting object. Params is copied into a fresh set so the added
		/// SB_KEYPROP_PKCS11_CREATE_FREE_OBJECT flag never touches the caller's object. The ID
		/// follows the PKCS11_ID, generic ID, auto-generate order, but is set as a key property
		/// rather than a parameter.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal string GenerateSymmetricKey(int Algorithm, int Bits, TElCPParameters Params)
		{
			CheckOpened();
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11CryptoProvider provider;
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			TElCustomCryptoKey Key;
			Key = provider.CreateKey(Algorithm, 0, null);
			try
			{
				byte[] V1;
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_PKCS11_ID, EmptyArray());
				if (V1 == null || V1.Length == 0)
				{
					V1 = GetBufferTypeParameter(Params, SB_KEYPROP_ID, EmptyArray());
				}
				
				if ((V1 == null || V1.Length == 0)
				&& FCryptoProvider.Options.AutoGenerateKeyIDs)
				{
					V1 = (FCryptoProvider as TElPKCS11CryptoProvider).GenerateKeyID();
				}
				
				if (V1 != null && V1.Length > 0)
				{
					Key.SetKeyProp(SB_KEYPROP_ID, V1);
				}
				
				TElCPParameters TmpParams;
				TmpParams = new TElCPParameters();
				try
				{
					if (Params != null)
					{
						Params.CopyTo(TmpParams);
					}
					
					TmpParams.Add(SB_KEYPROP_PKCS11_CREATE_FREE_OBJECT, GetBufferFromBool(true));
					Key.Generate(Bits, TmpParams, null, null);
					// FHandle is read before the finally releases the provider key; the cast
					// expects the provider to create TElPKCS11CryptoKey instances.
					return GetStringFromInt64((long)(((Key as TElPKCS11CryptoKey)).FHandle));
				}
				finally
                {
                    object __dummy_0 = TmpParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); TmpParams = (TElCPParameters)__dummy_0;
				}
			}
			finally
			{
				provider.ReleaseKey(ref Key);
			}
		}
		
		/// <summary>
		/// Generates an asymmetric pair the same way GenerateSymmetricKey generates a secret key,
		/// reporting the private and public handles through the ref strings, which start out empty.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal void GeneratePublicKeyPair(int Algorithm, int Bits, ref string PubKeyHandle, ref string PrivKeyHandle, 
			TElCPParameters Params)
		{
			CheckOpened();
			PubKeyHandle = "";
			PrivKeyHandle = "";
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11CryptoProvider provider;
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			TElCustomCryptoKey Key;
			Key = provider.CreateKey(Algorithm, 0, null);
			try
			{
				byte[] V1;
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_PKCS11_ID, EmptyArray());
				if (V1 == null || V1.Length == 0)
				{
					V1 = GetBufferTypeParameter(Params, SB_KEYPROP_ID, EmptyArray());
				}
				
				if ((V1 == null || V1.Length == 0)
				&& FCryptoProvider.Options.AutoGenerateKeyIDs)
				{
					V1 = (FCryptoProvider as TElPKCS11CryptoProvider).GenerateKeyID();
				}
				
				if (V1 != null && V1.Length > 0)
				{
					Key.SetKeyProp(SB_KEYPROP_ID, V1);
				}
				
				TElCPParameters TmpParams;
				TmpParams = new TElCPParameters();
                try
                {
					if (Params != null)
					{
						Params.CopyTo(TmpParams);
					}
					
					TmpParams.Add(SB_KEYPROP_PKCS11_CREATE_FREE_OBJECT, GetBufferFromBool(true));
					Key.Generate(Bits, TmpParams, null, null);
					PrivKeyHandle = GetStringFromInt64((long)(((Key as TElPKCS11CryptoKey)).FHandle));
					// The private handle is always reported; PubKeyHandle stays empty when
					// FPubHandle is zero or equals FHandle.
					if (((Key as TElPKCS11CryptoKey)).FPubHandle != 0 && ((Key as TElPKCS11CryptoKey)).FPubHandle != ((Key as TElPKCS11CryptoKey)).FHandle)
					{
						PubKeyHandle = GetStringFromInt64((long)(((Key as TElPKCS11CryptoKey)).FPubHandle));
					}
				}
				finally
				{
                    object __dummy_0 = TmpParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); TmpParams = (TElCPParameters)__dummy_0;
				}
			}
			finally
			{
				provider.ReleaseKey(ref Key);
			}
		}
		
		/// <summary>
		/// Stores Data[StartIndex, StartIndex + Size) as a certificate object and returns its
		/// handle string. Label, subject, issuer, serial number and ID go in as attributes 3, 257,
		/// 129, 130 and 258 when present; unlike the key paths, only the generic SB_KEYPROP_ID is
		/// read before auto-generation.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal string CreateCertificateObject(byte[] Data, int StartIndex, int Size, TElCPParameters Params)
		{
			TElPKCS11Object Obj;
			byte[] V1;
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11AttributeList objParams;
			TElPKCS11CryptoProvider provider;
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			Obj = null;
			objParams = new TElPKCS11AttributeList(Module.PlatformAlignment, Module.PlatformPointerSize, Module.PlatformLongIntSize);
            try
            {
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_LABEL, EmptyArray());
				if (V1 != null && V1.Length > 0)
				{
					objParams.Add(3u, V1);
				}
				
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_SUBJECT, EmptyArray());
				if (V1 != null && V1.Length > 0)
				{
					objParams.Add(257u, V1);
				}
				
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_ISSUER, EmptyArray());
				if (V1 != null && V1.Length > 0)
				{
					objParams.Add(129u, V1);
				}
				
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_SERIAL_NUMBER, EmptyArray());
				if (V1 != null && V1.Length > 0)
				{
					objParams.Add(130u, V1);
				}
				
				V1 = GetBufferTypeParameter(Params, SB_KEYPROP_ID, EmptyArray());
				if ((V1 == null || V1.Length == 0)
				&& FCryptoProvider.Options.AutoGenerateKeyIDs)
				{
					V1 = provider.GenerateKeyID();
				}
				
				if (V1 != null && V1.Length > 0)
				{
					objParams.Add(258u, V1);
				}
				
				// The value is copied out of Data so the attribute list does not share the
				// caller's array.
				objParams.Add(17u, CloneArray(Data, StartIndex, Size));
				if (provider.FOnAttributesPrepared != null)
				{
					provider.FOnAttributesPrepared(this, null, TSBPKCS11CryptoObjectOperation.pcooCreateCertificate, objParams, null);
				}

				session.AddObject(TSBPKCS11ObjectType.otX509Certificate, true, false, true, objParams, ref Obj);
                try
                {
                    long tmpH = (long)(Obj.Handle);
                    // Returns from inside the try; the finally still releases the session's
                    // reference to the new object.
                    return GetStringFromInt64(tmpH);
                }
                finally {
                    session.ReleaseObject(ref Obj);
                }
			}
			finally
			{
                object __dummy_0 = objParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); objParams = (TElPKCS11AttributeList)__dummy_0;
			}
		}
		
		/// <summary>
		/// Same as CreateCertificateObject for a data object: the only optional attribute is the ID
		/// from SB_OBJPROP_ID, or a generated one, under attribute 18, and the payload goes under
		/// 17.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected internal string CreateDataObject(byte[] Data, int StartIndex, int Size, TElCPParameters Params)
		{
			TElPKCS11Object Obj;
			byte[] V1;
			TElPKCS11Module Module;
			TElPKCS11SessionInfo session;
			TElPKCS11AttributeList objParams;
			TElPKCS11CryptoProvider provider;
			provider = (FCryptoProvider as TElPKCS11CryptoProvider);
			Module = provider.FModule;
			if (Module == null)
			{
                throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			}
			
			session = Module.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
			{
                throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			}
			
			Obj = null;
			objParams = new TElPKCS11AttributeList(Module.PlatformAlignment, Module.PlatformPointerSize, Module.PlatformLongIntSize);
            try
            {
				V1 = GetBufferTypeParameter(Params, SB_OBJPROP_ID, EmptyArray());
				if ((V1 == null || V1.Length == 0)
				&& FCryptoProvider.Options.AutoGenerateKeyIDs)
				{
					V1 = provider.GenerateKeyID();
				}
				
				if (V1 != null && V1.Length > 0)
				{
					objParams.Add(18u, V1);
				}
				
				objParams.Add(17u, CloneArray(Data, StartIndex, Size));
				if (provider.FOnAttributesPrepared != null)
				{
					provider.FOnAttributesPrepared(this, null, TSBPKCS11CryptoObjectOperation.pcooCreateData, objParams, null);
				}
				
				session.AddObject(TSBPKCS11ObjectType.otData, true, false, true, objParams, ref Obj);
				try
				{
					long tmpH = (long)(Obj.Handle);
					return GetStringFromInt64(tmpH);
				}
				finally
				{
					session.ReleaseObject(ref Obj);
				}
			}
			finally
			{
                object __dummy_0 = objParams; SBUtils.__Global.FreeAndNil(ref __dummy_0); objParams = (TElPKCS11AttributeList)__dummy_0;
			}
		}
		/// <summary>
		/// Agrees with the modes Open accepts.
		/// </summary>
		public override bool SupportsAccessMode(TSBKeyContainerAccessMode Mode)
		{
			switch (Mode)
			{
				case TSBKeyContainerAccessMode.acCreateNew:
				case TSBKeyContainerAccessMode.acOpenExisting:
					return true;
			}
			
			return false;
		}

        /// <summary>
        /// Starts closed; Open must run before any operation that calls CheckOpened.
        /// </summary>
        public TElPKCS11CryptoKeyContainer(TElCustomCryptoProvider CryptoProvider)
            : base(CryptoProvider)
		{
			FOpened = false;
			FReadOnly = false;
			FLock = new TElSharedResource();
		}
		
		/// <summary>
		/// Frees the lock before the base class tears down the rest.
		/// </summary>
		public override void Destroy()
		{
            object __dummy_0 = FLock; SBUtils.__Global.FreeAndNil(ref __dummy_0); FLock = (TElSharedResource)__dummy_0;
			base.Destroy();
		}
		
		/// <summary>
		/// The session this container's provider works in.
		/// </summary>
		TElPKCS11SessionInfo GetSession()
		{
			TElPKCS11CryptoProvider provider = FCryptoProvider as TElPKCS11CryptoProvider;
			if (provider.FModule == null)
				throw new EElPKCS11CryptoProviderError(88105, "PKCS#11 module not found");
			TElPKCS11SessionInfo session = provider.FModule.GetSessionByHandle(provider.FSessionHandle);
			if (session == null)
				throw new EElPKCS11CryptoProviderError(88104, "PKCS#11 session not found");
			return session;
		}

		/// <summary>
		/// A provider key bound to the token key with this handle; its public values are read from
		/// the token, the private part stays there.
		/// </summary>
		public override TElCustomCryptoKey AcquireKey(string Handle, TElCPParameters Params = null)
		{
			// Handle strings here are the ones returned by the add, generate and list methods.
			CheckOpened();
			TElPKCS11SessionInfo session = GetSession();
			uint h = (uint)GetInt64PropFromString(Handle, 0);
			TElPKCS11Object obj = session.AcquireObject(h);
			// A null result from the session also fails this type test, so an unknown handle gives
			// 88119.
			if (!(obj is TElPKCS11KeyObject))
				throw new EElPKCS11CryptoProviderError(88119, "Key not found");
			try
			{
				uint keyType = (obj as TElPKCS11KeyObject).KeyType;
				int alg = (keyType == 0) ? 29697 : (keyType == 1) ? 29698 : 32767; // RSA, DSA, unknown
				TElPKCS11CryptoKey Result = FCryptoProvider.CreateKey(alg, 0, null) as TElPKCS11CryptoKey;
				// Only RSA keys get public material: modulus and exponent are read from the token
				// and encoded with the usual two-pass size query; other key types receive no
				// imported public data.
				if (alg == 29697)
				{
					byte[] m = SBPKCS11Base.__Global.GetAttributeValue(session.Slot.Module.HLib, session.Handle, h, SBPKCS11Base.__Global.CKA_MODULUS);
					byte[] e = SBPKCS11Base.__Global.GetAttributeValue(session.Slot.Module.HLib, session.Handle, h, SBPKCS11Base.__Global.CKA_PUBLIC_EXPONENT);
					byte[] blob = null;
					int size = 0;
					SBRSA.__Global.EncodePublicKey(m, e, null, ref blob, ref size, true);
					SetLength(ref blob, size);
					SBRSA.__Global.EncodePublicKey(m, e, null, ref blob, ref size, true);
					// The raw-key flag is set before ImportPublic reads the blob built above.
					Result.SetKeyProp(SB_KEYPROP_RSA_RAWKEY, GetBufferFromBool(true));
					Result.ImportPublic(blob, 0, size, null);
				}
				// Only private key objects get the key handle property; every acquired key gets
				// the session handle.
				if (obj is TElPKCS11PrivateKeyObject)
					Result.SetKeyProp(SB_KEYPROP_PKCS11_KEY_HANDLE, GetBufferFromInteger((int)h));
				Result.SetKeyProp(SB_KEYPROP_PKCS11_SESSION_HANDLE, GetBufferFromInteger((int)session.Handle));
				// Links the key to this container so ReleaseKey later accepts it.
				Result.FKeyContainer = this;
				return Result;
			}
			finally
			{
				// The session object is released even on return; Result keeps only values copied
				// from it.
				session.ReleaseObject(ref obj);
			}
		}

		/// <summary>
		/// The token object (a certificate or data) with this handle.
		/// </summary>
		public override TElCustomCryptoObject AcquireObject(string Handle, TElCPParameters Params = null)
		{
			CheckOpened();
			TElPKCS11SessionInfo session = GetSession();
			// Key objects are refused here; they are reached through AcquireKey instead.
			TElPKCS11Object obj = session.AcquireObject((uint)GetInt64PropFromString(Handle, 0));
			if ((obj == null) || (obj is TElPKCS11KeyObject))
				throw new EElPKCS11CryptoProviderError(88120, "Object not found");
			try
			{
				TElPKCS11CryptoObject Result = new TElPKCS11CryptoObject(FCryptoProvider);
				Result.FHandle = obj.Handle;
				// Any object that is neither a certificate nor a key is reported as data.
				Result.FObjectType = (obj is TElPKCS11CertificateObject) ? SB_OBJTYPE_X509CERTIFICATE : SB_OBJTYPE_DATA;
				// The value attribute is read into FData once, when the object is acquired.
				Result.FData = SBPKCS11Base.__Global.GetAttributeValue(session.Slot.Module.HLib, session.Handle, obj.Handle, SBPKCS11Base.__Global.CKA_VALUE);
				// Links the object to this container so ReleaseObject later accepts it.
				Result.SetKeyContainer(this);
				return Result;
			}
			finally
			{
				session.ReleaseObject(ref obj);
			}
		}

		/// <summary>
		/// Accepts only keys acquired from this container instance: the link is cleared before the
		/// provider releases the key, and any other key throws 88118.
		/// </summary>
		public override void ReleaseKey(ref TElCustomCryptoKey Key)
		{
			CheckOpened();
			if ((Key is TElPKCS11CryptoKey)
			&& (((Key as TElPKCS11CryptoKey)).FKeyContainer == this))
			{
				((Key as TElPKCS11CryptoKey)).FKeyContainer = null;
				FCryptoProvider.ReleaseKey(ref Key);
			}
			else
			{
				throw new EElPKCS11CryptoProviderError(88118, "Key does not originate from this key container object");
            }

		}
		
		/// <summary>
		/// Dispatches on the algorithm class: symmetric keys become secret key objects, public-key
		/// algorithms go through AddPublicKey, and anything else throws 88103.
		/// </summary>
		public override string AddKey(TElCustomCryptoKey Key, TElCPParameters Params = null)
		{
			string result;
			CheckOpened();

			if (IsSymmetricKeyAlgorithm(Key.Algorithm))
			{
				result = AddSymmetricKey(Key, Params);
			}
			else if (IsPublicKeyAlgorithm(Key.Algorithm))
            {
				result = AddPublicKey(Key, Params);
            }

			else
            {
                throw new EElPKCS11CryptoProviderError(88103, "Wrong key type");
            }

            return result;

        }
		
		/// <summary>
		/// PrivKey is required; PubKey may be null and only supplies domain values.
		/// </summary>
		public override void AddKeyPair(TElCustomCryptoKey PubKey, TElCustomCryptoKey PrivKey, 
			ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params = null)
		{
			CheckOpened();
			AddPublicKeyPair(PubKey, PrivKey, ref PubKeyHandle, ref PrivKeyHandle, Params);
		}
		
		/// <summary>
		/// Only symmetric algorithms are generated here; asymmetric ones go through
		/// GenerateKeyPair.
		/// </summary>
		public override string GenerateKey(int Algorithm, int Bits, TElCPParameters Params = null)
		{
            string result;

            CheckOpened();

			if (IsSymmetricKeyAlgorithm(Algorithm))
			{
				result = GenerateSymmetricKey(Algorithm, Bits, Params);
			}

			else
			{
                throw new EElPKCS11CryptoProviderError(88103, "Wrong key type");
            }

            return result;

        }

		public override void GenerateKeyPair(int Algorithm, int Bits, ref string PubKeyHandle, ref string PrivKeyHandle, 
			TElCPParameters Params = null)
		{
			CheckOpened();

			if (IsPublicKeyAlgorithm(Algorithm))
			{
				GeneratePublicKeyPair(Algorithm, Bits, ref PubKeyHandle, ref PrivKeyHandle, Params);
			}

			else
            {
                throw new EElPKCS11CryptoProviderError(88103, "Wrong key type");
            }

		}
		
		/// <summary>
		/// Deletion is left to the provider; the key is not checked against this container.
		/// </summary>
		public override void RemoveKey(TElCustomCryptoKey Key, TElCPParameters Params = null)
		{
			CheckOpened();
			FCryptoProvider.DeleteKey(ref Key);
		}
		
		/// <summary>
		/// Acquires the key by handle and hands it to the provider for deletion, so AcquireKey's
		/// 88119 surfaces here for unknown handles.
		/// </summary>
		public override void RemoveKey(string Handle, TElCPParameters Params = null)
		{
			CheckOpened();
			TElCustomCryptoKey Key;
			Key = AcquireKey(Handle, null);
			try
			{
				FCryptoProvider.DeleteKey(ref Key);
			}
			finally
			{
			}
		}
		
		/// <summary>
		/// StartIndex 0 and MaxCount -1 list every matching key.
		/// </summary>
		public override int ListKeys(TElStringList HandleList, string AssociatedWithHandle, TElCPParameters Params = null)
		{
			return ListKeys(HandleList, AssociatedWithHandle, 0, -1, Params);
		}
		
		public override int ListKeys(TElStringList HandleList, string AssociatedWithHandle, int StartIndex, int MaxCount,
			TElCPParameters Params = null)
		{
			// EmptyArray as the type is what makes KeyObjectConditionFunc accept key objects.
			return ConditionallyListObjects(HandleList, EmptyArray(), AssociatedWithHandle, StartIndex, MaxCount, KeyObjectConditionFunc, Params);
		}
		
		/// <summary>
		/// Collects every key handle first, then acquires and removes each one; an exception for
		/// one key is caught so the rest are still tried, and ClearKeys reports none of these
		/// failures.
		/// </summary>
		public override void ClearKeys()
		{
			CheckOpened();
			TElStringList L;
			L = new TElStringList();
			try
			{
				ListKeys(L, "", null);
				int i;
				TElCustomCryptoKey Key;
				for (i = 0; i <= L.Count - 1; i++)
				{
					try
					{
						Key = AcquireKey(L[i], null);
						try
						{
							if (Key != null)
							{
								RemoveKey(Key, null);
							}
						}
						finally
						{
						}
					}
					catch (Exception)
					{
					}
				}
			}
			finally
            {
                object __dummy_0 = L;
                SBUtils.__Global.FreeAndNil(ref __dummy_0);
                L = (TElStringList)__dummy_0;
			}
		}
		
		/// <summary>
		/// Accepts only objects linked to this container; the link is cleared before the provider
		/// releases the object, and any other object throws 88121.
		/// </summary>
		public override void ReleaseObject(ref TElCustomCryptoObject Obj)
		{
			CheckOpened();
			if ((Obj is TElPKCS11CryptoObject)
			&& (((Obj as TElPKCS11CryptoObject)).KeyContainer == this))
			{
				((Obj as TElPKCS11CryptoObject)).SetKeyContainer(null);
				FCryptoProvider.ReleaseObject(ref Obj);
			}
			else
			{
				throw new EElPKCS11CryptoProviderError(88121, "Object was not acquired from this container");
            }

		}
		
		/// <summary>
		/// The object writes itself into a memory stream, which is rewound so the stream overload
		/// reads from the start; the type comes from Obj.ObjectType.
		/// </summary>
		public override string AddObject(TElCustomCryptoObject Obj, TElCPParameters Params = null)
		{
			MemoryStream S;
			CheckOpened();
			S = new MemoryStream();
			try
			{
				Obj.GetData(S);
				S.Position = 0;
				return AddObject(Obj.ObjectType, S, S.Length, Params);
			}
			finally
            {
                object __dummy_0 = S;
                SBUtils.__Global.FreeAndNil(ref __dummy_0);
                S = (MemoryStream)__dummy_0;
			}
			
		}
		
		/// <summary>
		/// Creates an object of the given type with an empty value.
		/// </summary>
		public override string AddObject(byte[] ObjectType, TElCPParameters Params = null)
		{
			CheckOpened();
            return AddObject(ObjectType, EmptyArray(), 0, 0, Params);
        }
		
		/// <summary>
		/// Routes by type to the certificate or data path; any other type throws 88123.
		/// </summary>
		public override string AddObject(byte[] ObjectType, byte[] Data, int StartIndex, int Size, TElCPParameters Params = null)
		{
			string result;
			CheckOpened();

            if (CompareContent(ObjectType, SB_OBJTYPE_X509CERTIFICATE))
            {
                result = CreateCertificateObject(Data, StartIndex, Size, Params);
            }
            else if (CompareContent(ObjectType, SB_OBJTYPE_DATA))
            {
                result = CreateDataObject(Data, StartIndex, Size, Params);
            }
            else
            {
                throw new EElPKCS11CryptoProviderError(88123, "Unsupported object type");
            }

			return result;
		}
		
		public override string AddObject(byte[] ObjectType, Stream Stream, long Count, TElCPParameters Params = null)
		{
			byte[] Data = null;
            // A negative Count means the rest of the stream; otherwise Count is clamped to what
            // remains. Example: Length 100, Position 40, Count 80 reads 60 bytes, and Count -1
            // also reads 60.
            if (Count < 0)
            {
                Count = Stream.Length - Stream.Position;
            }
            else
            {
                Count = Math.Min(Stream.Length - Stream.Position, Count);
            }

            SetLength(ref Data, (int)Count);
			try
			{
				Stream.Read(Data, 0, (Data != null ? Data.Length : 0));
				return AddObject(ObjectType, Data, 0, (Data != null ? Data.Length : 0), Params);
			}
			finally
			{
                // The copied bytes are released once the object has been created.
                ReleaseArray(ref Data);
			}
		}
		
		/// <summary>
		/// Acquires the object first, so key handles and unknown handles fail with 88120 before
		/// anything is deleted.
		/// </summary>
		public override void RemoveObject(string Handle, TElCPParameters Params = null)
		{
			CheckOpened();
			TElCustomCryptoObject Obj;
			Obj = AcquireObject(Handle, null);
			try
			{
				FCryptoProvider.DeleteObject(ref Obj);
			}
			finally
			{
			}
		}
		
		public override void RemoveObject(TElCustomCryptoObject Obj, TElCPParameters Params = null)
		{
			CheckOpened();
			FCryptoProvider.DeleteObject(ref Obj);
		}
		
		/// <summary>
		/// Every match of ObjectType, with no paging.
		/// </summary>
		public override int ListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, TElCPParameters Params = null)
		{
			return ListObjects(HandleList, ObjectType, AssociatedWithHandle, 0, -1, Params);
		}
		
		public override int ListObjects(TElStringList HandleList, byte[] ObjectType, 
			string AssociatedWithHandle, int StartIndex, int MaxCount, TElCPParameters Params = null)
		{
			// NonKeyObjectConditionFunc needs a non-empty ObjectType; an empty one lists nothing.
			return ConditionallyListObjects(HandleList, ObjectType, AssociatedWithHandle, StartIndex, MaxCount, NonKeyObjectConditionFunc, Params);
		}
		
		public override void ClearObjects()
		{
			CheckOpened();
			TElStringList L;
			L = new TElStringList();
			try
			{
				// An empty ObjectType makes NonKeyObjectConditionFunc reject everything, so each
				// supported object type is listed on its own.
				ListObjects(L, SB_OBJTYPE_X509CERTIFICATE, "", null);
				ListObjects(L, SB_OBJTYPE_DATA, "", null);
				int i;
				TElCustomCryptoObject Obj;
				// Certificate and data handles share one list; each is acquired and removed, and a
				// failure for one object is caught so the loop goes on.
				for (i = 0; i <= L.Count - 1; i++)
				{
					try
					{
						Obj = AcquireObject(L[i], null);
						try
						{
							if (Obj != null)
							{
								RemoveObject(Obj, null);
							}
						}
						finally
						{
						}
					}
					catch (Exception)
					{
					}
				}
			}
			finally
            {
                object __dummy_0 = L;
                SBUtils.__Global.FreeAndNil(ref __dummy_0);
                L = (TElStringList)__dummy_0;
			}
		}
		
		public override TElCustomCryptoKeyContainer Clone(TElCPParameters Params = null)
		{
            throw new EElPKCS11CryptoProviderError(88122, "Cannot clone this container");
		}
		
		/// <summary>
		/// Blocks until write access is granted; each Lock must be paired with an Unlock, which
		/// calls Done on the same lock, and both need an open container.
		/// </summary>
		public override void Lock()
		{
			CheckOpened();
			FLock.WaitToWrite();
		}
		
		public override void Unlock()
		{
			CheckOpened();
			FLock.Done();
		}
		
		/// <summary>
		/// This class keeps no pending changes: every add and remove goes straight to the session,
		/// so Update, Commit and Persistentiate do nothing.
		/// </summary>
		public override void Update(TElCPParameters Params = null)
		{
		}
		
		public override void Commit(TElCPParameters Params = null)
		{
		}
		
		public override void Persistentiate(TElCPParameters Params = null)
		{
		}
		
		/// <summary>
		/// No container properties or attributes are stored: reads return Default and writes are
		/// ignored.
		/// </summary>
		public override byte[] GetContainerProp(byte[] PropID, byte[] Default = null)
		{
			return Default;
		}
		
		public override void SetContainerProp(byte[] PropID, byte[] Value)
		{
		}
		
		public override byte[] GetContainerAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null)
		{
			// Protected is always reported false.
			Protected = false;
			return Default;
		}
		
		public override void SetContainerAttribute(byte[] AttrID, byte[] AttrValue, bool Protected)
		{
		}
		
		public override TElCustomCryptoKeyContainer.MetaClass GetMetaClass()
		{
			return TElPKCS11CryptoKeyContainer.MetaClass.fInstance;
		}
		
		/// <summary>
		/// Reads a property from Key1 and falls back to Key2 when Key1 is null or yields null or an
		/// empty value. Example: with PubKey null, DH_P comes from PrivKey; when both keys hold it,
		/// PubKey's value wins.
		/// </summary>
		private byte[] GetBufferTypeProp(TElCustomCryptoKey Key1, TElCustomCryptoKey Key2, byte[] PropID)
		{
			byte[] result;
			result = EmptyArray();
			if (Key1 != null)
			{
				result = Key1.GetKeyProp(PropID, null);
			}
			
			if ((result == null || result.Length == 0)
			&& Key2 != null)
			{
				result = Key2.GetKeyProp(PropID, null);
			}
            return result;

        }

        public class MetaClass : TElCustomCryptoKeyContainer.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get { return fInstance; }
            }

            static MetaClass()
            {
                fInstance = new TElPKCS11CryptoKeyContainer.MetaClass();
            }

            public override System.Type ActualType
            {
                get { return typeof(TElPKCS11CryptoKeyContainer); }
            }
            
            public override object @new(TElCustomCryptoProvider CryptoProvider)
            {
                return new TElPKCS11CryptoKeyContainer(CryptoProvider);
            }

        }

    }
}
