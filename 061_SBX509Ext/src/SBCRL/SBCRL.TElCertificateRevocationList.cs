/*
 * Reads, builds, signs and verifies X.509 certificate revocation lists as ASN.1 trees.
 * LoadFromBuffer (through LoadCRL) may first base64-decode the input, then splits the outer
 * SEQUENCE into its three parts. ParseCertList and ParseRevokedCertificates fill the issuer,
 * update times, revocation items and extensions, and the raw to-be-signed bytes are kept in FTBS
 * and the whole encoding in FCRLBinary. A save with a certificate copies the certificate's subject
 * into the issuer, rebuilds the list through SaveCertList, signs it with SignCertList and stores
 * the result in FCRLBinary; a save without a certificate only hands back FCRLBinary. Validate
 * matches the issuer against a certificate's subject and checks FSignature over FTBS, while Add,
 * Remove and IndexOf match entries by issuer attributes and serial number.
 */
namespace SBCRL {
  using System.ComponentModel;
  
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  [ToolboxItem(true)]
  public class TElCertificateRevocationList : TElAbstractCRL {

    /// <summary>
    /// DER tag bytes for the universal INTEGER, BIT STRING, UTCTime, GeneralizedTime and
    /// constructed SEQUENCE types; TagCRLExtensions is the constructed context-specific [0] wrapper
    /// that holds the list-level extensions.
    /// </summary>
    private const byte TagInteger = 0x02;

    private const byte TagBitString = 0x03;

    private const byte TagUTCTime = 0x17;

    private const byte TagGeneralizedTime = 0x18;

    private const byte TagSequence = 0x30;

    private const byte TagCRLExtensions = 0xA0;

    /// <summary>
    /// Public-key algorithm codes compared with the certificate's PublicKeyAlgorithm; SaveSignedCRL
    /// maps each of these three key codes to exactly one of the signature codes below.
    /// </summary>
    private const int KeyAlgorithmRSA = 0;

    private const int KeyAlgorithmDSA = 4;

    private const int KeyAlgorithmRSAPSS = 11;

    /// <summary>
    /// Signature algorithm codes turned into an OID by GetOIDBySigAlgorithm when signing;
    /// SigAlgorithmRSAPSS is also compared with FSignatureAlgorithm during validation.
    /// </summary>
    private const int SigAlgorithmSHA256RSA = 8;

    private const int SigAlgorithmSHA1DSA = 5;

    private const int SigAlgorithmRSAPSS = 11;

    /// <summary>
    /// Result codes of the load, save and validate methods; zero is success and each other value
    /// stands for one failure.
    /// </summary>
    private const int CRLErrOK = 0;

    private const int CRLErrInvalidFormat = 8705;

    private const int CRLErrAlgorithmMismatch = 8706;

    private const int CRLErrIssuerMismatch = 8707;

    private const int CRLErrInvalidSignature = 8708;

    private const int CRLErrUnsupportedVersion = 8709;

    private const int CRLErrUnsupportedAlgorithm = 8710;

    private const int CRLErrInvalidCertificate = 8711;

    private const int CRLErrNoPrivateKey = 8714;

    private const int CRLErrUnsupportedCertificate = 8715;

    private const int CRLErrInternal = 8716;

    private const int CRLErrBufferTooSmall = 8717;

    private const int CRLErrNothingToVerify = 8718;

    private const int CRLErrNoBinary = 8719;
    
    /// <summary>
    /// Issuer name, filled by parsing or overwritten with the signing certificate's subject in
    /// SaveSignedCRL; Add, Remove, FindItem and ValidateCRL match certificates against its
    /// attributes.
    /// </summary>
    private SBRDN.TElRelativeDistinguishedName FIssuer;
    
    /// <summary>
    /// Algorithm OID and parameters read from inside the to-be-signed part; LoadCRL rejects a list
    /// whose outer signature algorithm differs from them, and SaveCertList and SignCertList use the
    /// OID.
    /// </summary>
    private byte[] FSignatureAlgCertList;
    
    private byte[] FSignatureParamsCertList;
    
    /// <summary>
    /// Parameters of the outer signature algorithm, null until a load; ValidateCRL takes the
    /// RSA-PSS hash and salt size from them.
    /// </summary>
    private SBX509.TElEncryptionParameters FEncParams;
    
    private System.DateTime FThisUpdate;
    
    /// <summary>
    /// DateTime.MinValue marks an absent nextUpdate, and SaveCertList then leaves the field out.
    /// </summary>
    private System.DateTime FNextUpdate;
    
    /// <summary>
    /// Set to 2 when the list carries an explicit version INTEGER and reset to 0 at the start of
    /// each load; list and entry extensions are accepted only when it is 2.
    /// </summary>
    private int FVersion;
    
    /// <summary>
    /// Algorithm code from the outer signature OID; ValidateCRL creates its crypto instance from
    /// it.
    /// </summary>
    private int FSignatureAlgorithm;
    
    private System.Collections.ArrayList FItems;
    
    private bool FDisposed;
    
    /// <summary>
    /// Signature bytes taken from the BIT STRING, with the leading unused-bits byte removed when it
    /// is zero.
    /// </summary>
    private byte[] FSignature;
    
    private TElCRLExtensions FExtensions;
    
    /// <summary>
    /// Exact input bytes of the to-be-signed SEQUENCE, header included, so verification runs over
    /// the received encoding rather than a re-encoding.
    /// </summary>
    private byte[] FTBS;
    
    /// <summary>
    /// Complete DER encoding from the last successful load or signed save; empty means SaveToBuffer
    /// without a certificate has nothing to return.
    /// </summary>
    private byte[] FCRLBinary;
      
