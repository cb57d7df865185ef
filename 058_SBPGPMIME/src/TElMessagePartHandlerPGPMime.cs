using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBMIME;
using SBMIMEStream;
using SBStringList;
using SBPGP;
using SBPGPKeys;
using SBPGPConstants;

namespace SBPGPMIME
{
	/// <summary>
	/// Writes its part as PGP/MIME (RFC 3156): multipart/signed with a detached signature, or
	/// multipart/encrypted (signed inside when Sign is set too). Signers are the keys of SigningKeys
	/// whose user IDs name a From address and recipients those of EncryptingKeys naming a To, Cc or
	/// Bcc address, unless IgnoreHeaderSigners/IgnoreHeaderRecipients take every key. An address
	/// without a key is reported to OnSigningKeyNotFound/OnEncryptingKeyNotFound, which may drop it.
	/// </summary>
	[ToolboxItem(false)]
	public class TElMessagePartHandlerPGPMime : TElMessagePartHandler
	{
		new public class MetaClass : TElMessagePartHandler.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override System.Type ActualType
			{
				get { return typeof(TElMessagePartHandlerPGPMime); }
			}

			protected internal override bool IsSupportedThisContentType(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
			{
				return false;
			}

			public override string GetDescription()
			{
				return "PGP/MIME";
			}

			public override object @new(object aParams)
			{
				return new TElMessagePartHandlerPGPMime(aParams);
			}
		}

		static TElMessagePartHandlerPGPMime()
		{
			SBMIME.__Global.RegisteredMessagePartHandlers.AddHandler(MetaClass.Instance);
		}

		protected internal TElPGPKeyring FEncryptingKeys;
		protected internal TElPGPKeyring FSigningKeys;
		protected internal TElPGPWriter FWriter = new TElPGPWriter();
		protected internal bool FSign;
		protected internal bool FEncrypt;
		protected internal bool FIgnoreHeaderRecipients;
		protected internal bool FIgnoreHeaderSigners;
		protected internal bool FUseNewFeatures;
		protected internal bool FUseOldPackets;
		/// <summary>
		/// The pme* flags of what went wrong.
		/// </summary>
		protected internal int FErrors;
		protected internal TSBPGPKeyPassphraseEvent FOnKeyPassphrase;
		protected internal TSBPGPKeyNotFoundEvent FOnEncryptingKeyNotFound;
		protected internal TSBPGPKeyNotFoundEvent FOnSigningKeyNotFound;

		public TElMessagePartHandlerPGPMime(object aParams) : base(aParams)
		{
		}

		public override TElMessagePartHandler.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		protected internal override void Clear()
		{
			base.Clear();
			FErrors = 0;
		}

		/// <summary>
		/// The keys of Keys (secret ones with Secret) whose user IDs name one of the addresses of the
		/// header's fields; null after an address without a key that the event doesn't drop.
		/// </summary>
		TElPGPKeyring SelectKeys(TElPGPKeyring Keys, bool Secret, bool All, string[] Fields, TSBPGPKeyNotFoundEvent NotFound)
		{
			TElPGPKeyring Result = new TElPGPKeyring();
			if (Keys == null)
				return Result;
			if (All)
			{
				if (Secret)
					foreach (TElPGPSecretKey K in Keys.FSecretKeys)
						Result.AddSecretKey(K);
				else
					foreach (TElPGPPublicKey K in Keys.FPublicKeys)
						Result.AddPublicKey(K);
				return Result;
			}
			foreach (string Name in Fields)
				for (int f = 0; fElMessagePart.Header.GetField(Name, f) != null; f++)
					foreach (TElMailAddress Address in TElMailAddress.ParseList(fElMessagePart.Header.GetField(Name, f).Value))
					{
						bool Found = false;
						foreach (TElPGPPublicKey K in Keys.FPublicKeys)
							for (int u = 0; u < K.UserIDCount; u++)
								if (SBMIME.__Global.WideSameText(K.get_UserIDs(u).EmailAddress, Address.Address) && (!Secret || K.SecretKey != null))
								{
									Found = true;
									if (Secret)
										Result.AddSecretKey(K.SecretKey);
									else
										Result.AddPublicKey(K);
								}
						bool Exclude = false;
						if (!Found && NotFound != null)
							NotFound(this, Address, ref Exclude);
						if (!Found && !Exclude)
							return null;
					}
			return Result;
		}

