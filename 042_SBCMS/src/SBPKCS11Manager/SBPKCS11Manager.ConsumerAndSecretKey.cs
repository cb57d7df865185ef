/*
 * Connects a PKCS#11 manager to the consumer callbacks and defines the secret key object. The
 * consumer subclass forwards each callback from a session to its owning manager. The key class
 * reads its usage flags from the token when properties load, and its metaclass lets code that
 * holds only the class create instances.
 */
using SBConstants;
using SBPKCS11Base;
using SBPKCS11Common;
using SBUtils;
using SBX509;
using SBRSA;
using SBDSA;
using SBECC;
namespace SBPKCS11Manager {
	public class EPKCS11ManagerError : EElPKCS11Error {
		public EPKCS11ManagerError(string Message) : base(Message) {	}
		public EPKCS11ManagerError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake) { }
	}
	
	/// <summary>
	/// FOwner must be set before any callback arrives, since every override calls through it.
	/// </summary>
	public class TElPKCS11ConsumerManager : TElPKCS11Consumer {
		protected internal TElPKCS11Manager FOwner;
		/// <summary>
		/// The Session argument is not used; the owner's whole object list is dropped and rebuilt.
		/// </summary>
		protected internal override void RescanContents(TElPKCS11SessionInfo Session) {
			FOwner.ClearObjects();
			FOwner.RefreshObjects();
		}
		
		/// <summary>
		/// Returns a new empty array on each call.
		/// </summary>
		protected internal override byte[] GetUniqueID() {
			byte[] Result;

			Result = new byte[0];
			return Result;
		}
		
		/// <summary>
		/// Ignores Slot and closes the owner's one session.
		/// </summary>
		protected internal override void CloseAllSessions(TElPKCS11SlotInfo Slot) {
			FOwner.CloseSession();
		}
		
		/// <summary>
		/// The owner's return value is passed back to the caller unchanged.
		/// </summary>
		protected internal override uint HandleNotification(uint hSession, uint aEvent) {
			return FOwner.HandleNotification(hSession, aEvent);
		}
	}
}

// The object classes are the ones SBPKCS11Base names: its sessions build them too.
namespace SBPKCS11Base
{
    using SBPKCS11Manager;

	public class TElPKCS11SecretKeyObject : TElPKCS11KeyObject {
		protected internal bool FDecrypt;
		protected internal bool FEncrypt;
		protected internal bool FExtractable;
		protected internal bool FSensitive;
		protected internal bool FSign;
		protected internal bool FUnwrap;
		protected internal bool FVerify;
		protected internal bool FWrap;
		/// <summary>
		/// Base properties load first. Each attribute code is then read into the flag it is paired
		/// with here, with false passed as the second argument.
		/// </summary>
		protected internal override void LoadProperties() {
			base.LoadProperties();
			ReadBoolAttribute(261, false, out FDecrypt);
			ReadBoolAttribute(260, false, out FEncrypt);
			ReadBoolAttribute(354, false, out FExtractable);
			ReadBoolAttribute(259, false, out FSensitive);
			ReadBoolAttribute(264, false, out FSign);
			ReadBoolAttribute(262, false, out FWrap);
			ReadBoolAttribute(263, false, out FUnwrap);
			ReadBoolAttribute(266, false, out FVerify);
		}
		
		public TElPKCS11SecretKeyObject(TElPKCS11Manager Owner) : base(Owner) {	
		}

		public TElPKCS11SecretKeyObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			// Only this constructor sets the object type; the Owner constructor leaves it to the
			// base class.
			FObjectType = TSBPKCS11ObjectType.otSecretKey;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11SecretKeyObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}

		/// <summary>
		/// The setters here change only the cached field; this code writes nothing back to the
		/// token.
		/// </summary>
		public bool Decrypt {
			get {
				return FDecrypt;
			}
			set {
				FDecrypt = value;
			}
		}

		public bool Encrypt {
			get {
				return FEncrypt;
			}
			set {
				FEncrypt = value;
			}
		}

		public bool Extractable {
			get {
				return FExtractable;
			}
			set {
				FExtractable = value;
			}
		}

		public bool Sensitive {
			get {
				return FSensitive;
			}
			set {
				FSensitive = value;
			}
		}

		public bool Sign {
			get {
				return FSign;
			}
			set {
				FSign = value;
			}
		}

		public bool Unwrap {
			get {
				return FUnwrap;
			}
			set {
				FUnwrap = value;
			}
		}

		public bool Verify {
			get {
				return FVerify;
			}
			set {
				FVerify = value;
			}
		}

		public bool Wrap {
			get {
				return FWrap;
			}
			set {
				FWrap = value;
			}
		}
	}
}
