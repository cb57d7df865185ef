/*
 * Adds S/MIME signing and encryption to the simple MIME message. TElSimpleSMIMEMessage owns one
 * TElSimpleSMIMEOptions object and holds two certificate storages; when the message is assembled,
 * it builds a fresh S/MIME part handler, copies the certificate storages and the option values
 * into it, attaches it to the main part and then lets the base class write the stream. The options
 * object keeps a back-reference to its owning message, set in the message constructor. The two
 * enums and static classes at the end are small shared types with no logic.
 */
using System;
using SBSMIMECore;
#pragma warning disable 219, 642

namespace SBSMIMECore
{
	[System.ComponentModel.ToolboxItem(true)]
	public class TElSimpleSMIMEMessage : SBSimpleMIME.TElSimpleMIMEMessage
	{
		/// <summary>
		/// Each assembly creates a new handler, so option changes made between two assemblies take
		/// effect on the next one. Signing and encryption settings are copied only when the
		/// matching flag is set, so a disabled feature leaves the handler's own values untouched.
		/// The whole handler is configured before base.DoAssemble is called to write the stream.
		/// </summary>
		protected internal override int DoAssemble(System.IO.Stream Stream)
		{
			int Result;
			SBMIME.TElMessage Message;
			TElMessagePartHandlerSMime Handler;
			Message = GetMessage();
			Handler = new TElMessagePartHandlerSMime(null);
			Handler.CryptoProviderManager = FSMIMEOptions.CryptoProviderManager;
			Handler.EncoderCryptCertStorage = FEncryptCertStorage;
			Handler.EncoderSignCertStorage = FSignCertStorage;
			// The handler is attached to the main part before its encoder settings are filled in;
			// all of this still happens before the base assembly runs.
			Message.MainPart.MessagePartHandler = Handler;
			Handler.EncoderIncludeIssuerCertificates = FSMIMEOptions.IncludeIssuerCertificates;
			Handler.EncoderIgnoreCertAddress = FSMIMEOptions.FIgnoreCertAddress;
			if (FSMIMEOptions.FSignMessage)
			{
				Handler.EncoderSigned = true;
				Handler.EncoderSignOnlyClearFormat = FSMIMEOptions.FSignOnlyClearFormat;
				Handler.EncoderMicalg = FSMIMEOptions.FMicalg;
				Handler.EncoderSignBeforeCrypt = FSMIMEOptions.fSignBeforeCrypt;
				Handler.EncoderSignTime = FSMIMEOptions.FSignTime;
				Handler.EncoderSignRootHeader = FSMIMEOptions.FSignRootHeader;
			}
			if (FSMIMEOptions.FEncryptMessage)
			{
				Handler.EncoderCrypted = true;
				Handler.EncoderCryptBitsInKey = FSMIMEOptions.FEncryptBitsInKey;
				Handler.EncoderCryptAlgorithm = FSMIMEOptions.FEncryptAlgorithm;
				Handler.EncoderAlignEncryptedKey = FSMIMEOptions.FAlignEncryptedKey;
			}
			Result = base.DoAssemble(Stream);
			return Result;
		}
		
		public TElSimpleSMIMEMessage(SBUtils.TSBComponentBase AOwner)
		{
			// The options object is created once here and kept for the message's lifetime; the
			// SMIMEOptions setter copies values into it rather than replacing it.
			FSMIMEOptions = new TElSimpleSMIMEOptions();
			FSMIMEOptions.FMessage = this;
		}

		public TElSimpleSMIMEMessage() : this(null)
		{
		}
		
		public override void Destroy()
		{
			// A ref argument must have the parameter's exact type, so the field goes through a
			// base-typed temporary, and whatever the call leaves there is cast back into the
			// field.
			SBUtils.TSBDisposableBase __temp_object = (SBUtils.TSBDisposableBase)FSMIMEOptions;
			SBUtils.__Global.FreeAndNil(ref __temp_object);
			FSMIMEOptions = (TElSimpleSMIMEOptions)__temp_object;
			// The options are released before the base class is destroyed.
			base.Destroy();
		}
		
		protected internal SBCustomCertStorage.TElCustomCertStorage FEncryptCertStorage;
		
		protected internal SBCustomCertStorage.TElCustomCertStorage FSignCertStorage;
		
		protected internal TElSimpleSMIMEOptions FSMIMEOptions;
		
		protected internal void SetEncryptCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			FEncryptCertStorage = Value;
		}
		