		static bool IsContentField(TElMessageHeaderField Field)
		{
			return Field.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The part as it is without this handler and with only its Content-* fields: the entity that
		/// is signed or encrypted.
		/// </summary>
		byte[] InnerEntity(string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding, ref int Result)
		{
			TElMessagePart Part = fElMessagePart;
			TElMessageHeader Outer = Part.FHeader;
			TElMessageHeader Inner = new TElMessageHeader();
			foreach (TElMessageHeaderField F in Outer.FFields)
				if (IsContentField(F))
					Inner.FFields.Add(F);
			TAnsiStringMIMEStream Buffer = new TAnsiStringMIMEStream();
			Part.FHandler = null;
			Part.FHeader = Inner;
			try
			{
				Result = Part.Assemble(Buffer, Charset, HeaderEncoding, BodyEncoding, AttachEncoding);
			}
			finally
			{
				Part.FHeader = Outer;
				Part.FHandler = this;
			}
			byte[] Data = SBUtils.__Global.CloneArray(Buffer.Memory, 0, (int)Buffer.Size);
			Buffer.Dispose();
			return Data;
		}

		protected internal override int OnAssemble(TAnsiStringMIMEStream Destination, string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding, TElOnAssembleState State, int Item, string sBoundary, ref bool bIsHandled, ref bool bStopAssemble)
		{
			if (State != TElOnAssembleState.asStarted)
				return 0;
			if (!FSign && !FEncrypt)
			{
				FErrors |= SBPGPMIME.__Global.pmeActionNotSelected;
				return 9;
			}
			TElPGPKeyring Signers = null, Recipients = null;
			if (FSign)
			{
				Signers = SelectKeys(FSigningKeys, true, FIgnoreHeaderSigners, new string[] { "From" }, FOnSigningKeyNotFound);
				if (Signers == null)
					FErrors |= SBPGPMIME.__Global.pmeSenderKeyNotFound;
				else if (Signers.SecretCount == 0)
					FErrors |= SBPGPMIME.__Global.pmeNoSigners;
			}
			if (FEncrypt && FWriter.EncryptionType != TSBPGPEncryptionType.etPassphrase)
			{
				Recipients = SelectKeys(FEncryptingKeys, false, FIgnoreHeaderRecipients, new string[] { "To", "Cc", "Bcc" }, FOnEncryptingKeyNotFound);
				if (Recipients == null)
					FErrors |= SBPGPMIME.__Global.pmeRecipientKeyNotFound;
				else if (Recipients.PublicCount == 0 && FWriter.EncryptionType == TSBPGPEncryptionType.etPublicKey)
					FErrors |= SBPGPMIME.__Global.pmeNoRecipients;
			}
			if (FErrors != 0)
				return 9;
			int Result = 0;
			byte[] Entity = InnerEntity(Charset, HeaderEncoding, BodyEncoding, AttachEncoding, ref Result);
			if (Result != 0)
				return Result;
			FWriter.SigningKeys = Signers;
			FWriter.EncryptingKeys = Recipients;
			FWriter.OnKeyPassphrase = FOnKeyPassphrase;
			FWriter.Armor = true;
			MemoryStream Pgp = new MemoryStream();
			string Boundary = "=_PGP_" + Guid.NewGuid().ToString("N");
			string ContentType;
			if (FEncrypt)
			{
				FWriter.Encrypt(new MemoryStream(Entity), Pgp, FSign);
				ContentType = "multipart/encrypted; protocol=\"application/pgp-encrypted\"; boundary=\"" + Boundary + "\"";
			}
			else
			{
				FWriter.SignDetached(new MemoryStream(Entity), Pgp);
				ContentType = "multipart/signed; micalg=" + FWriter.HashAlgorithmName + "; protocol=\"application/pgp-signature\"; boundary=\"" + Boundary + "\"";
			}
			foreach (TElMessageHeaderField F in fElMessagePart.Header.FFields)
				if (!IsContentField(F))
					TElMessagePart.Write(Destination, TElMessageHeader.FieldLine(F));
			TElMessagePart.Write(Destination, "Content-Type: " + ContentType + "\r\n\r\n--" + Boundary + "\r\n");
			if (FEncrypt)
				TElMessagePart.Write(Destination, "Content-Type: application/pgp-encrypted\r\n\r\nVersion: 1\r\n\r\n--" + Boundary + "\r\n" +
					"Content-Type: application/octet-stream; name=\"encrypted.asc\"\r\n\r\n");
			else
				TElMessagePart.Write(Destination, SBUtils.__Global.SBConcatArrays(Entity, SBUtils.__Global.BytesOfString("\r\n--" + Boundary + "\r\n" +
					"Content-Type: application/pgp-signature; name=\"signature.asc\"\r\n\r\n")));
			TElMessagePart.Write(Destination, Pgp.ToArray());
			TElMessagePart.Write(Destination, "\r\n--" + Boundary + "--\r\n");
			bIsHandled = true;
			return 0;
		}

		protected internal override void SetError()
		{
			fErrorText = "";
			string[] Texts = { " Unknown error.", " PGP part not found.", " Invalid signature.", " Unverifiable signature.", " Recipient key not found.",
				" Sender key not found.", " No recipients.", " No signers.", " Neither signing nor encryption selected." };
			for (int i = 0, Code = SBPGPMIME.__Global.pmeFirst; Code <= SBPGPMIME.__Global.pmeLast; i++, Code <<= 1)
				if ((FErrors & Code) == Code)
					fErrorText += Texts[i];
		}

		public override void Destroy()
		{
			FWriter.Dispose();
			base.Destroy();
		}

		public int Errors { get { return FErrors; } }
		public TElPGPKeyring EncryptingKeys { get { return FEncryptingKeys; } set { FEncryptingKeys = value; } }
		public TElPGPKeyring SigningKeys { get { return FSigningKeys; } set { FSigningKeys = value; } }
		public bool Sign { get { return FSign; } set { FSign = value; } }
		public bool Encrypt { get { return FEncrypt; } set { FEncrypt = value; } }
		public bool Compress { get { return FWriter.Compress; } set { FWriter.Compress = value; } }
		public bool IgnoreHeaderRecipients { get { return FIgnoreHeaderRecipients; } set { FIgnoreHeaderRecipients = value; } }
		public bool IgnoreHeaderSigners { get { return FIgnoreHeaderSigners; } set { FIgnoreHeaderSigners = value; } }
		public int CompressionAlgorithm { get { return FWriter.CompressionAlgorithm; } set { FWriter.CompressionAlgorithm = value; } }
		public int HashAlgorithm { get { return FWriter.HashAlgorithm; } set { FWriter.HashAlgorithm = value; } }
		public int SymmetricKeyAlgorithm { get { return FWriter.SymmetricKeyAlgorithm; } set { FWriter.SymmetricKeyAlgorithm = value; } }
		public bool UseNewFeatures { get { return FUseNewFeatures; } set { FUseNewFeatures = value; } }
		public bool UseOldPackets { get { return FUseOldPackets; } set { FUseOldPackets = value; } }
		public TSBPGPEncryptionType EncryptionType { get { return FWriter.EncryptionType; } set { FWriter.EncryptionType = value; } }
		public TSBPGPProtectionType Protection { get { return FWriter.Protection; } set { FWriter.Protection = value; } }
		public TElStringList Passphrases { get { return FWriter.Passphrases; } set { FWriter.Passphrases = value; } }
		public TElStringList ArmorHeaders { get { return FWriter.ArmorHeaders; } set { FWriter.ArmorHeaders = value; } }
	}
}
