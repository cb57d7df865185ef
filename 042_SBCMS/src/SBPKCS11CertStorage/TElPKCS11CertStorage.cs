using System;
using System.Collections;
using SBUtils;
using SBX509;
using SBPKCS11Base;
using SBCustomCertStorage;

namespace SBPKCS11CertStorage
{
	/// <summary>
	/// The X.509 certificates on the tokens of a PKCS#11 module. Each session opened through the
	/// storage adds the certificates its token shows (more once the user logs in); a certificate
	/// whose CKA_ID matches a private key on the token signs and decrypts with that key there.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class TElPKCS11CertStorage : TElCustomCertStorage
	{
		protected internal TElPKCS11Module FModule;
		protected internal string FDLLName = "";
		protected internal bool FOpened;
		protected internal ArrayList FSessionList = new ArrayList();
		protected internal ArrayList FCtxList = new ArrayList();
		protected internal TElPKCS11ConsumerCertStorage FConsumer;
		protected internal byte[] FUniqueID = new byte[16];

		public TElPKCS11CertStorage(System.ComponentModel.Component Owner) : base(Owner)
		{
			SBRandom.__Global.SBRndGenerate(ref FUniqueID, FUniqueID.Length);
			FConsumer = new TElPKCS11ConsumerCertStorage();
			FConsumer.FOwner = this;
		}

		public TElPKCS11CertStorage() : this(null)
		{
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed && Disposing)
				Close();
			base.Dispose(Disposing);
		}

		protected override int GetCount()
		{
			return FCtxList.Count;
		}

		protected override TElX509Certificate GetCertificates(int Index)
		{
			return ((Index >= 0) && (Index < FCtxList.Count)) ? (FCtxList[Index] as TElPKCS11StgCtx).Cert : null;
		}

		/// <summary>
		/// Loads the module named by DLLName; slots are then read from Module.
		/// </summary>
		public void Open()
		{
			if (FOpened)
				return;
			if (FDLLName.Length == 0)
				throw new EElCertStorageError(__Global.SNoPKCS11ProviderSpecified);
			FModule = SBPKCS11Base.__Global.ModuleList.LoadModule(FDLLName);
			FOpened = true;
		}

		public void Close()
		{
			if (!FOpened)
				return;
			CloseAllSessions(null);
			SBPKCS11Base.__Global.ModuleList.UnloadModule(FModule);
			FModule = null;
			FOpened = false;
		}

		/// <summary>
		/// Opens a session on the slot and adds the certificates of its token.
		/// </summary>
		public TElPKCS11SessionInfo OpenSession(int SlotIndex, bool ReadOnly)
		{
			if (!FOpened)
				throw new EElCertStorageError(__Global.SPKCS11ProviderNotOpened);
			TElPKCS11SessionInfo Result = FModule.OpenSession(SlotIndex, ReadOnly, FConsumer);
			FSessionList.Add(Result);
			Result.Slot.AddConsumer(FConsumer);
			RefreshSlotCertHandles(FSessionList.Count - 1);
			return Result;
		}

		public void CloseSession(int SessionIndex)
		{
			if ((SessionIndex < 0) || (SessionIndex >= FSessionList.Count))
				throw new EElCertStorageError(__Global.SIndexOutOfBounds);
			TElPKCS11SessionInfo Session = FSessionList[SessionIndex] as TElPKCS11SessionInfo;
			ClearCerts(Session);
			FSessionList.RemoveAt(SessionIndex);
			Session.Slot.RemoveConsumer(FConsumer);
			FModule.CloseSession(Session);
		}

		/// <summary>
		/// Closes the sessions on the slot, or all of them with a null slot.
		/// </summary>
		protected internal void CloseAllSessions(TElPKCS11SlotInfo Slot)
		{
			for (int i = FSessionList.Count - 1; i >= 0; i--)
				if ((Slot == null) || ((FSessionList[i] as TElPKCS11SessionInfo).Slot == Slot))
					CloseSession(i);
		}

		protected internal uint HandleNotification(uint hSession, uint aEvent)
		{
			return 0;
		}

		protected internal void ClearCerts(TElPKCS11SessionInfo Session)
		{
			for (int i = FCtxList.Count - 1; i >= 0; i--)
			{
				TElPKCS11StgCtx Ctx = FCtxList[i] as TElPKCS11StgCtx;
				if (Ctx.Session == Session)
				{
					FCtxList.RemoveAt(i);
					Ctx.Dispose();
				}
			}
			FRebuildChains = true;
		}

		/// <summary>
		/// Reads the X.509 certificates that the session's token shows; a session the storage
		/// didn't open (another user of the slot) is left alone.
		/// </summary>
		protected internal void RefreshSlotCertHandles(int SessionIndex)
		{
			if (SessionIndex < 0)
				return;
			TElPKCS11SessionInfo Session = FSessionList[SessionIndex] as TElPKCS11SessionInfo;
			ClearCerts(Session);
			Session.RefreshObjectList();
			for (int i = 0; i < Session.ObjectCount; i++)
			{
				TElPKCS11CertificateObject Obj = Session[i] as TElPKCS11CertificateObject;
				if ((Obj == null) || (Obj.CertificateType != TElPKCS11CertificateType.pctX509))
					continue;
				TElPKCS11StgCtx Ctx = new TElPKCS11StgCtx();
				Ctx.SlotInfo = Session.Slot;
				Ctx.Session = Session;
				Ctx.Handle = Obj.Handle;
				Ctx.Cert = new TElX509Certificate(null);
				TElPKCS11PrivateKeyObject Key = Session.GetObjectBySubjectOrID(TSBPKCS11ObjectType.otPrivateKey, Obj.Subject, Obj.KeyID, false, true) as TElPKCS11PrivateKeyObject;
				if (Key != null)
				{
					// The certificate's key then lives in the PKCS#11 crypto provider, which signs
					// and decrypts with the private key on the token.
					Ctx.PKHandle = Key.Handle;
					Ctx.KeyType = Key.KeyType;
					Ctx.Cert.CryptoProvider = GetCryptoProvider();
				}
				try
				{
					Ctx.Cert.LoadFromBuffer(Obj.Value);
				}
				catch (Exception E)
				{
					Ctx.Dispose();
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					continue;
				}
				Ctx.Cert.BelongsTo = SBX509.__Global.BT_PKCS11;
				if ((Key != null) && (Ctx.Cert.KeyMaterial != null))
				{
					Ctx.Cert.KeyMaterial.SetKeyHandle(Ctx.PKHandle);
					Ctx.Cert.KeyMaterial.SetSessionHandle(Session.Handle);
				}
				Ctx.SetCertStorageName();
				FCtxList.Add(Ctx);
			}
			FRebuildChains = true;
		}

