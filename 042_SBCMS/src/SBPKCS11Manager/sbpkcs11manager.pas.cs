/*
 * Models a PKCS#11 private key object. LoadProperties fills the decrypt, sign, sign-recover,
 * unwrap, sensitive, extractable and always-authenticate flags, plus the subject bytes, from the
 * object's attributes after the base class loads its own. A nested MetaClass singleton creates
 * this subtype from module, session, slot and handle arguments. The property setters change only
 * the local fields.
 */
namespace SBPKCS11Base {
	using SBPKCS11Manager;
	using System.Runtime.InteropServices;
	using SBPKCS11;
	using SBUtils;
	
	using SBPKCS11Base;
	using SBPKCS11Common;
	using SBStrUtils;
	using SBEncoding;
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS11PrivateKeyObject : TElPKCS11KeyObject
	{
		protected internal bool FAlwaysAuthenticate;
		protected internal bool FDecrypt;
		protected internal bool FExtractable;
		protected internal bool FSensitive;
		protected internal bool FSign;
		protected internal bool FSignRecover;
		protected internal byte[] FSubject;
		protected internal bool FUnwrap;

		protected internal override void LoadProperties()
		{
			// Runs first so that inherited key fields are loaded before the private-key
			// attributes.
			base.LoadProperties();

			ReadBoolAttribute((uint)PKCS11.CKA_ALWAYS_AUTHENTICATE, false, out FAlwaysAuthenticate);
			ReadBoolAttribute((uint)PKCS11.CKA_DECRYPT, false, out FDecrypt);
			ReadBoolAttribute((uint)PKCS11.CKA_EXTRACTABLE, false, out FExtractable);
			ReadBoolAttribute((uint)PKCS11.CKA_SENSITIVE, false, out FSensitive);
			ReadBoolAttribute((uint)PKCS11.CKA_SIGN, false, out FSign);
			ReadBoolAttribute((uint)PKCS11.CKA_SIGN_RECOVER, false, out FSignRecover);
			ReadBinaryAttribute((uint)PKCS11.CKA_SUBJECT, out FSubject);
			ReadBoolAttribute((uint)PKCS11.CKA_UNWRAP, false, out FUnwrap);
		}

		/// <summary>
		/// This constructor does not set FObjectType. The module-based constructor below does,
		/// marking the object as a private key.
		/// </summary>
		public TElPKCS11PrivateKeyObject(TElPKCS11Manager Owner) : base(Owner)
		{
		}

		public TElPKCS11PrivateKeyObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			FObjectType = TSBPKCS11ObjectType.otPrivateKey;
		}

		/// <summary>
		/// Returns the shared MetaClass instance, so every private key object reports the same
		/// factory.
		/// </summary>
		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11PrivateKeyObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}

		public bool AlwaysAuthenticate
		{
			get
			{
				return FAlwaysAuthenticate;
			}
			set
			{
				FAlwaysAuthenticate = value;
			}
		}

		public bool Decrypt
		{
			get
			{
				return FDecrypt;
			}
			set
			{
				FDecrypt = value;
			}
		}

		public bool Extractable
		{
			get
			{
				return FExtractable;
			}
			set
			{
				FExtractable = value;
			}
		}

		public bool Sensitive
		{
			get
			{
				return FSensitive;
			}
			set
			{
				FSensitive = value;
			}
		}

		public bool Sign
		{
			get
			{
				return FSign;
			}
			set
			{
				FSign = value;
			}
		}

		public bool SignRecover
		{
			get
			{
				return FSignRecover;
			}
			set
			{
				FSignRecover = value;
			}
		}

		public byte[] Subject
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

		public bool Unwrap
		{
			get
			{
				return FUnwrap;
			}
			set
			{
				FUnwrap = value;
			}
		}
	}
}
