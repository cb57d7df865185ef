/*
 * Lets MIME messages carry and read OpenPGP data: a part handler for application/pgp-keys parts,
 * an options object, and a simple message class that passes those options to a PGP/MIME handler.
 * The keys handler registers itself in the global handler list when its type is initialized. When
 * parsing, it copies the finished part's body into a PGP keyring. When assembling, it writes a
 * fixed Content-Type line and then the saved keyring. Problems are recorded as bits in an error
 * mask, and SetError turns that mask into readable text.
 */
using System;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBMIME ;
using SBMIMEStream ;
using SBStringList ;
using SBPGPKeys ;
using SBPGP ;
using SBPGPConstants ;
using SBPGPStreams ;
using SBSimpleMIME ;
using SBPGPMIME;

namespace SBPGPMIME
{
    /// <summary>
    /// Part handler for single application/pgp-keys parts; FKeys holds the keys read from or
    /// written to the part, and FErrors collects error bits: 2 means no keys were decoded, 4 means
    /// there are no public keys to write.
    /// </summary>
    [ToolboxItem(false)]
    public class TElMessagePartHandlerPGPKeys : TElMessagePartHandler
    {
        /// <summary>
        /// Describes this handler to the registry through one shared instance: it reports the
        /// handled type, a factory and content-type tests. A pgp-keys part is never treated as
        /// text, plain text or multipart.
        /// </summary>
        new public class MetaClass : TElMessagePartHandler.MetaClass
        {
            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }

            }

            public override System.Type ActualType
            {
                get
                {
                    return typeof(TElMessagePartHandlerPGPKeys);
                }

            }

