using System;
using System.Collections;
using SBUtils;
using SBPKCS11Common;

namespace SBPKCS11Base
{
	/// <summary>
	/// A slot of a PKCS#11 module and the token in it, as the module last reported them.
	/// </summary>
	public class TElPKCS11SlotInfo : TSBDisposableBase
	{
		protected internal TElPKCS11Module FModule;
		protected internal uint FSlotID;
		protected internal int FLoggedIn;
		protected internal bool FReadOnly;
		protected internal bool FAutoRefreshSupportedAlgorithms;
		protected internal ArrayList FConsumers = new ArrayList();
		protected internal ArrayList FAlgorithms = new ArrayList();
		protected internal string FSlotDescription = "";
		protected internal string FSlotManufacturerID = "";
		protected internal uint FSlotFlags;
		protected internal string FTokenModel = "";
		protected internal string FTokenSerial = "";
		protected internal uint FTokenFlags;

		/// <summary>
		/// Reads the slot's and, where one is present, the token's information again.
		/// </summary>
		public void Refresh()
		{
			TElPKCS11Module m = FModule;
			TPKCS11SlotInfo si = new TPKCS11SlotInfo(m.PlatformAlignment, m.PlatformPointerSize, m.PlatformLongIntSize);
			try
			{
				__Global.PKCS11CheckError(m.HLib, 5, __Global.C_GetSlotInfo(m.HLib, FSlotID, si.GetPointer()));
				si.Deserialize();
				FSlotDescription = __Global.GetPKCS11String(si.slotDescription, 64);
				FSlotManufacturerID = __Global.GetPKCS11String(si.manufacturerID, 32);
				FSlotFlags = si.flags;
			}
			finally
			{
				si.Free();
			}
			FTokenModel = FTokenSerial = "";
			FTokenFlags = 0;
			if (TokenPresent)
			{
				TPKCS11TokenInfo ti = new TPKCS11TokenInfo(m.PlatformAlignment, m.PlatformPointerSize, m.PlatformLongIntSize);
				try
				{
					__Global.PKCS11CheckError(m.HLib, 6, __Global.C_GetTokenInfo(m.HLib, FSlotID, ti.GetPointer()));
					ti.Deserialize();
					FTokenModel = __Global.GetPKCS11String(ti.model, 16);
					FTokenSerial = __Global.GetPKCS11String(ti.serialNumber, 16);
					FTokenFlags = ti.flags;
				}
				finally
				{
					ti.Free();
				}
				if (FAutoRefreshSupportedAlgorithms)
					RefreshSupportedAlgorithms();
			}
		}

		/// <summary>
		/// Reads the mechanisms the token offers and what each can do.
		/// </summary>
		public void RefreshSupportedAlgorithms()
		{
			TElPKCS11Module m = FModule;
			FAlgorithms.Clear();
			uint[] list = __Global.C_GetMechanismList(m.HLib, FSlotID);
			if (list == null)
				return;
			TPKCS11MechanismInfo mi = new TPKCS11MechanismInfo(m.PlatformAlignment, m.PlatformPointerSize, m.PlatformLongIntSize);
			try
			{
				foreach (uint mech in list)
				{
					if (__Global.C_GetMechanismInfo(m.HLib, FSlotID, mech, mi.GetPointer()) != 0)
						continue;
					mi.Deserialize();
					TElPKCS11AlgorithmInfo a = new TElPKCS11AlgorithmInfo();
					a.FMechanism = mech;
					a.FCanEncrypt = (mi.flags & 0x300) != 0; // CKF_ENCRYPT, CKF_DECRYPT
					a.FCanDigest = (mi.flags & 0x400) != 0;
					a.FCanSign = (mi.flags & 0x2800) != 0; // CKF_SIGN, CKF_VERIFY
					a.FCanSignRecover = (mi.flags & 0x5000) != 0;
					a.FCanGenerate = (mi.flags & 0x18000) != 0; // CKF_GENERATE, CKF_GENERATE_KEY_PAIR
					a.FCanWrap = (mi.flags & 0x60000) != 0;
					a.FCanDerive = (mi.flags & 0x80000) != 0;
					FAlgorithms.Add(a);
				}
			}
			finally
			{
				mi.Free();
			}
		}

		/// <summary>
		/// True when the token wants a PIN typed in: it needs a login and has no PIN pad of its own.
		/// </summary>
		public bool PinNeeded()
		{
			return ((FTokenFlags & 0x4) != 0) && ((FTokenFlags & 0x100) == 0); // CKF_LOGIN_REQUIRED, CKF_PROTECTED_AUTHENTICATION_PATH
		}

		public void AddConsumer(TElPKCS11Consumer Consumer)
		{
			if (FConsumers.IndexOf(Consumer) < 0)
				FConsumers.Add(Consumer);
		}

		public void RemoveConsumer(TElPKCS11Consumer Consumer)
		{
			FConsumers.Remove(Consumer);
		}

		public int ConsumerCount { get { return FConsumers.Count; } }

		public TElPKCS11Consumer this[int Index] { get { return (TElPKCS11Consumer)FConsumers[Index]; } }

		public TElPKCS11Module Module { get { return FModule; } }
		public uint SlotID { get { return FSlotID; } }
		public string SlotDescription { get { return FSlotDescription; } }
		public string SlotManufacturerID { get { return FSlotManufacturerID; } }
		public bool TokenPresent { get { return (FSlotFlags & 0x1) != 0; } } // CKF_TOKEN_PRESENT
		public string TokenModel { get { return FTokenModel; } }
		public string TokenSerial { get { return FTokenSerial; } }
		public bool ReadOnly { get { return FReadOnly || ((FTokenFlags & 0x2) != 0); } } // CKF_WRITE_PROTECTED
	}
}