		protected internal void SetSignCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			FSignCertStorage = Value;
		}
		
		protected internal void SetSMIMEOptions(TElSimpleSMIMEOptions Value)
		{
			// Copies values into the existing instance, so the back-reference to this message is
			// kept; a null Value throws inside Assign.
			FSMIMEOptions.Assign(Value);
		}
		
		public TElSimpleSMIMEOptions SMIMEOptions
		{
			get { return FSMIMEOptions; }
			set { SetSMIMEOptions(value); }
		}
		
		public SBCustomCertStorage.TElCustomCertStorage EncryptCertStorage
		{
			get { return FEncryptCertStorage; }
			set { SetEncryptCertStorage(value); }
		}
		
		public SBCustomCertStorage.TElCustomCertStorage SignCertStorage
		{
			get { return FSignCertStorage; }
			set { SetSignCertStorage(value); }
		}
	}


	public class TElSimpleSMIMEOptions : SBUtils.TSBDisposableBase
	{
		protected internal bool fSignBeforeCrypt;
		protected internal bool FEncryptMessage;
		protected internal bool FSignMessage;
		protected internal bool FSignOnlyClearFormat;
		protected internal bool FSignRootHeader;
		protected internal string FMicalg = null;
		protected internal int FEncryptAlgorithm;
		protected internal int FEncryptBitsInKey;
		protected internal bool FIncludeIssuerCertificates;
		protected internal DateTime FSignTime = new DateTime();
		protected internal bool FAlignEncryptedKey;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal bool FIgnoreCertAddress;
		protected internal TElSimpleSMIMEMessage FMessage;
		
		protected internal void SetCryptoProviderManager(SBCryptoProv.TElCustomCryptoProviderManager Value)
		{
			FCryptoProviderManager = Value;
		}
		
		/// <summary>
		/// Copies the signing, encryption, issuer-certificate, sign-time and key-alignment
		/// settings. CryptoProviderManager, IgnoreCertAddress and the owning message are not copied
		/// and keep the target's values.
		/// </summary>
		public void Assign(TElSimpleSMIMEOptions Source)
		{
			fSignBeforeCrypt = Source.fSignBeforeCrypt;
			FEncryptMessage = Source.FEncryptMessage;
			FSignMessage = Source.FSignMessage;
			FSignOnlyClearFormat = Source.FSignOnlyClearFormat;
			FSignRootHeader = Source.FSignRootHeader;
			FMicalg = Source.FMicalg;
			FEncryptAlgorithm = Source.FEncryptAlgorithm;
			FEncryptBitsInKey = Source.FEncryptBitsInKey;
			FIncludeIssuerCertificates = Source.FIncludeIssuerCertificates;
			FSignTime = Source.FSignTime;
			FAlignEncryptedKey = Source.FAlignEncryptedKey;
		}
		
		/// <summary>
		/// SignMessage and EncryptMessage are left false and SignTime keeps the default DateTime,
		/// so a new message is neither signed nor encrypted until a flag is set.
		/// </summary>
		public TElSimpleSMIMEOptions()
		{
			FAlignEncryptedKey = false;
			FCryptoProviderManager = null;
			FEncryptAlgorithm = 28675;
			FEncryptBitsInKey = 128;
			FIgnoreCertAddress = false;
			FMicalg = "sha1";
			fSignBeforeCrypt = true;
			FSignOnlyClearFormat = false;
		}

		public override void Destroy()
		{
			// Goes through the property setter, which only clears the reference and does not free
			// the manager.
			CryptoProviderManager = null;
			SBUtils.__Global.ReleaseString(ref FMicalg);
			base.Destroy();
		}
		
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { SetCryptoProviderManager(value); }
		}
		
		public bool EncryptMessage
		{
			get { return FEncryptMessage; }
			set { FEncryptMessage = value; }
		}
		
		public bool SignMessage
		{
			get { return FSignMessage; }
			set { FSignMessage = value; }
		}
		
		public bool SignBeforeCrypt
		{
			get { return fSignBeforeCrypt; }
			set { fSignBeforeCrypt = value; }
		}
		
		public bool SignOnlyClearFormat
		{
			get { return FSignOnlyClearFormat; }
			set { FSignOnlyClearFormat = value; }
		}

        public String MicAlg
        {
            get { return FMicalg; }
            set { FMicalg = value; }
        }
		
		public int EncryptAlgorithm
		{
			get { return FEncryptAlgorithm; }
			set { FEncryptAlgorithm = value; }
		}
		
		/// <summary>
		/// Backs the key size that DoAssemble passes to the handler, which it does only when
		/// EncryptMessage is set; the default is 128.
		/// </summary>
		public int EnryptBitsInKey
		{
			get { return FEncryptBitsInKey; }
			set { FEncryptBitsInKey = value; }
		}
		
		public bool IncludeIssuerCertificates
		{
			get { return FIncludeIssuerCertificates; }
			set { FIncludeIssuerCertificates = value; }
		}
		
		public bool SignRootHeader
		{
			get { return FSignRootHeader; }
			set { FSignRootHeader = value; }
		}
		
		public DateTime SignTime
		{
			get { return FSignTime; }
			set { FSignTime = value; }
		}
		
		public bool AlignEncryptedKey
		{
			get { return FAlignEncryptedKey; }
			set { FAlignEncryptedKey = value; }
		}
		
		public bool IgnoreCertAddress
		{
			get { return FIgnoreCertAddress; }
			set { FIgnoreCertAddress = value; }
		}
	}


	/// <summary>
	/// The three-valued state used for S/MIME checks. smbsNull stands for a state that has not been
	/// set yet, distinct from false.
	/// </summary>
	public enum TElSMimeBoolState
	{
		smbsNull,
		smbsFalse,
		smbsTrue,
		/// <summary>
		/// The names the CAdES handler uses for the same three states.
		/// </summary>
		Unknown = smbsNull,
		Invalid = smbsFalse,
		Valid = smbsTrue
	}
	
	/// <summary>
	/// Classifies a message by which protections it carries: none known, a signature only,
	/// encryption only, or both.
	/// </summary>
	public enum TElSMimeType
	{
		smtUnknown,
		smtSignOnly,
		smtCryptOnly,
		smtSignAndCrypt
	}

	static class TElSMimeError
	{
		public static Int16 Value;
	}

	static class TElSMimeErrors
	{
		public static short Value;
	}
}