            /// <summary>
            /// Returns false for any content type, so the MIME layer never treats a keys part as
            /// text.
            /// </summary>
            protected internal override bool IsText(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
            {
                return false;
            }

            protected internal override bool IsTextPlain(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
            {
                return false;
            }

            protected internal override bool IsMultipart(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
            {
                return false;
            }

            /// <summary>
            /// Claims only parts whose content type matches application/pgp-keys; the header field
            /// and the header itself are not looked at.
            /// </summary>
            protected internal override bool IsSupportedThisContentType(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
            {
                return SBMIME.__Global.WideSameText(wsContentType, "application/pgp-keys");
            }

            public override string GetDescription()
            {
                return "PGP/Keys";
            }

            /// <summary>
            /// Factory the registry uses to build a handler for a matching part; aParams is passed
            /// on unchanged to the handler constructor.
            /// </summary>
            public override object @new(object aParams)
            {
                return new TElMessagePartHandlerPGPKeys(aParams);
            }

            /// <summary>
            /// Singleton created by the static constructor; the registration and all the static
            /// wrappers below go through it.
            /// </summary>
            internal static readonly MetaClass fInstance;
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public MetaClass() { }
        }


        /// <summary>
        /// Registers the meta-class singleton the first time this type is initialized, so
        /// application/pgp-keys parts are only routed here after that has happened.
        /// </summary>
        static TElMessagePartHandlerPGPKeys()
        {
            { SBMIME.__Global.RegisteredMessagePartHandlers.AddHandler(TElMessagePartHandlerPGPKeys.MetaClass.Instance); }
            ;
        }

        /// <summary>
        /// Static shortcut to the singleton's description ("PGP/Keys").
        /// </summary>
        public static string GetDescription()
        {
            return TElMessagePartHandlerPGPKeys.MetaClass.fInstance.GetDescription();
        }

        /// <summary>
        /// Keyring owned by this handler: it is created in the constructor, emptied by Clear,
        /// copied by Clone and freed in Destroy.
        /// </summary>
        protected internal TElPGPKeyring FKeys;
        /// <summary>
        /// Bit mask of errors: 2 = keys not found, 4 = no public keys; SetError turns it into text.
        /// </summary>
        protected internal int FErrors;

        /// <summary>
        /// Starts with an empty keyring that has no owning component.
        /// </summary>
        public TElMessagePartHandlerPGPKeys(object aParams) : base(aParams)
        {
            FKeys = new TElPGPKeyring((Component)null);
        }

        /// <summary>
        /// Frees the owned keyring before the base teardown; FreeAndNil leaves the field null
        /// afterwards.
        /// </summary>
        public override void Destroy()
        {
            { object o = FKeys; SBUtils.__Global.FreeAndNil(ref o); FKeys = (SBPGPKeys.TElPGPKeyring)o; }
            ;
            base.Destroy();
        }

        /// <summary>
        /// Static wrappers like this one forward to the singleton, so the static and meta-class
        /// answers always agree.
        /// </summary>
        protected internal static bool IsText(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
        {
            return TElMessagePartHandlerPGPKeys.MetaClass.fInstance.IsText(wsContentType, ContentTypeField, Header);
        }

        protected internal static bool IsTextPlain(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
        {
            return TElMessagePartHandlerPGPKeys.MetaClass.fInstance.IsTextPlain(wsContentType, ContentTypeField, Header);
        }

        protected internal static bool IsMultipart(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
        {
            return TElMessagePartHandlerPGPKeys.MetaClass.fInstance.IsMultipart(wsContentType, ContentTypeField, Header);
        }

        protected internal static bool IsSupportedThisContentType(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
        {
            return TElMessagePartHandlerPGPKeys.MetaClass.fInstance.IsSupportedThisContentType(wsContentType, ContentTypeField, Header);
        }

        /// <summary>
        /// Returns the shared singleton, so every instance reports the same meta-class.
        /// </summary>
        public override TElMessagePartHandler.MetaClass GetMetaClass()
        {
            return TElMessagePartHandlerPGPKeys.MetaClass.fInstance;
        }

        public TElPGPKeyring Keys
        {
            get
            {
                return FKeys;
            }

        }

        /// <summary>
        /// Resets the base state, the error mask and the keyring, so a reused handler starts with
        /// no keys and no errors.
        /// </summary>
        protected internal override void Clear()
        {
            base.Clear();
            FErrors = 0;
            FKeys.Clear();
        }

        /// <summary>
        /// Builds a fresh handler that copies the error bits and exports every key into its own
        /// keyring, so the clone's keyring is separate from this one.
        /// </summary>
        protected internal override TElMessagePartHandler Clone()
        {
            TElMessagePartHandlerPGPKeys result = new TElMessagePartHandlerPGPKeys(null);
            result.FErrors = FErrors;
            FKeys.ExportTo(result.FKeys);
            return result;
        }

        /// <summary>
        /// Called once for each assembly stage. asStarted makes sure a Content-Type field exists,
        /// asAfterFields swaps that field for the fixed pgp-keys line, and asAfterPart writes the
        /// keyring and then a CRLF. Returns 0 on success and 9 when there is nothing to write.
        /// </summary>
        protected internal override int OnAssemble(TAnsiStringMIMEStream Destination, string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding, TElOnAssembleState State, int Item, string sBoundary, ref bool bIsHandled, ref bool bStopAssemble)
        {
            int result;
            TElMessageHeaderField WSCurrentField;
            byte[] dummy;
            // With no public keys the part cannot be built at any stage: it returns error 9 and
            // sets bit 4 ("No public keys.").
            if (FKeys.PublicCount == 0)
            {
                result = 9;
                FErrors |= 4;
                return result;
            }

            // Defaults: success, and the stage is left for the caller to handle unless a branch
            // below claims it.
            result = 0;
            bIsHandled = false;
            // Once assembly is told to stop, the after-part stage writes nothing, not even the
            // closing CRLF.
            if (bStopAssemble && (State == TElOnAssembleState.asAfterPart))
                return result;
            if ((State != TElOnAssembleState.asStarted) && (FKeys.PublicCount == 0))
                return result;
            switch (State)
            {
                case TElOnAssembleState.asStarted:
                {
                    // Adds a placeholder Content-Type when none exists, so the asAfterFields stage
                    // meets a Content-Type field and writes the fixed pgp-keys header in its
                    // place. The placeholder value itself is never written.
                    WSCurrentField = fElMessagePart.Header.GetField("Content-Type", 0);
                    if (WSCurrentField == null)
                        fElMessagePart.Header.SetField("Content-Type", "dummy", 0, false);
                    break;
                }

                // Writes the whole keyring to the destination in armored form, then ends the part
                // body with CRLF.
                case TElOnAssembleState.asAfterPart:
                {
                    if (!bIsHandled && !bStopAssemble)
                        FKeys.Save(Destination, null, true);
                    SBMIMEStream.__Global.WriteStringToStream(SBConstants.__Global.CRLFByteArray, Destination, 0, -1);
                    break;
                }

                // Item indexes the header field just written; only the Content-Type field is
                // replaced, and every other field goes through untouched.
                case TElOnAssembleState.asAfterFields:
                {
                    WSCurrentField = fElMessagePart.Header.GetField(Item);
                    if ((WSCurrentField != null) && SBMIME.__Global.WideSameText(WSCurrentField.Name, "Content-Type"))
                    {
                        bIsHandled = true;
                        // Writes the fixed header line and sets bIsHandled, so the caller's own
                        // form of this field is not written as well.
                        dummy = SBUtils.__Global.BytesOfString("Content-Type: application/pgp-keys\r\n");
                        SBMIMEStream.__Global.WriteStringToStream(dummy, Destination, 0, -1);
                        SBUtils.__Global.ReleaseArray(ref dummy);
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Acts only at the end of a part, unless the part is already handled and parsing has been
        /// stopped. Returns 0 when keys decoded with no errors, 1 when they decoded but error bits
        /// were already set, and 9 when nothing was decoded.
        /// </summary>
        protected internal override int OnParse(Stream Source, string Boundary, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers, TElOnParseState State, int Item, ref bool bIsHandled, ref bool bStopParse)
        {
            int result = 0;
            if ((State == TElOnParseState.psAfterPart) && !(bIsHandled && bStopParse))
            {
                if (DecodeKeys())
                {
                    if (FErrors != 0)
                        result = 1;
                }
                else
                {
                    // Nothing was decoded because the part is multipart, has no Content-Type, or
                    // has a different type; bit 2 maps to " Keys not found.".
                    result = 9;
                    FErrors |= 2;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads keys from the part's body. It returns true only for a non-multipart part whose
        /// Content-Type value matches application/pgp-keys; for any other part it returns false and
        /// leaves the keyring unchanged.
        /// </summary>
        protected internal bool DecodeKeys()
        {
            bool result;
            TElMessageHeaderField Field;
            TAnsiStringMIMEStream TempStream;
            Field = fElMessagePart.Header.GetField("Content-Type", 0);
            if (!fElMessagePart.IsMultipart() && (Field != null) && SBMIME.__Global.WideSameText(Field.Value, "application/pgp-keys"))
            {
                TempStream = new TAnsiStringMIMEStream();
                try
                {
                    // The body is a slice of the shared message stream: it seeks to the body
                    // start, copies exactly BodyLen bytes into a temporary stream, and rewinds
                    // that stream so Load reads from its first byte.
                    fElMessagePart.Stream.Position = (long)fElMessagePart.StreamPosBegin;
                    SBMIMEStream.__Global.WriteStreamToStream(fElMessagePart.Stream, TempStream, (long)fElMessagePart.BodyLen);
                    TempStream.Position = (long)0;
                    FKeys.Load(TempStream, null, true);
                }
                finally
                {
                    {
                        // Frees the temporary copy whether or not Load throws, so a failed load
                        // does not leak the buffer.
                        object o = TempStream; SBUtils.__Global.FreeAndNil(ref o); TempStream = (SBMIMEStream.TAnsiStringMIMEStream)o; 
                    }
                }

                // Marks this part as the decoded one for the MIME layer.
                fDecodedPart = fElMessagePart;
                result = true;
            }
            else
                result = false;
            return result;
        }

        /// <summary>
        /// Rebuilds fErrorText from FErrors by testing Code 4, 3, 2 and 1 in that order and
        /// stopping when Code reaches 0. Code 3 has no case, so it adds nothing. Example: FErrors =
        /// 6 gives " No public keys. Keys not found." (the text starts with a space).
        /// </summary>
        protected internal override void SetError()
        {
            int Code;
            int I, J;
            fErrorText = "";
            Code = 4;
            I = 1;
            J = 4;
            if (J >= I)
            {
                I--;
                do
                {
                    // Matches only when every bit of Code is set; for Code 3, FErrors = 6 gives 3
                    // & 6 = 2, which is not a match.
                    if ((Code & FErrors) == Code)
                    {
                        switch (Code)
                        {
                            case 1:
                            {
                                fErrorText += " Unknown error.";
                                break;
                            }

                            case 2:
                            {
                                fErrorText += " Keys not found.";
                                break;
                            }

                            case 4:
                            {
                                fErrorText += " No public keys.";
                                break;
                            }
                        }

                    }

                    Code--;
                }
                while (Code != I);
            }
        }
    }


    /// <summary>
    /// Holds the settings for a PGP/MIME message: whether to sign, encrypt and compress, which
    /// algorithms to use, passphrases and armor headers. The object owns both string lists.
    /// </summary>
    public class TElSimplePGPMIMEOptions : SBUtils.TSBDisposableBase
    {
        protected internal bool FCompressMessage;
        protected internal bool FEncryptMessage;
        protected internal bool FIgnoreHeaderRecipients;
        protected internal bool FIgnoreHeaderSigners;
        protected internal bool FSignMessage;
        protected internal int FHashAlgorithm;
        protected internal int FCompressionAlgorithm;
        protected internal int FCompressionLevel;
        protected internal int FSymmetricKeyAlgorithm;
        protected internal bool FUseOldPackets;
        protected internal bool FUseNewFeatures;
        protected internal TSBPGPProtectionType FProtection;
        protected internal TSBPGPEncryptionType FEncryptionType;
        protected internal TElStringList FPassphrases;
        protected internal TElStringList FArmorHeaders;

        /// <summary>
        /// Defaults: public-key encryption, normal protection, symmetric algorithm 3, one Version
        /// armor header; the flags start false and the other numbers start at 0.
        /// </summary>
        public TElSimplePGPMIMEOptions()
        {
            FPassphrases = new TElStringList();
            FArmorHeaders = new TElStringList();
            FArmorHeaders.Add("Version: SecureBlackbox 16.0.330.0");
            FEncryptionType = TSBPGPEncryptionType.etPublicKey;
            FProtection = TSBPGPProtectionType.ptNormal;
            FSymmetricKeyAlgorithm = 3;
        }

        /// <summary>
        /// Frees both owned lists before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            { object o = FPassphrases; SBUtils.__Global.FreeAndNil(ref o); FPassphrases = (SBStringList.TElStringList)o; }
            ;
            { object o = FArmorHeaders; SBUtils.__Global.FreeAndNil(ref o); FArmorHeaders = (SBStringList.TElStringList)o; }
            ;
            base.Destroy();
        }

        /// <summary>
        /// Copies the caller's entries into the owned list instead of keeping the caller's list, so
        /// the caller still owns and frees its own list.
        /// </summary>
        protected internal void SetPassphrases(TElStringList Value)
        {
            FPassphrases.Assign(Value);
        }

        protected internal void SetArmorHeaders(TElStringList Value)
        {
            FArmorHeaders.Assign(Value);
        }

        /// <summary>
        /// Copies settings from Source. CompressionLevel, IgnoreHeaderRecipients and
        /// IgnoreHeaderSigners are left as they already are on this object. The list contents are
        /// copied into this object's own lists.
        /// </summary>
        public void Assign(TElSimplePGPMIMEOptions Source)
        {
            FSignMessage = Source.FSignMessage;
            FEncryptMessage = Source.FEncryptMessage;
            FCompressMessage = Source.FCompressMessage;
            FHashAlgorithm = Source.FHashAlgorithm;
            FCompressionAlgorithm = Source.FCompressionAlgorithm;
            FSymmetricKeyAlgorithm = Source.FSymmetricKeyAlgorithm;
            FUseOldPackets = Source.FUseOldPackets;
            FUseNewFeatures = Source.FUseNewFeatures;
            FEncryptionType = Source.EncryptionType;
            Protection = Source.Protection;
            Passphrases.Assign(Source.Passphrases);
            ArmorHeaders.Assign(Source.ArmorHeaders);
        }

        public TSBPGPEncryptionType EncryptionType
        {
            get
            {
                return FEncryptionType;
            }

            set
            {
                FEncryptionType = value;
            }

        }

        /// <summary>
        /// Setting this replaces the contents of the owned list; the list instance itself stays the
        /// same, so references taken earlier still see the new entries.
        /// </summary>
        public TElStringList Passphrases
        {
            get
            {
                return FPassphrases;
            }

            set
            {
                SetPassphrases(value);
            }

        }

        public TSBPGPProtectionType Protection
        {
            get
            {
                return FProtection;
            }

            set
            {
                FProtection = value;
            }

        }

        public int HashAlgorithm
        {
            get
            {
                return FHashAlgorithm;
            }

            set
            {
                FHashAlgorithm = value;
            }

        }

        public int CompressionAlgorithm
        {
            get
            {
                return FCompressionAlgorithm;
            }

            set
            {
                FCompressionAlgorithm = value;
            }

        }

        public int CompressionLevel
        {
            get
            {
                return FCompressionLevel;
            }

            set
            {
                FCompressionLevel = value;
            }

        }

        public int SymmetricKeyAlgorithm
        {
            get
            {
                return FSymmetricKeyAlgorithm;
            }

            set
            {
                FSymmetricKeyAlgorithm = value;
            }

        }

        public bool UseOldPackets
        {
            get
            {
                return FUseOldPackets;
            }

            set
            {
                FUseOldPackets = value;
            }

        }

        public bool UseNewFeatures
        {
            get
            {
                return FUseNewFeatures;
            }

            set
            {
                FUseNewFeatures = value;
            }

        }

        public bool CompressMessage
        {
            get
            {
                return FCompressMessage;
            }

            set
            {
                FCompressMessage = value;
            }

        }

        public bool EncryptMessage
        {
            get
            {
                return FEncryptMessage;
            }

            set
            {
                FEncryptMessage = value;
            }

        }

        public bool IgnoreHeaderRecipients
        {
            get
            {
                return FIgnoreHeaderRecipients;
            }

            set
            {
                FIgnoreHeaderRecipients = value;
            }

        }

        public bool IgnoreHeaderSigners
        {
            get
            {
                return FIgnoreHeaderSigners;
            }

            set
            {
                FIgnoreHeaderSigners = value;
            }

        }

        public bool SignMessage
        {
            get
            {
                return FSignMessage;
            }

            set
            {
                FSignMessage = value;
            }

        }

        /// <summary>
        /// Like Passphrases, setting this copies entries into the owned list.
        /// </summary>
        public TElStringList ArmorHeaders
        {
            get
            {
                return FArmorHeaders;
            }

            set
            {
                SetArmorHeaders(value);
            }

        }
    }


    /// <summary>
    /// Simple MIME message that is signed, encrypted and/or compressed with PGP/MIME when
    /// assembled. The keyrings are held by reference and not owned; the options object is owned.
    /// </summary>
    [ToolboxItem(true)]
    public class TElSimplePGPMIMEMessage : SBSimpleMIME.TElSimpleMIMEMessage
    {
        /// <summary>
        /// Caller-supplied keyrings; Destroy never frees them, so they must outlive any assembly
        /// that uses them.
        /// </summary>
        protected internal TElPGPKeyring FEncryptingKeys;
        protected internal TElSimplePGPMIMEOptions FPGPMIMEOptions;
        protected internal TElPGPKeyring FSigningKeys;
        protected internal TSBPGPKeyNotFoundEvent FOnEncryptingKeyNotFound;
        protected internal TSBPGPKeyPassphraseEvent FOnKeyPassphrase;
        protected internal TSBPGPKeyNotFoundEvent FOnSigningKeyNotFound;

        /// <summary>
        /// Builds a new PGP/MIME handler for each assembly and copies onto it the keyrings, the
        /// option values and the three event handlers. It attaches the handler to the main part and
        /// only then runs the base assembly. CompressionLevel is not among the values passed on.
        /// </summary>
        protected internal override int DoAssemble(System.IO.Stream Stream)
        {
            TElMessage Message;
            TElMessagePartHandlerPGPMime Handler;
            Message = GetMessage();
            Handler = new TElMessagePartHandlerPGPMime(null);
            Handler.EncryptingKeys = EncryptingKeys;
            Handler.SigningKeys = FSigningKeys;
            // The handler must be on the main part before base.DoAssemble runs, because the base
            // assembly works from the message's main part.
            Message.MainPart.MessagePartHandler = Handler;
            Handler.IgnoreHeaderRecipients = FPGPMIMEOptions.IgnoreHeaderRecipients;
            Handler.IgnoreHeaderSigners = FPGPMIMEOptions.IgnoreHeaderSigners;
            Handler.CompressionAlgorithm = FPGPMIMEOptions.CompressionAlgorithm;
            Handler.HashAlgorithm = FPGPMIMEOptions.HashAlgorithm;
            Handler.SymmetricKeyAlgorithm = FPGPMIMEOptions.SymmetricKeyAlgorithm;
            Handler.UseNewFeatures = FPGPMIMEOptions.UseNewFeatures;
            Handler.UseOldPackets = FPGPMIMEOptions.UseOldPackets;
            Handler.EncryptionType = FPGPMIMEOptions.EncryptionType;
            Handler.Passphrases = FPGPMIMEOptions.Passphrases;
            Handler.ArmorHeaders = FPGPMIMEOptions.ArmorHeaders;
            Handler.Protection = FPGPMIMEOptions.Protection;
            Handler.FOnKeyPassphrase = FOnKeyPassphrase;
            Handler.FOnEncryptingKeyNotFound = FOnEncryptingKeyNotFound;
            Handler.FOnSigningKeyNotFound = FOnSigningKeyNotFound;
            Handler.Sign = FPGPMIMEOptions.FSignMessage;
            Handler.Encrypt = FPGPMIMEOptions.FEncryptMessage;
            Handler.Compress = FPGPMIMEOptions.FCompressMessage;
            return base.DoAssemble(Stream);
        }

        /// <summary>
        /// Creates the owned options object with its defaults.
        /// </summary>
        public TElSimplePGPMIMEMessage()
        {
            FPGPMIMEOptions = new TElSimplePGPMIMEOptions();
        }

        /// <summary>
        /// Frees only the options; the keyrings belong to the caller.
        /// </summary>
        public override void Destroy()
        {
            { object o = FPGPMIMEOptions; SBUtils.__Global.FreeAndNil(ref o); FPGPMIMEOptions = (TElSimplePGPMIMEOptions)o; }
            ;
            base.Destroy();
        }

        /// <summary>
        /// Copies settings into the owned options object rather than keeping the caller's instance.
        /// </summary>
        protected internal void SetPGPMIMEOptions(TElSimplePGPMIMEOptions Value)
        {
            FPGPMIMEOptions.Assign(Value);
        }

        /// <summary>
        /// Stores the reference only; the keyring is neither copied nor taken over.
        /// </summary>
        protected internal void SetEncryptingKeys(TElPGPKeyring Value)
        {
            FEncryptingKeys = Value;
        }

        protected internal void SetSigningKeys(TElPGPKeyring Value)
        {
            FSigningKeys = Value;
        }

        public TElPGPKeyring EncryptingKeys
        {
            get
            {
                return FEncryptingKeys;
            }

            set
            {
                SetEncryptingKeys(value);
            }

        }

        public TElSimplePGPMIMEOptions PGPMIMEOptions
        {
            get
            {
                return FPGPMIMEOptions;
            }

            set
            {
                SetPGPMIMEOptions(value);
            }

        }

        public TElPGPKeyring SigningKeys
        {
            get
            {
                return FSigningKeys;
            }

            set
            {
                SetSigningKeys(value);
            }

        }

        public TSBPGPKeyNotFoundEvent OnEncryptingKeyNotFound
        {
            get
            {
                return FOnEncryptingKeyNotFound;
            }

            set
            {
                FOnEncryptingKeyNotFound = value;
            }

        }

        public TSBPGPKeyPassphraseEvent OnKeyPassphrase
        {
            get
            {
                return FOnKeyPassphrase;
            }

            set
            {
                FOnKeyPassphrase = value;
            }

        }

        public TSBPGPKeyNotFoundEvent OnSigningKeyNotFound
        {
            get
            {
                return FOnSigningKeyNotFound;
            }

            set
            {
                FOnSigningKeyNotFound = value;
            }

        }
    }

    /// <summary>
    /// Exception type for PGP/MIME handler errors; each constructor passes its arguments to the
    /// matching base constructor.
    /// </summary>
    public class EElPGPMIMEException : ElMimePartHandlerException
    {
        public EElPGPMIMEException(string AMessage) : base( AMessage)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessage) : base( AErrorCode, AMessage)
        {
        }

        public EElPGPMIMEException(int AErrorCode, int ASupplErrorCode, string AMessage) : base( AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessage, Exception InnerException) : base( AErrorCode, AMessage, InnerException)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base( AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, string Param1) : base( AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, int Param1) : base( AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base( AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base( AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base( AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base( AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base( AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base( AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElPGPMIMEException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base( AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElPGPMIMEException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base( AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElPGPMIMEException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base( AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElPGPMIMEException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base( AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElPGPMIMEException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base( AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElPGPMIMEException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base( AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    }


    /// <summary>
    /// Static integer holder with no logic of its own.
    /// </summary>
    internal static class TSBPGPMIMEErrors
    {
        public static int Value;
    }


    /// <summary>
    /// Static integer holder with no logic of its own.
    /// </summary>
    internal static class TSBPGPKeysErrors
    {
        public static int Value;
    }


    /// <summary>
    /// Raised when no key is found for a mail address; the handler gets the address and can set
    /// ExcludeFromList through the ref parameter.
    /// </summary>
    public delegate void TSBPGPKeyNotFoundEvent(object Sender, TElMailAddress Address, ref bool ExcludeFromList);
}
