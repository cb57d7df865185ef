using System;
using System.Text;

using SBUtils;

using SBPKCS11Base;

namespace SBPKCS11Manager
{
    public class __Global
    {
        internal const string SPKCS11ProviderNotOpened = "PKCS#11 storage is not opened";
        internal const string SIndexOutOfBounds = "Index out of bounds";
        internal const string SObjectOwnerMustBeSpecified = "An owning ElPKCS11Manager for the object must be specified";
    }

    public class Unit : __Global
    {
    }


	/// <summary>
	/// Represents a PKCS#11 object
	/// </summary>
    public class TElPKCS11Object
    {
		protected internal TElPKCS11Manager FOwner;
		protected internal UInt32 FHandle;
		protected internal UInt32 FHwSize;
		protected internal Byte[] FID;
		protected internal String FLabel_;
		protected internal Boolean FModifiable;
		protected internal Boolean FPrivate_;
		protected internal Boolean FToken;

		/// <summary>
		/// Fills in the object properties from the token
		/// </summary>
		protected internal virtual void LoadProperties()
		{
			// fill in object properties
			try
			{
				SBPKCS11Base.__Global.PKCS11CheckError(23, SBPKCS11Base.__Global.C_GetObjectSize(FOwner.FModule.HLib, FOwner.FSession.Handle, FHandle, ref FHwSize));
			}
			catch (EElPKCS11Error rE)
			{
				if (rE.ErrorCode != 130)
					throw;
			}
			ReadBinaryAttribute(258u /* CKA_ID */, out FID);
			ReadStringAttribute(3u /* CKA_LABEL */, "", out FLabel_);
		}

		protected internal Boolean ReadStringAttribute(UInt32 AttributeType, String DefValue, out String Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = DefValue;
			try
			{
				tmp = FOwner.GetObjectAttribute(FOwner.FSession.Handle, FHandle, AttributeType);
				Value = Encoding.UTF8.GetString(tmp);
				result = true;
			}
			catch (EElPKCS11Error rE)
			{
				if (rE.ErrorCode != 18)
					throw;
			}

			return result;
		}

		protected internal Boolean ReadBinaryAttribute(UInt32 AttributeType, out Byte[] Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = SBUtils.__Global.EmptyArray();
			try
			{
				tmp = FOwner.GetObjectAttribute(FOwner.FSession.Handle, FHandle, AttributeType);
				Value = SBUtils.__Global.CloneBuffer(tmp);
				result = true;
			}
			catch (EElPKCS11Error rE)
			{
				if (rE.ErrorCode != 18)
					throw;
			}
			return result;
		}

		protected internal Boolean ReadIntAttribute(UInt32 AttributeType, UInt32 DefValue, out UInt32 Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = DefValue;
			try
			{
				tmp = FOwner.GetObjectAttribute(FOwner.FSession.Handle, FHandle, AttributeType);
				if ((tmp != null) && (tmp.Length == 4))
				{
					Value = (UInt32)tmp[3] << 24 | (UInt32)tmp[2] << 16 | (UInt32)tmp[1] << 8 | tmp[0];
					result = true;
				}
			}
			catch (EElPKCS11Error rE)
			{
				if (rE.ErrorCode != 18)
					throw;
			}
			return result;
		}

		protected internal Boolean ReadBoolAttribute(UInt32 AttributeType, Boolean DefValue, out Boolean Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = DefValue;
			try
			{
				tmp = FOwner.GetObjectAttribute(FOwner.FSession.Handle, FHandle, AttributeType);
				if ((tmp != null) && (tmp.Length == 1))
				{
					Value = tmp[0] != 0;
					result = true;
				}
			}
			catch (EElPKCS11Error rE)
			{
				if (rE.ErrorCode != 18)
					throw;
			}
			return result;
		}

		protected internal Boolean ReadDateAttribute(UInt32 AttributeType, out DateTime Value)
		{
			Byte[] tmp;
			Int32 year;
			UInt16 month, day;
			Boolean result = false;
			Value = DateTime.FromOADate(0);
			try
			{
				tmp = FOwner.GetObjectAttribute(FOwner.FSession.Handle, FHandle, AttributeType);
				if ((tmp != null) && (tmp.Length == 8))
				{
					year = tmp[3] << 24 | tmp[2] << 16 | tmp[1] << 8 | tmp[0];
					month = (UInt16)(tmp[5] << 8 | tmp[4]);
					day = (UInt16)(tmp[7] << 8 | tmp[6]);
					try
					{
						Value = new DateTime(year, month, day);
					}
					catch
					{ }
					result = true;
				}
			}
			catch (EElPKCS11Error rE)
			{
				if (rE.ErrorCode != 18)
					throw;
			}

			return result;
		}

