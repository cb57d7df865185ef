/*
 * Wraps objects held on a PKCS#11 token and reads their attributes into fields. An object is built
 * in one of two ways. With a manager, it uses the manager's module and session and reads nothing
 * at construction. With a module, session, slot and handle, the constructor calls the virtual
 * LoadProperties at once. Each class's LoadProperties calls its base first and then reads its own
 * attributes through the typed read helpers, which all go through GetAttribute and keep a default
 * when the token answers with error 18. Clone copies an object on the token and asks GetMetaClass
 * for the factory, so the copy gets the runtime class of the original.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using SBUtils;

using SBPKCS11Base;

namespace SBPKCS11Manager
{
    /// <summary>
    /// Holds the message texts for exceptions; the manager-based object constructor throws with
    /// SObjectOwnerMustBeSpecified.
    /// </summary>
    public class __Global
    {
        internal const string SPKCS11ProviderNotOpened = "PKCS#11 storage is not opened";
        internal const string SIndexOutOfBounds = "Index out of bounds";
        internal const string SObjectOwnerMustBeSpecified = "An owning ElPKCS11Manager for the object must be specified";
    }

    /// <summary>
    /// Inherits the message constants, so they can also be reached through Unit.
    /// </summary>
    public class Unit : __Global
    {
    }
}

// The object classes are the ones SBPKCS11Base names: its sessions build them too.
namespace SBPKCS11Base
{
    using SBPKCS11Manager;



	/// <summary>
	/// Represents a PKCS#11 object
	/// </summary>
    public class TElPKCS11Object : TSBDisposableBase
    {
		/// <summary>
		/// Set only by the manager-based constructor; when it is not null, size and attribute reads
		/// go through the manager and its session instead of FModule and FSession.
		/// </summary>
		protected internal TElPKCS11Manager FOwner;
		protected internal UInt32 FHandle;
		/// <summary>
		/// Size the token reports for the object; it stays unchanged when the size query fails with
		/// error 130.
		/// </summary>
		protected internal UInt32 FHwSize;
		protected internal Byte[] FID;
		protected internal String FLabel_;
		/// <summary>
		/// LoadProperties does not read these three flags; they hold only what is assigned through
		/// their properties.
		/// </summary>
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
				// Uses the manager's module and session when an owner is set and the object's own
				// otherwise, writing the answer straight into FHwSize.
				SBPKCS11Base.__Global.PKCS11CheckError(23, SBPKCS11Base.__Global.C_GetObjectSize((FOwner != null ? FOwner.FModule : FModule).HLib, (FOwner != null ? FOwner.FSession : FSession).Handle, FHandle, ref FHwSize));
			}
			catch (EElPKCS11Error rE)
			{
				// Only error 130 from the size query is tolerated, so loading goes on to the ID
				// and label; any other error propagates out of the constructor that called
				// LoadProperties.
				if (rE.ErrorCode != 130)
					throw;
			}
			// When these attributes are absent, the ID falls back to EmptyArray() and the label to
			// an empty string.
			ReadBinaryAttribute(258u /* CKA_ID */, out FID);
			ReadStringAttribute(3u /* CKA_LABEL */, "", out FLabel_);
		}

		/// <summary>
		/// Decodes the attribute bytes as UTF-8. Only error 18 from GetAttribute is swallowed,
		/// leaving DefValue in Value and returning false; every other error is rethrown.
		/// </summary>
		protected internal Boolean ReadStringAttribute(UInt32 AttributeType, String DefValue, out String Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = DefValue;
			try
			{
				tmp = GetAttribute(AttributeType);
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

		/// <summary>
		/// Value starts as EmptyArray() and is replaced only on success; error 18 gives false and
		/// other errors are rethrown.
		/// </summary>
		protected internal Boolean ReadBinaryAttribute(UInt32 AttributeType, out Byte[] Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = SBUtils.__Global.EmptyArray();
			try
			{
				tmp = GetAttribute(AttributeType);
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

		/// <summary>
		/// Reads the first four bytes as a little-endian number and ignores any further bytes; null
		/// or fewer than four bytes return false and keep DefValue.
		/// </summary>
		protected internal Boolean ReadIntAttribute(UInt32 AttributeType, UInt32 DefValue, out UInt32 Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = DefValue;
			try
			{
				tmp = GetAttribute(AttributeType);
				if ((tmp != null) && (tmp.Length >= 4))
				{
					// Example: bytes 03 00 00 00 give 3, and 00 01 00 00 give 256.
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

		/// <summary>
		/// Accepts exactly one byte, with any nonzero value meaning true; any other length returns
		/// false and keeps DefValue.
		/// </summary>
		protected internal Boolean ReadBoolAttribute(UInt32 AttributeType, Boolean DefValue, out Boolean Value)
		{
			Byte[] tmp;
			Boolean result = false;
			Value = DefValue;
			try
			{
				tmp = GetAttribute(AttributeType);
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

		/// <summary>
		/// Needs exactly eight bytes; other lengths return false and leave Value at the OLE
		/// Automation zero date.
		/// </summary>
		protected internal Boolean ReadDateAttribute(UInt32 AttributeType, out DateTime Value)
		{
			Byte[] tmp;
			Int32 year;
			UInt16 month, day;
			Boolean result = false;
			Value = DateTime.FromOADate(0);
			try
			{
				tmp = GetAttribute(AttributeType);
				if ((tmp != null) && (tmp.Length == 8))
				{
					// CK_DATE keeps the year, month and day as ASCII digits ("20240131").
					year = (tmp[0] - 48) * 1000 + (tmp[1] - 48) * 100 + (tmp[2] - 48) * 10 + (tmp[3] - 48);
					// Each byte minus 48 is its digit value, so the month bytes '1' and '3' give
					// (49-48)*10 + (51-48) = 13.
					month = (UInt16)((tmp[4] - 48) * 10 + (tmp[5] - 48));
					day = (UInt16)((tmp[6] - 48) * 10 + (tmp[7] - 48));
					// Digits that form no real date, such as month 13, make the DateTime
					// constructor throw; the catch keeps the zero date, but the method still
					// returns true.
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

		/// <summary>
		/// Only stores the owner and reads nothing from the token, unlike the module-based
		/// constructor.
		/// </summary>
		public TElPKCS11Object(TElPKCS11Manager Owner)
		{
			if (Owner == null)
				throw new EElPKCS11Error(SBPKCS11Manager.__Global.SObjectOwnerMustBeSpecified);

			FOwner = Owner;
		}

		/// <summary>
		/// Set only by the module-based constructor; Clone and the no-owner branch of GetAttribute
		/// use these fields directly.
		/// </summary>
		protected internal TElPKCS11Module FModule;
		protected internal TElPKCS11SessionInfo FSession;
		protected internal TElPKCS11SlotInfo FSlot;
		protected internal TSBPKCS11ObjectType FObjectType;
		protected internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;

		/// <summary>
		/// An object that a session found on its token or created there.
		/// </summary>
		public TElPKCS11Object(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
		{
			FModule = Module;
			FSession = Session;
			FSlot = Slot;
			FHandle = Handle;
			FCryptoProvider = CryptoProvider;
			// Derived constructors overwrite this after the base constructor returns.
			FObjectType = TSBPKCS11ObjectType.otData;
			// This is a virtual call from a constructor, so a derived override runs here before
			// that class's own constructor body, for example before TElPKCS11PublicKeyObject sets
			// otPublicKey. Overrides must not rely on anything a derived constructor sets.
			LoadProperties();
		}

		/// <summary>
		/// An attribute of the object as the token gives it, through the manager or the session.
		/// </summary>
		protected internal Byte[] GetAttribute(UInt32 AttributeType)
		{
			// With an owner, the handle is read through the owner's session, and FModule and
			// FSession are not needed.
			if (FOwner != null)
				return FOwner.GetObjectAttribute(FOwner.FSession.Handle, FHandle, AttributeType);
			return SBPKCS11Base.__Global.GetAttributeValue(FModule.HLib, FSession.Handle, FHandle, AttributeType);
		}

		/// <summary>
		/// Copies the object on the token, with the given flags and attributes changed.
		/// </summary>
		public TElPKCS11Object Clone(Boolean Token, Boolean Private, Boolean Modifiable, TElPKCS11AttributeList Attributes)
		{
			// Clone uses FModule and FSession directly, so it needs an object built with the
			// module-based constructor. The list is laid out with the module's platform alignment
			// and sizes.
			TElPKCS11AttributeList attrs = new TElPKCS11AttributeList(FModule.PlatformAlignment, FModule.PlatformPointerSize, FModule.PlatformLongIntSize);
			byte[] buffer = null;
			UInt32 newHandle = 0;
			try
			{
				if (Attributes != null)
					attrs.Assign(Attributes);
				// CKA_TOKEN and CKA_PRIVATE go to positions 0 and 1, ahead of any attributes
				// copied from the caller.
				attrs.Insert(0, SBPKCS11Base.__Global.CKA_TOKEN, Token);
				attrs.Insert(1, SBPKCS11Base.__Global.CKA_PRIVATE, Private);
				// CKA_MODIFIABLE is appended only when the session's token property 4 is set;
				// otherwise the Modifiable argument has no effect.
				if (FSession.get_TokenProps(4))
					attrs.Add(SBPKCS11Base.__Global.CKA_MODIFIABLE, Modifiable);
				int size = 0;
				// The first pass with IntPtr.Zero only fills size; the buffer is then made that
				// large and filled by the second pass.
				attrs.Serialize(IntPtr.Zero, ref size);
				buffer = new byte[size];
				// Pinned so the garbage collector can't move the buffer while native C_CopyObject
				// reads the template through its address; the handle is freed in the finally
				// block.
				GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try
				{
					attrs.Serialize(h.AddrOfPinnedObject(), ref size);
					// On success, newHandle receives the handle of the copy made on the token.
					SBPKCS11Base.__Global.PKCS11CheckError(FModule.HLib, 21, SBPKCS11Base.__Global.C_CopyObject(FModule.HLib, FSession.Handle, FHandle, h.AddrOfPinnedObject(), (UInt32)attrs.Count, ref newHandle));
				}
				finally
				{
					h.Free();
				}
			}
			finally
			{
				// attrs is freed even when serialization or the copy throws.
				attrs.Free();
			}
			// GetMetaClass picks the factory of the runtime class. Cloning a public key therefore
			// gives a TElPKCS11PublicKeyObject, whose constructor loads properties from the new
			// handle.
			return GetMetaClass().@new(FModule, FSession, FSlot, newHandle, true, FCryptoProvider) as TElPKCS11Object;
		}

		/// <summary>
		/// ObjectLabel and Label_ share FLabel_, and KeyID and ID share FID.
		/// </summary>
		public String ObjectLabel { get { return FLabel_; } }

		public Byte[] KeyID { get { return FID; } }

		public TSBPKCS11ObjectType ObjectType { get { return FObjectType; } }

		/// <summary>
		/// Each subclass overrides this to return its own MetaClass, and Clone depends on that.
		/// </summary>
		public virtual MetaClass GetMetaClass() { return MetaClass.Instance; }

		/// <summary>
		/// Makes the object class that fits a token object.
		/// </summary>
		public class MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static MetaClass Instance { get { return FInstance; } }
			/// <summary>
			/// Creates the base class; each derived MetaClass overrides this to create its own
			/// class.
			/// </summary>
			public virtual object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11Object(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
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

		/// <summary>
		/// This setter, and the ones below it, change only the field in memory; nothing is written
		/// to the token.
		/// </summary>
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
		/// <summary>
		/// Filled by LoadProperties from CKA_START_DATE and CKA_END_DATE; an absent date leaves the
		/// OLE Automation zero date.
		/// </summary>
		protected internal DateTime FValidFrom;
		protected internal DateTime FValidTo;

		/// <summary>
		/// Fills in the object properties from the token
		/// </summary>
		protected internal override void LoadProperties()
		{
			// Base attributes are read first, then the two dates.
			base.LoadProperties();
			ReadDateAttribute(272u /* CKA_START_DATE */, out FValidFrom);
			ReadDateAttribute(273u /* CKA_END_DATE */, out FValidTo);
		}

		public TElPKCS11KeyObject(TElPKCS11Manager Owner) : base(Owner)
		{
		}

		public TElPKCS11KeyObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
		}

		/// <summary>
		/// The CKK_ key type, as the token gives it.
		/// </summary>
		public UInt32 KeyType
		{
			get
			{
				UInt32 Value;
				// Read from the token on every get rather than cached; it returns 0xFFFFFFFF when
				// the read gives error 18 or fewer than four bytes.
				ReadIntAttribute(SBPKCS11Base.__Global.CKA_KEY_TYPE, 0xFFFFFFFF, out Value);
				return Value;
			}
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
		/// <summary>
		/// These usage flags stay false when the token gives no one-byte value for them.
		/// </summary>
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
			// Raw subject bytes, or EmptyArray() when the attribute is absent.
			ReadBinaryAttribute(257u /* CKA_SUBJECT */, out FSubject);
			ReadBoolAttribute(134u /* CKA_TRUSTED */, false, out FTrusted);
			ReadBoolAttribute(266u /* CKA_VERIFY */, false, out FVerify);
			ReadBoolAttribute(267u /* CKA_VERIFY_RECOVER */, false, out FVerifyRecover);
			ReadBoolAttribute(262u /* CKA_WRAP */, false, out FWrap);
		}

		public TElPKCS11PublicKeyObject(TElPKCS11Manager Owner) : base(Owner)
		{
		}

		public TElPKCS11PublicKeyObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			// Runs after the base constructor, so LoadProperties has already read the attributes;
			// this replaces the otData that the base constructor set.
			FObjectType = TSBPKCS11ObjectType.otPublicKey;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11PublicKeyObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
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

		/// <summary>
		/// The setter stores the given array itself.
		/// </summary>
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