    /// <summary>
    /// Walks the TBSCertList fields with one index, and each optional field moves the index on only
    /// when it is present. Missing required fields give CRLErrInvalidFormat, while errors from the
    /// algorithm and revoked-list parsers are passed through unchanged.
    /// </summary>
    private int ParseCertList(SBASN1Tree.TElASN1ConstrainedTag Tag) {
        int i;
        byte[] O = null;
        byte[] P = null;
        int result = CRLErrInvalidFormat;

        if (Tag.TagId != TagSequence) {
            return result;
        }

        if (Tag.Count < 1) {
            return result;
        }

        i = 0;
        // Only a primitive first field is taken as the version; a constructed first field is read
        // as the algorithm identifier and FVersion keeps the 0 set by LoadCRL. The version must be
        // a single byte of value 1 or 2.
        if (!Tag.GetField(i).IsConstrained) {
            if ((Tag.GetField(i).TagId != TagInteger) || (((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content == null) || (((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content.Length != 1) || ((((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content[0] != ((byte)(2))) && 
                    (((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content[0] != ((byte)(1))))) {
                return result;
            }

            this.FVersion = 2;
            i++;
        }
        
        result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(i), ref O, ref P, false);
        if (result != 0) {
            return result;
        }

        // Resets the code after the algorithm parse so that the early returns below report a
        // format error.
        result = CRLErrInvalidFormat;
        this.FSignatureAlgCertList = O;
        this.FSignatureParamsCertList = P;
        i++;
        if (i >= Tag.Count) {
            return result;
        }

        // The issuer Name must be constructed and must load as an RDN.
        if (!Tag.GetField(i).IsConstrained) {
            return result;
        }
        if (!this.FIssuer.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(i)), false)) {
            return result;
        }

        i++;
        if (i >= Tag.Count) {
            return result;
        }

        // thisUpdate is required and may be either time type; a constructed or differently tagged
        // field is rejected.
        if (Tag.GetField(i).IsConstrained) {
            return result;
        }
        if (Tag.GetField(i).TagId == TagUTCTime) {
            this.FThisUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content));
        }
        else if (Tag.GetField(i).TagId == TagGeneralizedTime) {
            this.FThisUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content));
        }
        else {
            return result;
        }

        i++;
        // All required fields are read by now, so from here on running out of fields counts as
        // success; ending right after thisUpdate records nextUpdate as absent.
        result = 0;
        if (i >= Tag.Count) {
            this.FNextUpdate = System.DateTime.MinValue;
            return result;
        }

        // A primitive field here must be nextUpdate; a primitive field with any other tag returns
        // success and leaves the remaining fields unread.
        if (!Tag.GetField(i).IsConstrained) {
            if (Tag.GetField(i).TagId == TagUTCTime) {
                this.FNextUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content));
            }
            else if (Tag.GetField(i).TagId == TagGeneralizedTime) {
                this.FNextUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(i))).Content));
            }
            else {
                return result;
            }

            i++;
        }
        
        if (i >= Tag.Count) {
            return result;
        }

        // The revoked-certificates list is optional and is recognised only as a constructed
        // SEQUENCE.
        if (Tag.GetField(i).IsConstrained && (Tag.GetField(i).TagId == TagSequence)) {
            result = this.ParseRevokedCertificates(((SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(i))));
            if (result != CRLErrOK) {
                return result;
            }
            i++;
        }
        
        if (i >= Tag.Count) {
            return result;
        }

        // Any field left after that must be the [0] extensions wrapper, which needs an explicit
        // version; any other field ends parsing with success.
        if (Tag.GetField(i).IsConstrained && (Tag.GetField(i).TagId == TagCRLExtensions)) {
            if (this.FVersion != 2) {
                result = CRLErrUnsupportedVersion;
                return result;
            }
            
            this.FExtensions.LoadFromTag(((SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(i))));
        }
        else {
            return result;
        }

        return CRLErrOK;
    }
      
    /// <summary>
    /// Parses each entry SEQUENCE { serial INTEGER, revocation time, optional extensions } and
    /// appends it to FItems as soon as it is read, so a failure partway leaves the earlier entries
    /// in the list. An empty SEQUENCE gives success with no items.
    /// </summary>
    private int ParseRevokedCertificates(SBASN1Tree.TElASN1ConstrainedTag Tag) {
        int i;
        SBASN1Tree.TElASN1ConstrainedTag localTag;
        byte[] serial;
        System.DateTime fdate = System.DateTime.MinValue;
        TElRevocationItem F;
        int result = CRLErrInvalidFormat;

        if (Tag.TagId != TagSequence) {
            return result;
        }

        int _stop_ = Tag.Count - 1;
        for (i = 0; i <= _stop_; i++) {
            if ((Tag.GetField(i).IsConstrained == false) || (Tag.GetField(i).TagId != TagSequence)) {
                return result;
            }

            localTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(i);
            // Each entry needs at least the serial and the date, and the serial must be a
            // primitive INTEGER.
            if (localTag.Count < 2) {
                return result;
            }

            if ((localTag.GetField(0).IsConstrained == true) || (localTag.GetField(0).TagId != TagInteger)) {
                return result;
            }

            // The serial is kept as the INTEGER content bytes, and later lookups compare exactly
            // those bytes.
            serial = ((SBASN1Tree.TElASN1SimpleTag)(localTag.GetField(0))).Content;
            if ((localTag.GetField(1).IsConstrained == false) && (localTag.GetField(1).TagId == TagUTCTime)) {
                fdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(localTag.GetField(1))).Content));
            }
            else if ((localTag.GetField(1).IsConstrained == false) && (localTag.GetField(1).TagId == TagGeneralizedTime)) {
                fdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((SBASN1Tree.TElASN1SimpleTag)(localTag.GetField(1))).Content));
            }
            else {
                return result;
            }

            // A third field means entry extensions, which a list without an explicit version must
            // not carry.
            if ((localTag.Count == 3) && (this.FVersion != 2)) {
                result = CRLErrUnsupportedVersion;
                return result;
            }

            F = new TElRevocationItem();
            if (localTag.Count == 3) {
                // A primitive third field or a failed entry-extension load rejects the list.
                if (!localTag.GetField(2).IsConstrained || (F.Extensions.LoadFromTag(((SBASN1Tree.TElASN1ConstrainedTag)(localTag.GetField(2)))) != CRLErrOK)) {
                    return result;
                }
            }

            // Serial and date are assigned only after the extensions load, so a rejected entry is
            // never added.
            F.SerialNumber = serial;
            F.RevocationDate = fdate;
            this.FItems.Add(F);
        }

        return CRLErrOK;
    }
     
    /// <summary>
    /// Writes the TBSCertList into Tag in the order ParseCertList reads it. The version is always
    /// INTEGER 1, so reparsing the output sets FVersion to 2. The caller must set
    /// FSignatureAlgCertList and FIssuer first, as SaveSignedCRL does.
    /// </summary>
    private void SaveCertList(SBASN1Tree.TElASN1ConstrainedTag Tag, SBX509.TElX509Certificate Certificate) {
        Tag.TagId = TagSequence;
        SBASN1Tree.TElASN1SimpleTag localTag = (SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
        localTag.TagId = TagInteger;
        localTag.Content = SBUtils.__Global.GetByteArrayFromByte(1);
        SBASN1Tree.TElASN1ConstrainedTag ctag = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
        ctag.TagId = TagSequence;
        byte[] pars;
        // An RSA-PSS key needs its PSS parameters in the algorithm identifier; other keys get
        // empty parameters.
        if (Certificate.PublicKeyAlgorithm == KeyAlgorithmRSAPSS) {
            pars = SBPublicKeyCrypto.TElRSAKeyMaterial.WritePSSParams(Certificate.PSSParams.HashAlgorithm, Certificate.PSSParams.SaltSize,
                Certificate.PSSParams.MGF, Certificate.PSSParams.TrailerField);
        }
        else {
            pars = SBUtils.__Global.EmptyBuffer;
        }
        
        SBPKCS7.__Global.SaveAlgorithmIdentifier(ctag, this.FSignatureAlgCertList, pars, 0);
        ctag = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
        this.FIssuer.SaveToTag(ctag);
        localTag = (SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
        // Years before 2050 are written as UTCTime and later years as GeneralizedTime, for example
        // 2049 gives UTCTime and 2050 gives GeneralizedTime; SaveRevokedCertificates applies the
        // same rule.
        if (this.FThisUpdate.Year < 2050) {
            localTag.TagId = TagUTCTime;
            localTag.Content = (byte[])(SBUtils.TBufferTypeConst)SBUtils.__Global.DateTimeToUTCTime(FThisUpdate);
        }
        else {
            localTag.TagId = TagGeneralizedTime;
            localTag.Content = (byte[])(SBUtils.TBufferTypeConst)SBUtils.__Global.DateTimeToGeneralizedTime(FThisUpdate);
        }
        
        // nextUpdate is written only when it is set; MinValue leaves it out, matching how
        // ParseCertList reads its absence.
        if (this.FNextUpdate != System.DateTime.MinValue) {
            localTag = (SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
            if (this.FNextUpdate.Year < 2050) {
                localTag.TagId = TagUTCTime;
                localTag.Content = (byte[])(SBUtils.TBufferTypeConst)SBUtils.__Global.DateTimeToUTCTime(FNextUpdate);
            }
            else {
                localTag.TagId = TagGeneralizedTime;
                localTag.Content = (byte[])(SBUtils.TBufferTypeConst)SBUtils.__Global.DateTimeToGeneralizedTime(FNextUpdate);
            }
        }

        // An empty item list leaves out the revoked-certificates SEQUENCE altogether instead of
        // writing an empty one.
        if (this.FItems.Count > 0) {
            ctag = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            this.SaveRevokedCertificates(ctag);
        }

        // Extensions are written only when some are included or others are present; the [0]
        // wrapper holds one inner constructed tag that SaveToTag fills.
        if ((this.FExtensions.Included != 0) || (this.FExtensions.OtherCount > 0)) {
            ctag = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            ctag.TagId = TagCRLExtensions;
            ctag = (SBASN1Tree.TElASN1ConstrainedTag)(ctag.GetField(ctag.AddField(true)));
            this.FExtensions.SaveToTag(ctag);
        }
    }
     
    /// <summary>
    /// Writes one SEQUENCE per item in list order, holding the serial bytes, the revocation time
    /// under the 2050 rule, and the entry extensions when any are included or present.
    /// </summary>
    private void SaveRevokedCertificates(SBASN1Tree.TElASN1ConstrainedTag Tag) {
        Tag.TagId = TagSequence;
        int i;
        SBASN1Tree.TElASN1ConstrainedTag localtag;
        SBASN1Tree.TElASN1SimpleTag simpletag;
        int _stop_ = FItems.Count - 1;
        for (i = 0; i <= _stop_; i++) {
            localtag = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
            localtag.TagId = TagSequence;
            simpletag = (SBASN1Tree.TElASN1SimpleTag)(localtag.GetField(localtag.AddField(false)));
            simpletag.TagId = TagInteger;
            simpletag.Content = ((TElRevocationItem)(FItems[i])).SerialNumber;
            simpletag = (SBASN1Tree.TElASN1SimpleTag)(localtag.GetField(localtag.AddField(false)));
            if (((TElRevocationItem)(FItems[i])).RevocationDate.Year < 2050) {
                simpletag.TagId = TagUTCTime;
                simpletag.Content = (byte[])(SBUtils.TBufferTypeConst)SBUtils.__Global.DateTimeToUTCTime(((TElRevocationItem)(FItems[i])).RevocationDate);
            }
            else {
                simpletag.TagId = TagGeneralizedTime;
                simpletag.Content = (byte[])(SBUtils.TBufferTypeConst)SBUtils.__Global.DateTimeToGeneralizedTime(((TElRevocationItem)(FItems[i])).RevocationDate);
            }
            
            if ((((TElRevocationItem)(FItems[i])).Extensions.Included != 0) || (((TElRevocationItem)(FItems[i])).Extensions.OtherCount > 0)) {
                SBASN1Tree.TElASN1ConstrainedTag ctag = (SBASN1Tree.TElASN1ConstrainedTag)(localtag.GetField(localtag.AddField(true)));
                ((TElRevocationItem)(FItems[i])).Extensions.SaveToTag(ctag);
            }
        }
    }
       
    /// <summary>
    /// Empties the items and the cached encoding; issuer, times, extensions and FTBS keep their
    /// values.
    /// </summary>
    private void ClearList() {
        FItems.Clear();
        SBUtils.__Global.SetLength(ref FCRLBinary, 0);
    }
       
    private TElRevocationItem GetItems(int Index) {
        return (TElRevocationItem)(FItems[Index]);
    }
       
    private int GetCount() {
        return FItems.Count;
    }

    /// <summary>
    /// Signs Buffer with the certificate's key. The crypto instance is chosen by the key's
    /// algorithm, and the factory is freed as soon as the instance exists. A missing instance or
    /// key raises an exception, which SaveSignedCRL turns into CRLErrUnsupportedCertificate.
    /// </summary>
    protected byte[] SignCertList(byte[] Buffer, SBX509.TElX509Certificate Certificate) {
        SBPublicKeyCrypto.TElPublicKeyCrypto k;
        SBPublicKeyCrypto.TElPublicKeyMaterial p;
        SBPublicKeyCrypto.TElPublicKeyCryptoFactory publicKeyCryptoFactory = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory(null);

        try {
            k = publicKeyCryptoFactory.CreateInstance(Certificate.PublicKeyAlgorithm);
            p = Certificate.KeyMaterial;
        } finally {
            object factory = publicKeyCryptoFactory;
            SBUtils.__Global.FreeAndNil(ref factory);
        }

        if ((k is null) || (p is null)) {
            throw new System.Exception("");
        }
        
        byte[] result = null;
        int sigLen;

        try
        {
            k.KeyMaterial = p;
            // The digest is the one of the signature algorithm written into the list.
            k.HashAlgorithm = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(SBConstants.__Global.GetSigAlgorithmByOID(FSignatureAlgCertList));
            
            // RSA instances get UseAlgorithmPrefix set, as ValidateCRL does too, so that signing
            // and verifying treat the digest the same way.
            if (k is SBPublicKeyCrypto.TElRSAPublicKeyCrypto) {
                ((SBPublicKeyCrypto.TElRSAPublicKeyCrypto)(k)).UseAlgorithmPrefix = true;
            }
            
            // The first SignDetached call, with a zero length, yields the required signature
            // length in sigLen; the buffer is then sized and the second call writes the signature,
            // which is trimmed to the length reported.
            sigLen = 0;
            k.SignDetached(Buffer, 0, (Buffer != null) ? Buffer.Length : 0, ref result, 0, ref sigLen);
            SBUtils.__Global.SetLength(ref result, sigLen);
            k.SignDetached(Buffer, 0, (Buffer != null) ? Buffer.Length : 0, ref result, 0, ref sigLen);
            SBUtils.__Global.SetLength(ref result, sigLen);
        }
        finally {
            object crypto = k;
            SBUtils.__Global.FreeAndNil(ref crypto);
        }
        
        return result;
    }
      
    /// <summary>
    /// FDisposed makes repeat calls do nothing. On the first call the owned objects are freed only
    /// when Disposing is true, while base.Dispose always runs through the finally block.
    /// </summary>
    protected override void Dispose(bool Disposing) {
        if (!FDisposed) {
            try {
                if (Disposing) {
                    ClearList();
                    // FreeAndNil works on an object reference, so each field is passed through a
                    // local and set back to null by the as-cast.
                    object obj = FItems;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    FItems = obj as System.Collections.ArrayList;
                    obj = FIssuer;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    FIssuer = obj as SBRDN.TElRelativeDistinguishedName;
                    obj = FExtensions;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    FExtensions = obj as TElCRLExtensions;
                    System.GC.SuppressFinalize(this);
                }

                FDisposed = true;
            }
            finally {
                base.Dispose(Disposing);
            }
        }
    }

    /// <summary>
    /// Starts with an empty issuer, item list and extension set; FEncParams stays null until a list
    /// is loaded.
    /// </summary>
    public TElCertificateRevocationList(System.ComponentModel.Component Owner) : base() {
        FIssuer = new SBRDN.TElRelativeDistinguishedName();
        FEncParams = null;
        FItems = new System.Collections.ArrayList();
        FExtensions = new TElCRLExtensions();
        FDisposed = false;
    }

    public TElCertificateRevocationList() : this(null) {
    }

    /// <summary>
    /// Appends a revocation entry for the certificate, dated with the local current time, and
    /// returns its index. It returns -1 when the certificate's issuer lacks a byte-equal value for
    /// any attribute of FIssuer, or when an entry with the same serial bytes already exists. An
    /// empty FIssuer accepts any certificate.
    /// </summary>
    public int Add(SBX509.TElX509Certificate Certificate) {
      SBUtils.__Global.CheckLicenseKey();
      System.Collections.ArrayList V = new System.Collections.ArrayList();
      bool S = false;
      int n;
      int i;
      int _stop_ = FIssuer.Count - 1;
      for (i = 0; i <= _stop_; i++) {
        Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(i), V);
        S = false;
        int _stop1_ = V.Count - 1;
        for (n = 0; n <= _stop1_; n++) {
            if (SBUtils.__Global.CompareMem((byte[])(V[n]), FIssuer.get_Values(i))) {
            S = true;
            break;
          }
        }

        if (S == false) {
          return -1;
        }

      }

      int _stop2_ = FItems.Count - 1;
      for (i = 0; i <= _stop2_; i++) {
        if (SBUtils.__Global.CompareContent(((TElRevocationItem)(FItems[i])).FSerialNumber, Certificate.SerialNumber)) {  
          return -1;
        }
        
      }

      TElRevocationItem F = new TElRevocationItem();
      F.FSerialNumber = SBUtils.__Global.CloneBuffer(Certificate.SerialNumber);
      F.FRevocationDate = System.DateTime.Now;
      return FItems.Add(F);
    }
    
    /// <summary>
    /// Adds a serial with no issuer check, rejecting a byte-equal duplicate with -1; the stored
    /// serial is a clone of the caller's array.
    /// </summary>
    public int Add(byte[] SerialNumber) {
        int i;
        TElRevocationItem FItem;
        int _stop2_ = FItems.Count - 1;
        for (i = 0; i <= _stop2_; i++) {
            if (SBUtils.__Global.CompareContent(((TElRevocationItem)(FItems[i])).FSerialNumber, SerialNumber)) {
                return -1;
            }

        }

        FItem = new TElRevocationItem();
        FItem.FSerialNumber = SBUtils.__Global.CloneBuffer(SerialNumber);
        FItem.FRevocationDate = System.DateTime.Now;
        return FItems.Add(FItem);
    }
     
    /// <summary>
    /// Copies through Source's stored encoding, so Source must hold one from a load or a signed
    /// save; if reparsing that encoding fails, an error is thrown.
    /// </summary>
    public void Assign(TElCertificateRevocationList Source) {
        byte[] result;
        Source.SaveToBuffer(out result);
        if (LoadFromBuffer(result) != CRLErrOK) {
            throw new SBUtils.ESecureBlackboxError("Invalid CRL");
        }
    }

    /// <summary>
    /// Uses the same issuer-attribute test as FindItem, then removes the first entry whose serial
    /// bytes equal the certificate's, returning false when the issuer or the serial does not match.
    /// </summary>
    public bool Remove(SBX509.TElX509Certificate Certificate) {
      SBUtils.__Global.CheckLicenseKey();
      System.Collections.ArrayList V;
      bool S = false;
      int _stop_; int n; int i;
      bool result; 
      V = new System.Collections.ArrayList();
      _stop_ = FIssuer.Count - 1;
      for (i = 0; i <= _stop_; i++) {
        Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(i), V);
        if (V.IndexOf(FIssuer.get_Values(i)) < 0) {
          S = false;
        }

        int _stop1_ = V.Count - 1;
        for (n = 0; n <= _stop1_; n++) {
          if (SBUtils.__Global.CompareMem((byte[])(V[n]), FIssuer.get_Values(i))) {
            S = true;
            break;
          }
        }

        if (S == false) {
          result = false;
          return result;
        }
        
      }

      int _stop2_ = FItems.Count - 1;
      for (i = 0; i <= _stop2_; i++) {
        if (SBUtils.__Global.CompareContent(((TElRevocationItem)(FItems[i])).FSerialNumber, Certificate.SerialNumber)) {
          FItems.RemoveAt(i);
          result = true;
          return result;
        }
      }

      return false;
    }
      
    /// <summary>
    /// An index outside the list returns false instead of throwing.
    /// </summary>
    public bool Remove(int Index) {
        if ((Index >= 0) && (Index < FItems.Count))
        {
            FItems.RemoveAt(Index);
            return true;
        }
        else
                return false;
    }
      
    public override bool IsPresent(SBX509.TElX509Certificate Certificate) {
        return IndexOf(Certificate) >= 0;
    }

    /// <summary>
    /// Returns a new item holding only a cloned serial and the revocation date, so changes to it do
    /// not reach the list; null when the certificate is not found.
    /// </summary>
    public override TElRevocationItem GetCertItem(SBX509.TElX509Certificate Certificate) {
        int Index = IndexOf(Certificate);
        if (Index < 0)
            return null;
        TElRevocationItem Item = new TElRevocationItem();
        Item.FSerialNumber = SBUtils.__Global.CloneArray(((TElRevocationItem)FItems[Index]).FSerialNumber);
        Item.FRevocationDate = ((TElRevocationItem)FItems[Index]).FRevocationDate;
        return Item;
    }

    /// <summary>
    /// True for a list of the same issuer and, when CheckUpdateTime is set, the same ThisUpdate
    /// (one issue of the list, as long-term validation data keeps it once).
    /// </summary>
    public bool SameCRL(TElCertificateRevocationList CRL, bool CheckUpdateTime) {
        return (CRL != null) && SBRDN.__Global.CompareRDN(FIssuer, CRL.FIssuer) && (!CheckUpdateTime || (FThisUpdate == CRL.FThisUpdate));
    }

    /// <summary>The digest of the list's DER encoding (the revocation hashes of CMS archive timestamps).</summary>
    public byte[] GetCRLHash(int Algorithm) {
        // Hashes the stored encoding returned by SaveToBuffer(out) with the algorithm given, not a
        // fresh encoding of the current fields.
        byte[] Data;
        SaveToBuffer(out Data);
        SBHashFunction.TElHashFunction Func = new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
        Func.Update(Data, 0, Data.Length);
        return Func.Finish();
    }
      
    public int IndexOf(SBX509.TElX509Certificate Certificate) {
        SBUtils.__Global.CheckLicenseKey();
        return FindItem(Certificate);
    }

    /// <summary>
    /// IndexOf's work after its licence check.
    /// </summary>
    internal int FindItem(SBX509.TElX509Certificate Certificate) {
        // First every attribute of FIssuer must appear with a byte-equal value under the same OID
        // in the certificate's issuer, then the serial is searched for linearly. For example, with
        // FIssuer holding CN=A and O=B, a certificate whose issuer is only CN=A yields -1 whatever
        // its serial.
        int i;
        bool S;
        int n;
        int result = -1;
        System.Collections.ArrayList V = new System.Collections.ArrayList();
        int _stop_ = FIssuer.Count - 1;
        for (i = 0; i <= _stop_; i++) {
            Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(i), V);
            S = false;
            int _stop1_ = V.Count - 1;
            for (n = 0; n <= _stop1_; n++) {
                if (SBUtils.__Global.CompareMem((byte[])(V[n]), FIssuer.get_Values(i))) {
                    S = true;
                    break;
                }
            }

            if (S == false) {
                return result;
            }

        }

        int _stop2_ = FItems.Count - 1;
        for (i = 0; i <= _stop2_; i++) {
            if (SBUtils.__Global.CompareContent(((TElRevocationItem)(FItems[i])).FSerialNumber, Certificate.SerialNumber))
            {
                result = i;
                break;
            }
        }

        return result;
    }
      
    public void Clear() {
        ClearList();
    }
     
    public override int LoadFromBuffer(byte[] Buffer) {
        SBUtils.__Global.CheckLicenseKey();
        return LoadCRL(Buffer);
    }

    /// <summary>
    /// LoadFromBuffer's work after its licence check.
    /// </summary>
    internal int LoadCRL(byte[] Buffer) {
        // Clears version, cached encoding and items before parsing, so a failed load leaves an
        // empty item list, while issuer, times and extensions may keep partly parsed values.
        FVersion = 0;
        SBUtils.__Global.SetLength(ref FCRLBinary, 0);
        ClearList();
        byte[] fCopy;
        int fCopyLen;
        System.Array src;
        System.Array dst;
        SBASN1Tree.TElASN1ConstrainedTag tag;
        SBASN1Tree.TElASN1ConstrainedTag tag1;
        byte[] data = null;
        byte[] prms = null;
        byte[] buffToParse = Buffer;
        int buffToParseLen = (Buffer != null) ? Buffer.Length : 0;

        // Input that looks like base64, in either the Unicode or the single-byte form, is decoded
        // first, and the buffer is trimmed to the decoded length; other input is parsed as it is.
        if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer)) {
            buffToParse = new byte[buffToParseLen];
            SBEncoding.__Global.Base64UnicodeDecode(Buffer, ref buffToParse, ref buffToParseLen);
            SBUtils.__Global.SetLength(ref buffToParse, buffToParseLen);
        } else if (SBPEM.__Global.IsBase64Sequence(Buffer)) {
            buffToParse = new byte[buffToParseLen];
            SBEncoding.__Global.Base64Decode(Buffer, ref buffToParse, ref buffToParseLen);
            SBUtils.__Global.SetLength(ref buffToParse, buffToParseLen);
        }

        tag = new SBASN1Tree.TElASN1ConstrainedTag();
        int result = CRLErrInvalidFormat;
        if (!tag.LoadFromBuffer(buffToParse)) {
            return result;
        }

        // The buffer must hold exactly one top-level element: a SEQUENCE of the to-be-signed list,
        // the signature algorithm and the signature.
        if (tag.Count != 1) {
            return result;
        }

        if (!tag.GetField(0).IsConstrained) {
            return result;
        }

        tag1 = (SBASN1Tree.TElASN1ConstrainedTag)(tag.GetField(0));
        if ((!tag1.IsConstrained || (tag1.TagId != TagSequence) || (tag1.Count != 3))) {
            return result;
        }

        if (!tag1.GetField(0).IsConstrained) {
            return result;
        }

        result = this.ParseCertList(((SBASN1Tree.TElASN1ConstrainedTag)(tag1.GetField(0))));
        if (result != 0) {
            return result;
        }

        // Copies TagSize bytes starting at TagOffset from the decoded buffer, which is the whole
        // encoded to-be-signed element, header included.
        SBUtils.__Global.SetLength(ref FTBS, (int)(tag1.GetField(0).TagSize));
        fCopy = buffToParse;
        fCopyLen = (int)(tag1.GetField(0).TagOffset);
        src = (fCopy != null) ? fCopy : null;
        int srcIdx = fCopyLen;
        dst = (FTBS != null) ? FTBS : null;
        int dstIdx = 0;
        int count = (FTBS != null) ? FTBS.Length : 0;
        SBUtils.__Global.Move(src, srcIdx, dst, dstIdx, count);
        result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(tag1.GetField(1), ref data, ref prms, false);
        if (result != 0)  {
            return result;
        }
            
        FSignatureAlgorithm = SBConstants.__Global.GetAlgorithmByOID(data);

        // The outer algorithm and parameters must be byte-equal to those inside the to-be-signed
        // part, or the load fails with CRLErrAlgorithmMismatch.
        if ((!SBUtils.__Global.CompareMem(data, FSignatureAlgCertList)) || (!SBUtils.__Global.CompareMem(prms, FSignatureParamsCertList))) {
            result = CRLErrAlgorithmMismatch;
            return result;
        }

        if (tag1.GetField(2).IsConstrained || (tag1.GetField(2).TagId != TagBitString)) {
            result = CRLErrInvalidFormat;
            return result;
        }
            
        // Parameters from any earlier load are freed before ReadAlgorithmIdentifier fills the
        // field again.
        if (FEncParams != null) {
            object encParams = FEncParams;
            SBUtils.__Global.FreeAndNil(ref encParams);
            FEncParams = encParams as SBX509.TElEncryptionParameters;
        }
        
        SBX509.__Global.ReadAlgorithmIdentifier((SBASN1Tree.TElASN1ConstrainedTag)(tag1.GetField(1)), ref FEncParams);
        FSignature = ((SBASN1Tree.TElASN1SimpleTag)(tag1.GetField(2))).Content;
            
        // The first BIT STRING content byte counts the unused bits; when it is zero it is dropped,
        // for example 00 AB CD becomes AB CD.
        if (((FSignature != null) ? FSignature.Length : 0) > 0 && FSignature[0] == 0) {
            FSignature = SBUtils.__Global.CloneBuffer(FSignature, 1, ((FSignature != null) ? FSignature.Length : 0) - 1);
        }

        // The decoded bytes, not base64 text, become the cached encoding; result here is still the
        // zero from ProcessAlgorithmIdentifier.
        SBUtils.__Global.SetLength(ref FCRLBinary, buffToParseLen);
        src = (buffToParse != null) ? buffToParse : null;
        srcIdx = 0;
        dst = (FCRLBinary != null) ? FCRLBinary : null;
        dstIdx = 0;
        count = (FCRLBinary != null) ? FCRLBinary.Length : 0;
        SBUtils.__Global.Move(src, srcIdx, dst, dstIdx, count);
        return result;
    }
      
    /// <summary>
    /// A Size of -1 tells SaveSignedCRL to allocate the output buffer at its exact length.
    /// </summary>
    public int SaveToBuffer(out byte[] Buffer, SBX509.TElX509Certificate Certificate) {
        int l = -1;
        Buffer = null;
        return SaveToBuffer(ref Buffer, ref l, Certificate);
    }
      
    public int SaveToBuffer(ref byte[] Buffer, ref int Size, SBX509.TElX509Certificate Certificate) {
        SBUtils.__Global.CheckLicenseKey();
        return SaveSignedCRL(ref Buffer, ref Size, Certificate);
    }

    /// <summary>
    /// SaveToBuffer's signing work after its licence check.
    /// </summary>
    internal int SaveSignedCRL(ref byte[] Buffer, ref int Size, SBX509.TElX509Certificate Certificate) {
        // Copies the certificate's subject into the issuer, builds and signs a new encoding, and
        // stores it in FCRLBinary. FTBS and FSignature are left unchanged, so Validate still works
        // on the last loaded list.
        byte[] crltbs = default(byte[]);
        int i;
        int alg;
        SBASN1Tree.TElASN1ConstrainedTag tag;
        SBASN1Tree.TElASN1ConstrainedTag otag;
        SBASN1Tree.TElASN1ConstrainedTag ctag;
        SBASN1Tree.TElASN1SimpleTag btag;
        int tbsLen;
        byte[] aid;

        // Signing needs the private key; only RSA, RSA-PSS and DSA keys are handled, using SHA-256
        // for RSA and SHA-1 for DSA (the only DSA signature algorithm the library names).
        if (!Certificate.PrivateKeyExists) {
            return CRLErrNoPrivateKey;
        }

        if (Certificate.PublicKeyAlgorithm == KeyAlgorithmRSA) {
            alg = SigAlgorithmSHA256RSA;
        }
        else if (Certificate.PublicKeyAlgorithm == KeyAlgorithmRSAPSS) {
            alg = SigAlgorithmRSAPSS;
        }
        else if (Certificate.PublicKeyAlgorithm == KeyAlgorithmDSA) {
            alg = SigAlgorithmSHA1DSA;
        }
        else {
            return CRLErrUnsupportedCertificate;
        }

        FSignatureAlgCertList = SBConstants.__Global.GetOIDBySigAlgorithm(alg);
        // Setting Count resizes the issuer to the subject's attribute count, and each OID and
        // value is cloned so that later changes to the certificate do not reach the list.
        FIssuer.Count = Certificate.SubjectRDN.Count;
        int _stop_ = Certificate.SubjectRDN.Count - 1;
        for (i = 0; i <= _stop_; i++) {
            FIssuer.set_OIDs(i, SBUtils.__Global.CloneBuffer(Certificate.SubjectRDN.get_OIDs(i)));
            FIssuer.set_Values(i, SBUtils.__Global.CloneBuffer(Certificate.SubjectRDN.get_Values(i)));
            FIssuer.set_Tags(i, Certificate.SubjectRDN.get_Tags(i));
            FIssuer.set_Groups(i, Certificate.SubjectRDN.get_Groups(i));
        }
        
        tag = new SBASN1Tree.TElASN1ConstrainedTag();
        tag.TagId = TagSequence;
        otag = (SBASN1Tree.TElASN1ConstrainedTag)(tag.GetField(tag.AddField(true)));
        this.SaveCertList(otag, Certificate);
        ctag = (SBASN1Tree.TElASN1ConstrainedTag)(tag.GetField(tag.AddField(true)));
        if (alg == SigAlgorithmRSAPSS)
            aid = SBPublicKeyCrypto.TElRSAKeyMaterial.WritePSSParams(Certificate.PSSParams.HashAlgorithm, Certificate.PSSParams.SaltSize,
                Certificate.PSSParams.MGF, Certificate.PSSParams.TrailerField);
        else
            aid = SBUtils.__Global.EmptyBuffer;
        SBPKCS7.__Global.SaveAlgorithmIdentifier(ctag, this.FSignatureAlgCertList, aid, 0);

        btag = (SBASN1Tree.TElASN1SimpleTag)(tag.GetField(tag.AddField(false)));
        btag.TagId = TagBitString;
        // The first save, into an empty buffer, only reports the to-be-signed length; the buffer
        // is then sized and the second save writes the bytes that get signed.
        tbsLen = 0;
        SBUtils.__Global.SetLength(ref crltbs, 0);
        otag.SaveToBuffer(ref crltbs, ref tbsLen);
        SBUtils.__Global.SetLength(ref crltbs, tbsLen);
        otag.SaveToBuffer(ref crltbs, ref tbsLen);

        try {
            // A zero byte comes before the signature as the BIT STRING unused-bits count; any
            // exception from signing is reported as CRLErrUnsupportedCertificate.
            btag.Content = (byte[])((SBUtils.TBufferTypeConst)'\0' + (SBUtils.TBufferTypeConst)SignCertList(crltbs, Certificate));
        }
        catch {
            return CRLErrUnsupportedCertificate;
        }
       
        if (((btag.Content != null) ? btag.Content.Length : 0) == 0) {
            return CRLErrInternal;
        }
        
        byte[] probe = null;
        SBUtils.__Global.SetLength(ref probe, 0);
        // Saving into an empty buffer measures the full encoding in tbsLen. A caller Size that is
        // too small gets the need plus 32 back with CRLErrBufferTooSmall, for example a need of
        // 900 against a Size of 512 returns 932. With -1 the buffer is allocated at the exact
        // length, and otherwise Buffer must already be at least Size long.
        tag.SaveToBuffer(ref probe, ref tbsLen);
        if ((tbsLen > Size) && (Size != -1)) {
            Size = tbsLen + 32;
            return CRLErrBufferTooSmall;
        }
        else {
            if (Size == -1) {
                Size = tbsLen;
                SBUtils.__Global.SetLength(ref Buffer, Size);
            }
        }
        
        tag.SaveToBuffer(ref Buffer, ref tbsLen);
        Size = tbsLen;
        object tagObj = tag;
        SBUtils.__Global.FreeAndNil(ref tagObj);
        
        // The cached copy is taken from the caller's buffer after writing, so it holds exactly the
        // Size bytes returned.
        SBUtils.__Global.SetLength(ref FCRLBinary, Size);
        System.Array src = (Buffer != null) ? Buffer : null;
        int srcIdx = 0;
        System.Array dst = (FCRLBinary != null) ? FCRLBinary : null;
        int dstIdx = 0;
        int count = (FCRLBinary != null) ? FCRLBinary.Length : 0;
        SBUtils.__Global.Move(src, srcIdx, dst, dstIdx, count);
        
        return CRLErrOK;
    }
    
    /// <summary>
    /// The first call, with Size 0, fails with a too-small code but reports the stored length in
    /// Size; the buffer is then sized and filled by the second call. On failure the buffer comes
    /// back empty.
    /// </summary>
    public int SaveToBuffer(out byte[] Buffer) {
        int Size;
        int result;
        Size = 0;
        Buffer = null;
        SaveToBuffer(ref Buffer, ref Size);
        SBUtils.__Global.SetLength(ref Buffer, Size);
        result = SaveToBuffer(ref Buffer, ref Size);
        if (result == 0) {
            SBUtils.__Global.SetLength(ref Buffer, Size);
        }
        else {
            SBUtils.__Global.SetLength(ref Buffer, 0);
        }

        return result;
    }
      
    /// <summary>
    /// Size goes in as the caller's capacity and comes out as the stored length in both outcomes;
    /// Buffer must be at least Size long. There is no 32-byte margin here, unlike SaveSignedCRL.
    /// </summary>
    public override int SaveToBuffer(ref byte[] Buffer, ref int Size) {
        if (((FCRLBinary != null) ? FCRLBinary.Length : 0) == 0) {
            return CRLErrNoBinary;
        }

        if (Size >= ((FCRLBinary != null) ? FCRLBinary.Length : 0)) {
            Size = (FCRLBinary != null) ? FCRLBinary.Length : 0;
            SBUtils.__Global.Move(FCRLBinary, 0, Buffer, 0, Size);
            return 0;
        }
        else {
            Size = (FCRLBinary != null) ? FCRLBinary.Length : 0;
            return CRLErrBufferTooSmall;
        }
    }

    /// <summary>
    /// Decoder errors are returned as they are; the PEM headers and the count are discarded, and
    /// the decoded bytes go through the normal load, which also handles base64.
    /// </summary>
    public int LoadFromBufferPEM(byte[] Buffer, string Passphrase) {
        string Headers = "";
        int Count = 0;
        byte[] Binary = null;
        int Result = SBPEM.__Global.Decode(Buffer, ref Binary, Passphrase, ref Count, ref Headers);
        if (Result != 0) {
            return Result;
        }
        
        return LoadFromBuffer(Binary);
    }
      
    public int SaveToBufferPEM(out byte[] Buffer, SBX509.TElX509Certificate Certificate, string Passphrase = "") {
        int l = -1;
        Buffer = null;
        return SaveToBufferPEM(ref Buffer, ref l, Certificate, Passphrase);
    }
      
    /// <summary>
    /// Signs afresh to DER on every call, then PEM-encodes the result under the X509 CRL label; a
    /// failure to encode returns CRLErrInternal.
    /// </summary>
    public int SaveToBufferPEM(ref byte[] Buffer, ref int Size, SBX509.TElX509Certificate Certificate, string Passphrase = "") {
        int ret = SaveToBuffer(out byte[] bin, Certificate);
        if (ret != 0)
            return ret;

        if (!SBPEM.__Global.Encode(bin, ref Buffer, ref Size, "X509 CRL", false, Passphrase))
            return CRLErrInternal;
        return ret;
    }
      
    public override int LoadFromStream(System.IO.Stream Stream, int Count = 0) {
        byte[] Buffer = default(byte[]);
        int BuffLength, Result;
        
        // A Count of 0 reads the rest of the stream, and other counts are capped at the bytes
        // left. A single Read is made and the buffer trimmed to what it returned.
        if (Count == 0)
            Count = (int)(Stream.Length - Stream.Position);
        else
            Count = (int)(SBUtils.__Global.Min(Count, Stream.Length - Stream.Position));
        SBUtils.__Global.SetLength(ref Buffer, Count);
        BuffLength = Stream.Read(Buffer, 0, Count);
        SBUtils.__Global.SetLength(ref Buffer, BuffLength);
        Result = LoadFromBuffer(Buffer);
        return Result;
    }

    /// <summary>
    /// The probe call with Size 0 signs once and reports the need plus 32, and the second call
    /// signs again into the larger buffer and reports the real size. The certificate's key
    /// therefore signs twice, and only the second output is written.
    /// </summary>
    public int SaveToStream(System.IO.Stream Stream, SBX509.TElX509Certificate Certificate) {
        int result;
        byte[] Buffer = default(byte[]);
        int Size = 0;
        SBUtils.__Global.SetLength(ref Buffer, 0);
        SaveToBuffer(ref Buffer, ref Size, Certificate);
        SBUtils.__Global.SetLength(ref Buffer, Size);
        result = SaveToBuffer(ref Buffer, ref Size, Certificate);
        if (result == 0) {
            Stream.Write(Buffer, 0, Size);
        }

        return result;
    }
      
    /// <summary>
    /// A Count of 0 takes the rest of the stream; the buffer keeps the requested length whatever a
    /// single Read call returns.
    /// </summary>
    public override int LoadFromStreamPEM(System.IO.Stream Stream, string Passphrase = "", int Count = 0) {
        if (Count == 0) {
            Count = (int)(Stream.Length - Stream.Position);
        }

        byte[] Buffer = default(byte[]);
        SBUtils.__Global.SetLength(ref Buffer, Count);
        Stream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
        return LoadFromBufferPEM(Buffer, Passphrase);
    }
    
    /// <summary>
    /// Same two-pass sizing as SaveToStream, through the PEM path; the result of the first, sizing
    /// call is ignored.
    /// </summary>
    public int SaveToStreamPEM(System.IO.Stream Stream, SBX509.TElX509Certificate Certificate, string Passphrase = "") {
        byte[] Buffer = default(byte[]);
        int Size = 0;
        int result;
        SaveToBufferPEM(ref Buffer, ref Size, Certificate, Passphrase);
        SBUtils.__Global.SetLength(ref Buffer, Size);
        result = SaveToBufferPEM(ref Buffer, ref Size, Certificate, Passphrase);
        if (result != 0) {
            return result;
        }

        Stream.Write(Buffer, 0, Size);
        return result;
    }
      
    public override int Validate(SBX509.TElX509Certificate Certificate) {
        SBUtils.__Global.CheckLicenseKey();
        return ValidateCRL(Certificate);
    }

    /// <summary>
    /// Validate's work after its licence check.
    /// </summary>
    internal int ValidateCRL(SBX509.TElX509Certificate Certificate) {
        // Unlike Add and FindItem, the issuer here is matched against the certificate's subject,
        // since the certificate is the list's signer. Each attribute of FIssuer needs a byte-equal
        // subject value under the same OID.
        int i; int n; bool S; System.Collections.ArrayList V; SBPublicKeyCrypto.TElPublicKeyCrypto k; SBCustomCrypto.TElKeyMaterial p; 
        SBPublicKeyCrypto.TElPublicKeyCryptoFactory publicKeyCryptoFactory;
        int result;

        if (Certificate == null) {
            return CRLErrInvalidCertificate;
        }
            
        V = new System.Collections.ArrayList();
        result = 0;
        int _stop1 = FIssuer.Count - 1;
        for (i = 0; i <= _stop1; i++) {
            Certificate.SubjectRDN.GetValuesByOID(FIssuer.get_OIDs(i), V);
            S = false;
            int _stop2 = V.Count - 1;
            for (n = 0; n <= _stop2; n++) {
                if (SBUtils.__Global.CompareMem((byte[])V[n], FIssuer.get_Values(i))) {
                    S = true;
                    break;
                }
            }
            
            if (S == false) {
                result = CRLErrIssuerMismatch;
                break;
            }
        }
            
        if (result != 0) {
            return result;
        }
            
        // Exceptions while creating the crypto instance are swallowed, and a missing instance is
        // reported as CRLErrUnsupportedAlgorithm.
        k = null;
        try {
            publicKeyCryptoFactory = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory(null);
            try {
                k = publicKeyCryptoFactory.CreateInstance(FSignatureAlgorithm);
            }
            finally {
                object factory = publicKeyCryptoFactory;
                SBUtils.__Global.FreeAndNil(ref factory);
            }
        }
        catch {
        }

        if (k == null) {
            result = CRLErrUnsupportedAlgorithm;
        }
        
        if (result != 0) {
            return result;
        }
        
        try {
            if (k is SBPublicKeyCrypto.TElRSAPublicKeyCrypto) {
                ((SBPublicKeyCrypto.TElRSAPublicKeyCrypto)(k)).UseAlgorithmPrefix = true;
            }
            

            // A certificate without key material gives CRLErrUnsupportedAlgorithm, while an
            // exception while attaching the key or the PSS settings gives
            // CRLErrInvalidCertificate.
            try {
                p = Certificate.KeyMaterial;
                if (p == null) {
                    result = CRLErrUnsupportedAlgorithm;
                    return result;
                }
                
                k.KeyMaterial = p as SBPublicKeyCrypto.TElPublicKeyMaterial;
                
                //If the parameters are RSAPSS then override the algorithm
                if ((FSignatureAlgorithm == SigAlgorithmRSAPSS) && (FEncParams is SBX509.TElRSAPSSSignParameters)) {
                    ((SBPublicKeyCrypto.TElRSAKeyMaterial)(k.KeyMaterial)).HashAlgorithm = ((SBX509.TElRSAPSSSignParameters)(FEncParams)).HashAlgorithm;
                    ((SBPublicKeyCrypto.TElRSAKeyMaterial)(k.KeyMaterial)).SaltSize = ((SBX509.TElRSAPSSSignParameters)(FEncParams)).SaltSize;
                }
            }
            catch {
                result = CRLErrInvalidCertificate;
                return result;
            }
            
            // An empty FTBS, for example a list built with Add and saved with a certificate but
            // never loaded, gives CRLErrNothingToVerify; any exception during verification gives
            // CRLErrInternal.
            if (((FTBS != null) ? FTBS.Length : 0) != 0) {
                try {
                    if (k.VerifyDetached(FTBS, 0, (FTBS != null) ? FTBS.Length : 0, FSignature, 0, (FSignature != null) ? FSignature.Length : 0) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess) {
                        result = CRLErrOK;
                                    }
                    else {
                        result = CRLErrInvalidSignature;
                    }
                }
                catch {
                    result = CRLErrInternal;
                }
            }
            else {
                result = CRLErrNothingToVerify;
            }
        }
        finally {
            object crypto = k;
            SBUtils.__Global.FreeAndNil(ref crypto);
        }

        return result;
    }
    
    /// <summary>
    /// Returns the live issuer object, so changes to it affect later matching and saving.
    /// </summary>
    public override SBRDN.TElRelativeDistinguishedName Issuer => FIssuer;

    /// <summary>
    /// A new value is written by the next signed save; the cached encoding is not rebuilt until
    /// then.
    /// </summary>
    public override System.DateTime ThisUpdate {
        get {
            return FThisUpdate;
        }
        set {
            FThisUpdate = value;
        }
    }

    /// <summary>
    /// Set it to DateTime.MinValue to leave nextUpdate out of the next signed save.
    /// </summary>
    public override System.DateTime NextUpdate {
        get {
            return FNextUpdate;
        }
        set {
            FNextUpdate = value;
        }
    }

    public int SignatureAlgorithm => FSignatureAlgorithm;
    
    /// <summary>
    /// Returns the stored item itself, not a copy as GetCertItem does; an index outside the list
    /// throws from the ArrayList.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Items")]
    public TElRevocationItem this[int Index] => GetItems(Index);

    public int Count => GetCount();

    /// <summary>
    /// Returns the live extension set, which SaveCertList writes when it has included or other
    /// extensions.
    /// </summary>
    public override TElCRLExtensions Extensions {
        get {
            return FExtensions;
        }
    }
  }
}
