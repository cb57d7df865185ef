/*
 * Exposes the certificates found in the fixed PIV key slots of an opened card as crypto objects
 * and keys. RefreshObjectList probes every handle in PIV_KEY_HANDLES_ARR and builds temporary
 * objects, and ConditionallyListObjects filters them with a condition function such as
 * KeyObjectConditionFunc or NonKeyObjectConditionFunc, returning slot handles as strings.
 * AcquireKey and AcquireObject turn such a string back into a slot number, read the certificate
 * again and attach it; ReleaseKey and ReleaseObject free that certificate before the base release.
 * Every public entry point calls CheckOpened first, and every add or create operation except
 * key-pair generation throws.
 */
using SBCryptoProvCard;
using System.Collections;
using SBUtils;
using SBStringList;
using SBCryptoProv;
using SBPIVKey;
using SBConstants;
using System;
using SBCryptoProvUtils;
using SBX509;
using System.Security;

namespace SBCryptoProvCardPIV
{
    public class TElPIVCardCryptoKeyContainer: TElSmartCardCryptoKeyContainer
    {
        /// <summary>
        /// Lets the provider framework create this container type from a crypto provider; the
        /// single instance is built in the static constructor and shared.
        /// </summary>
        public new class MetaClass: TElSmartCardCryptoKeyContainer.MetaClass
        {
            public override Type ActualType
            {
                get
                {
                    return typeof(TElPIVCardCryptoKeyContainer);
                }
            }

            public override object @new(TElCustomCryptoProvider CryptoProvider)
            {
                return new TElPIVCardCryptoKeyContainer(CryptoProvider);
            }

            internal readonly static MetaClass fInstance;
			
            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }
        }

        protected internal override string GetID()
        {
            return "";
        }