		/// <summary>
		/// The PKCS#11 crypto provider, working with this storage's module.
		/// </summary>
		SBCryptoProv.TElCustomCryptoProvider GetCryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider Prov = SBCryptoProvPKCS11.__Global.PKCS11CryptoProvider();
			if (SBUtils.__Global.StringOfBytes(Prov.GetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH, null)) != FDLLName)
				Prov.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_DLL_PATH, SBUtils.__Global.BytesOfString(FDLLName));
			return Prov;
		}

		/// <summary>
		/// Writes the certificate to the token of the last session opened, as a public token object.
		/// </summary>
		public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
		{
			if (FSessionList.Count == 0)
				throw new EElCertStorageError(__Global.SPKCS11ProviderNotOpened);
			TElPKCS11SessionInfo Session = FSessionList[FSessionList.Count - 1] as TElPKCS11SessionInfo;
			TElPKCS11AttributeList Attrs = new TElPKCS11AttributeList(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize);
			try
			{
				byte[] Der = null;
				int Size = 0;
				Certificate.SaveToBuffer(ref Der, ref Size);
				Der = new byte[Size];
				Certificate.SaveToBuffer(ref Der, ref Size);
				Attrs.Add(SBPKCS11Base.__Global.CKA_VALUE, SBUtils.__Global.CloneArray(Der, 0, Size));
				Attrs.Add(SBPKCS11Base.__Global.CKA_SUBJECT, Certificate.WriteSubject());
				Attrs.Add(SBPKCS11Base.__Global.CKA_ISSUER, Certificate.WriteIssuer());
				Attrs.Add(SBPKCS11Base.__Global.CKA_SERIAL_NUMBER, Certificate.WriteSerialNumber());
				byte[] KeyID = FindKeyID(Session, Certificate);
				if (KeyID != null)
					Attrs.Add(SBPKCS11Base.__Global.CKA_ID, KeyID);
				TElPKCS11Object Obj = null;
				Session.AddObject(TSBPKCS11ObjectType.otX509Certificate, true, false, false, Attrs, ref Obj);
				if (Obj != null)
					Obj.Free();
			}
			finally
			{
				Attrs.Free();
			}
			base.Add(Certificate, CopyPrivateKey);
			RefreshSlotCertHandles(FSessionList.Count - 1);
		}

		/// <summary>
		/// The CKA_ID of the RSA private key on the token that belongs to the certificate (same
		/// modulus), so that the certificate and its key are found together; null if there is none.
		/// </summary>
		byte[] FindKeyID(TElPKCS11SessionInfo Session, TElX509Certificate Certificate)
		{
			byte[] M = null, E = null;
			int MSize = 0, ESize = 0;
			Certificate.GetRSAParams(ref M, ref MSize, ref E, ref ESize);
			if (MSize <= 0)
				return null;
			M = new byte[MSize];
			E = new byte[ESize];
			if (!Certificate.GetRSAParams(ref M, ref MSize, ref E, ref ESize))
				return null;
			M = SBCryptoProvPKCS11.__Global.TrimParam(SBUtils.__Global.CloneArray(M, 0, MSize));
			Session.RefreshObjectList();
			for (int i = 0; i < Session.ObjectCount; i++)
				if (Session[i] is TElPKCS11PrivateKeyObject)
					try
					{
						byte[] KeyM = SBPKCS11Base.__Global.GetAttributeValue(FModule.HLib, Session.Handle, Session[i].Handle, SBPKCS11Base.__Global.CKA_MODULUS);
						if (SBUtils.__Global.CompareContent(SBCryptoProvPKCS11.__Global.TrimParam(KeyM), M))
							return Session[i].KeyID;
					}
					catch (EElPKCS11Error)
					{
					}
			return null;
		}

		/// <summary>
		/// Deletes the certificate from its token.
		/// </summary>
		public override void Remove(int Index)
		{
			if ((Index < 0) || (Index >= FCtxList.Count))
				throw new EElCertStorageError(__Global.SIndexOutOfBounds);
			TElPKCS11StgCtx Ctx = FCtxList[Index] as TElPKCS11StgCtx;
			SBPKCS11Base.__Global.PKCS11CheckError(FModule.HLib, 22, SBPKCS11Base.__Global.C_DestroyObject(FModule.HLib, Ctx.Session.Handle, Ctx.Handle));
			FCtxList.RemoveAt(Index);
			Ctx.Dispose();
			FRebuildChains = true;
		}

		public string DLLName
		{
			get { return FDLLName; }
			set
			{
				if (FDLLName != value)
				{
					Close();
					FDLLName = value ?? "";
				}
			}
		}

		public TElPKCS11Module Module { get { return FModule; } }

		public byte[] UniqueID { get { return FUniqueID; } }
	}
}