		public TElPKCS11Object(TElPKCS11Manager Owner)
		{
			if (Owner == null)
				throw new EElPKCS11Error(__Global.SObjectOwnerMustBeSpecified);

			FOwner = Owner;
		}

		public UInt32 Handle
		{
			get
			{
				return FHandle;
			}
		}

		public UInt32 HWSize
		{
			get
			{
				return FHwSize;
			}
		}

		public Byte[] ID
		{
			get
			{
				return FID;
			}
		}

		public String Label_
		{
			get
			{
				return FLabel_;
			}

			set
			{
				FLabel_ = value;
			}
		}

		public Boolean Modifiable
		{
			get
			{
				return FModifiable;
			}

			set
			{
				FModifiable = value;
			}
		}

		public Boolean Private_
		{
			get
			{
				return FPrivate_;
			}

			set
			{
				FPrivate_ = value;
			}
		}

		public Boolean Token
		{
			get
			{
				return FToken;
			}

			set
			{
				FToken = value;
			}
		}

	}


	/// <summary>
	/// Represents a PKCS#11 key
	/// </summary>
    public class TElPKCS11KeyObject : TElPKCS11Object
    {
		protected internal DateTime FValidFrom;
		protected internal DateTime FValidTo;

		/// <summary>
		/// Fills in the object properties from the token
		/// </summary>
		protected internal override void LoadProperties()
		{
			base.LoadProperties();
			ReadDateAttribute(272u /* CKA_START_DATE */, out FValidFrom);
			ReadDateAttribute(273u /* CKA_END_DATE */, out FValidTo);
		}

		public TElPKCS11KeyObject(TElPKCS11Manager Owner) : base(Owner)
		{
		}

		public DateTime ValidFrom
		{
			get
			{
				return FValidFrom;
			}

			set
			{
				FValidFrom = value;
			}
		}

		public DateTime ValidTo
		{
			get
			{
				return FValidTo;
			}

			set
			{
				FValidTo = value;
			}
		}
	}


	/// <summary>
	/// Represents a PKCS#11 public key
	/// </summary>
    public class TElPKCS11PublicKeyObject : TElPKCS11KeyObject
    {
		protected internal Boolean FEncrypt;
		protected internal Byte[] FSubject;
		protected internal Boolean FTrusted;
		protected internal Boolean FVerify;
		protected internal Boolean FVerifyRecover;
		protected internal Boolean FWrap;

		/// <summary>
		/// Fills in the object properties from the token
		/// </summary>
		protected internal override void LoadProperties()
		{
			base.LoadProperties();

			ReadBoolAttribute(260u /* CKA_ENCRYPT */, false, out FEncrypt);
			ReadBinaryAttribute(257u /* CKA_SUBJECT */, out FSubject);
			ReadBoolAttribute(134u /* CKA_TRUSTED */, false, out FTrusted);
			ReadBoolAttribute(266u /* CKA_VERIFY */, false, out FVerify);
			ReadBoolAttribute(267u /* CKA_VERIFY_RECOVER */, false, out FVerifyRecover);
			ReadBoolAttribute(262u /* CKA_WRAP */, false, out FWrap);
		}

		public TElPKCS11PublicKeyObject(TElPKCS11Manager Owner) : base(Owner)
		{
		}

		public Boolean Encrypt
		{
			get
			{
				return FEncrypt;
			}

			set
			{
				FEncrypt = value;
			}
		}

		public Byte[] Subject
		{
			get
			{
				return FSubject;
			}

			set
			{
				FSubject = value;
			}
		}

		public Boolean Trusted
		{
			get
			{
				return FTrusted;
			}

			set
			{
				FTrusted = value;
			}
		}

		public Boolean Verify
		{
			get
			{
				return FVerify;
			}

			set
			{
				FVerify = value;
			}
		}

		public Boolean VerifyRecover
		{
			get
			{
				return FVerifyRecover;
			}

			set
			{
				FVerifyRecover = value;
			}
		}

		public Boolean Wrap
		{
			get
			{
				return FWrap;
			}

			set
			{
				FWrap = value;
			}
		}
	}
}