        /// <summary>
        /// Paging works over matches only: j counts matching objects, the first StartIndex matches
        /// are skipped, and at most MaxCount are taken, where a negative MaxCount means no limit.
        /// For example, with StartIndex 1, MaxCount 2 and four matches, the 2nd and 3rd are listed
        /// and 2 is returned. A null HandleList only counts, and a null ConditionFunc matches
        /// nothing, so the result is 0.
        /// </summary>
        protected internal override int ConditionallyListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, int StartIndex, int MaxCount, TSBSmartCardConditionalListFunc ConditionFunc, TElCPParameters Params = null)
        {
			TElPIVCardCryptoKeyContainer container = this;
			container.CheckOpened();
			int result = 0;
			ArrayList list = new ArrayList();
			try {
				container.RefreshObjectList(list);
				result = 0;
				int j = 0;
				// The associated object is acquired by handle only for the comparison and is
				// released in the inner finally.
				TElCustomCryptoObject obj = string.IsNullOrEmpty(AssociatedWithHandle) ? null : container.AcquireObject(AssociatedWithHandle);
				try {
					int loopTo = list.Count - 1;
					for (int i = 0; i <= loopTo; i++) {
						if (ConditionFunc != null ? ConditionFunc(this, list[i] as TElPIVCardCryptoObject, ObjectType, obj, null, Params) : false) {
							if ((j >= StartIndex) && ((result < MaxCount) || (MaxCount < 0))) {
								if (HandleList != null) {
									HandleList.Add(SBCryptoProvUtils.__Global.GetStringFromInt64((long)(list[i] as TElPIVCardCryptoObject).Handle));
								}
								result = result + 1;
							}
							j = j + 1;
						}
					}
				} finally {
					if (obj != null) {
						container.ReleaseObject(ref obj);
					}
				}
			} finally {
				// The temporary objects belong to this method and are freed even when filtering
				// throws.
				int loopTo1 = list.Count - 1;
				for (int i = 0; i <= loopTo1; i++) {
					(list[i] as TElPIVCardCryptoObject).Free();
				}
				list.Clear();
				object listObj = list;
				SBUtils.__Global.FreeAndNil(ref listObj);
				list = (ArrayList)listObj;
			}
			return result;
        }

        /// <summary>
        /// Matches only when no object type is requested and the object is a PIV object; if an
        /// associated object is given, the two slot handles must also be equal.
        /// </summary>
        protected internal override bool KeyObjectConditionFunc(object Sender, object Obj, byte[] ObjType, object AssociatedWithObj, object Data, TElCPParameters Pars)
        {
            bool ret = false;
            if ((ObjType == null) || (((System.Array)ObjType).Length == 0))
            {
                if (Obj is TElPIVCardCryptoObject)
                {
                    if ((AssociatedWithObj != null) && ((IntPtr)(Obj as TElPIVCardCryptoObject).Handle != (AssociatedWithObj as TElPIVCardCryptoObject).Handle))
                        ret = false;
                    else
                        ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Accepts any object that is not a PIV key; a non-empty ObjType must equal the X.509
        /// certificate type.
        /// </summary>
        protected internal override bool NonKeyObjectConditionFunc(object Sender, object Obj, byte[] ObjType, object AssociatedWithObj, object Data, TElCPParameters Pars)
        {
            byte[] buf;
            bool ret = true;

            ret = !(Obj is TElPIVCardCryptoKey);
            if (ret && !((ObjType == null) || (((System.Array)ObjType).Length == 0)))
                ret = (SBUtils.__Global.CompareContent(ObjType, SBCryptoProv.__Global.SB_OBJTYPE_X509CERTIFICATE) && (Obj is TElPIVCardCryptoObject));

            // KeyID, Subject and Issuer filters are each applied only when the parameter is
            // non-empty, and each is checked only if the previous one passed.
            if (ret && (Obj is TElPIVCardCryptoObject) && (Pars != null))
            {
                buf = SBCryptoProvUtils.__Global.GetBufferTypeParameter((TElCPParameters)Pars, SBCryptoProv.__Global.SB_KEYPROP_ID, SBUtils.__Global.EmptyArray());
                if ((buf != null) && (((System.Array)buf).Length > 0))
                    ret = SBUtils.__Global.CompareContent((Obj as TElPIVCardCryptoObject).KeyID, buf);

                if (ret)
                {
                    buf = SBCryptoProvUtils.__Global.GetBufferTypeParameter((TElCPParameters)Pars, SBCryptoProv.__Global.SB_KEYPROP_SUBJECT, SBUtils.__Global.EmptyArray());
                    if ((buf != null) && (((System.Array)buf).Length > 0))
                        ret = SBUtils.__Global.CompareContent((Obj as TElPIVCardCryptoObject).Subject, buf);

                    if (ret)
                    {
                        buf = SBCryptoProvUtils.__Global.GetBufferTypeParameter((TElCPParameters)Pars, SBCryptoProv.__Global.SB_KEYPROP_ISSUER, SBUtils.__Global.EmptyArray());
                        if ((buf != null) && (((System.Array)buf).Length > 0))
                            ret = SBUtils.__Global.CompareContent((Obj as TElPIVCardCryptoObject).Issuer, buf);
                    }
                }
            }

            // An object with the same handle as the associated one always passes; otherwise its
            // KeyID must match the KeyID of the associated key or object, and an associated object
            // of any other type is accepted.
            if (ret && (AssociatedWithObj != null))
            {
                if ((IntPtr)(Obj as TElPIVCardCryptoObject).Handle == (AssociatedWithObj as TElPIVCardCryptoObject).Handle)
                    ret = true;
                else if (Obj is TElPIVCardCryptoObject)
                {
                    if (AssociatedWithObj is TElPIVCardCryptoKey)
                        ret = SBUtils.__Global.CompareContent((Obj as TElPIVCardCryptoObject).KeyID, (AssociatedWithObj as TElPIVCardCryptoKey).KeyID);
                    else if (AssociatedWithObj is TElPIVCardCryptoObject)
                        ret = SBUtils.__Global.CompareContent((Obj as TElPIVCardCryptoObject).KeyID, (AssociatedWithObj as TElPIVCardCryptoObject).KeyID);
                    else
                        ret = true;
                }
                else
                    ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Slots without a readable certificate are skipped, so the list holds one object per
        /// populated slot; the caller owns and must free the added objects.
        /// </summary>
        protected internal void RefreshObjectList(ArrayList List)
        {
            TElSmartCardCryptoObject obj;
            IntPtr cardHandle = (FCryptoProvider as TElSmartCardCryptoProvider).CardHandle;
            TElX509Certificate x509Cert;
            for (int i = 0; i <= SBUtils.__Global.ConstLength(SBPIVKey.__Global.PIV_KEY_HANDLES_ARR) - 1; i++)
            {
                // The slot handle from the table is narrowed through long to uint for the card
                // call.
                x509Cert = SBPIVKey.__Global.PivGetAuthX509Cert(cardHandle, (uint)(long)SBPIVKey.__Global.PIV_KEY_HANDLES_ARR[i]);
                if (x509Cert != null)
                {
                    obj = new TElPIVCardCryptoObject(FCryptoProvider);
                    (obj as TElPIVCardCryptoObject).FX509CertObj = x509Cert;
                    (obj as TElPIVCardCryptoObject).FHandle = SBPIVKey.__Global.PIV_KEY_HANDLES_ARR[i];
                    List.Add(obj);
                }
            }
        }

        /// <summary>
        /// The key's algorithm is taken from the certificate's public key algorithm; if attaching
        /// the certificate, handle or container fails, the half-built key is released and the
        /// exception is rethrown.
        /// </summary>
        public override TElCustomCryptoKey AcquireKey(string Handle, TElCPParameters Params = null)
        {
			TElCustomCryptoKey result = default;
			TElPIVCardCryptoKeyContainer container = this;
			container.CheckOpened();
			long hValue = SBCryptoProvUtils.__Global.GetInt64PropFromString(Handle, 0);
			IntPtr cardHandle = (FCryptoProvider as TElSmartCardCryptoProvider).CardHandle;
			TElX509Certificate x509Cert = SBPIVKey.__Global.PivGetAuthX509Cert(cardHandle, (uint)hValue);
			if (x509Cert != null) {
				result = FCryptoProvider.CreateKey(x509Cert.PublicKeyAlgorithmIdentifier.Algorithm, 0, null);
				try {
					(result as TElPIVCardCryptoKey).FX509CertObj = x509Cert;
					// The slot handle is stored on the key so that later card operations can
					// address the slot.
					result.SetKeyProp(SBCryptoProv.__Global.SB_OBJPROP_SC_KEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(hValue));
					(result as TElPIVCardCryptoKey).FKeyContainer = this;
				} catch (Exception) {
					FCryptoProvider.ReleaseKey(ref result);
					throw;
				}
			} else {
				// A missing certificate raises an error.
				throw new EElSmartCardCryptoProviderError(88119, "Object with the provided handle was not found");
			}
			return result;
        }

        /// <summary>
        /// Follows the same steps as AcquireKey, but builds a generic object tied to this container
        /// instead of a key.
        /// </summary>
        public override TElCustomCryptoObject AcquireObject(string Handle, TElCPParameters Params = null)
        {
			TElCustomCryptoObject result = default;
			TElPIVCardCryptoKeyContainer container = this;
			container.CheckOpened();
			long hValue = SBCryptoProvUtils.__Global.GetInt64PropFromString(Handle, 0);
			IntPtr cardHandle = (FCryptoProvider as TElSmartCardCryptoProvider).CardHandle;
			TElX509Certificate x509Cert = SBPIVKey.__Global.PivGetAuthX509Cert(cardHandle, (uint)hValue);
			if (x509Cert != null) {
				result = FCryptoProvider.CreateObject(null);
				try {
					result.SetObjectProp(SBCryptoProv.__Global.SB_OBJPROP_SC_OBJ_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInt64(hValue));
					(result as TElPIVCardCryptoObject).SetKeyContainer(this);
					(result as TElPIVCardCryptoObject).FX509CertObj = x509Cert;
				} catch (Exception) {
					FCryptoProvider.ReleaseObject(ref result);
					throw;
				}
			} else {
				// A missing certificate raises an error.
				throw new EElSmartCardCryptoProviderError(88119, "Object with the provided handle was not found");
			}
			return result;
        }

        /// <summary>
        /// Key must be a TElPIVCardCryptoObject. The attached certificate is freed and the field
        /// cleared before the base release, so the released object no longer refers to the freed
        /// certificate.
        /// </summary>
        public override void ReleaseObject(ref TElCustomCryptoObject Key)
        {
            TElPIVCardCryptoKeyContainer container = this;
            container.CheckOpened();
            TElX509Certificate x509Obj = (Key as TElPIVCardCryptoObject).FX509CertObj;
            if (x509Obj != null)
            {
                object certObj = x509Obj;
                SBUtils.__Global.FreeAndNil(ref certObj);
                x509Obj = (TElX509Certificate)certObj;
            }
            (Key as TElPIVCardCryptoObject).FX509CertObj = null;
            base.ReleaseObject(ref Key);
        }

        /// <summary>
        /// Mirrors ReleaseObject for keys; Key must be a TElPIVCardCryptoKey.
        /// </summary>
        public override void ReleaseKey(ref TElCustomCryptoKey Key)
        {
            TElPIVCardCryptoKeyContainer container = this;
            container.CheckOpened();
            TElX509Certificate x509Key = (Key as TElPIVCardCryptoKey).FX509CertObj;
            if (x509Key != null)
            {
                object certObj = x509Key;
                SBUtils.__Global.FreeAndNil(ref certObj);
                x509Key = (TElX509Certificate)certObj;
            }
            (Key as TElPIVCardCryptoKey).FX509CertObj = null;
            base.ReleaseKey(ref Key);
        }

        /// <summary>
        /// Adding or generating symmetric keys, and importing public keys or key pairs, throws the
        /// same unsupported-operation error.
        /// </summary>
        protected internal override string AddSymmetricKey(TElCustomCryptoKey Key, TElCPParameters Params)
        {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
        }

        protected internal override void AddPublicKeyPair(TElCustomCryptoKey PubKey, TElCustomCryptoKey PrivKey, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params)
        {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
        }

        protected internal override string AddPublicKey(TElCustomCryptoKey Key, TElCPParameters Params)
        {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
        }

        protected internal override string GenerateSymmetricKey(int Algorithm, int Bits, TElCPParameters Params)
        {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
        }

        /// <summary>
        /// Both handles start empty and PubKeyHandle stays empty; only the slot handle of the
        /// generated key is returned, as PrivKeyHandle.
        /// </summary>
        protected internal override void GeneratePublicKeyPair(int Algorithm, int Bits, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params)
        {
			TElPIVCardCryptoKeyContainer container = this;
			container.CheckOpened();
			PubKeyHandle = "";
			PrivKeyHandle = "";
			TElPIVCardCryptoProvider CryptoProvider = FCryptoProvider as TElPIVCardCryptoProvider;
			TElCustomCryptoKey Key = CryptoProvider.CreateKey(Algorithm, 0, null);
			try {
				byte[] buf = SBCryptoProvUtils.__Global.GetBufferTypeParameter(Params, SBCryptoProv.__Global.SB_KEYPROP_ID, SBUtils.__Global.EmptyArray());
				// When the caller supplies no key ID, one is generated only if the provider option
				// AutoGenerateKeyIDs is on; otherwise no ID is set.
				if (((buf == null) || (((System.Array)buf).Length == 0)) && CryptoProvider.Options.AutoGenerateKeyIDs) {
					buf = (FCryptoProvider as TElPIVCardCryptoProvider).GenerateKeyID();
				}
				if ((buf != null) && (((System.Array)buf).Length > 0)) {
					Key.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ID, buf);
				}
				// Generation works on a copy of Params, which is freed here whether or not
				// Generate succeeds.
				TElCPParameters KeyParams = new TElCPParameters();
				try {
					Params.CopyTo(KeyParams);
					Key.Generate(Bits, KeyParams, null, null);
					PrivKeyHandle = SBCryptoProvUtils.__Global.GetStringFromInt64((long)(Key as TElPIVCardCryptoKey).FHandle);
				} finally {
					object paramsObj = KeyParams;
					SBUtils.__Global.FreeAndNil(ref paramsObj);
					KeyParams = (TElCPParameters)paramsObj;
				}
			} finally {
				// The in-memory key object is always released; the caller keeps only the handle
				// string.
				CryptoProvider.ReleaseKey(ref Key);
			}
        }

        /// <summary>
        /// Certificate and data objects cannot be created in this container.
        /// </summary>
        protected internal override string CreateCertificateObject(byte[] Data, int StartIndex, int Size, TElCPParameters Params)
        {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
        }

        protected internal override string CreateDataObject(byte[] Data, int StartIndex, int Size, TElCPParameters Params)
        {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
        }

        public override TElCustomCryptoKeyContainer.MetaClass GetMetaClass()
        {
            return TElPIVCardCryptoKeyContainer.MetaClass.fInstance;
        }

        public TElPIVCardCryptoKeyContainer(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
        {
        }
    }
}
