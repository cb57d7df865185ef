/*
 * Holds an abstract certificate storage: subclasses supply the certificates through GetCount and
 * GetCertificates, and everything else here runs on top of those two. On top of them it builds
 * chains of certificates, validates a certificate against the stored issuers and an optional CRL,
 * and searches by bytes, hash, issuer or lookup criteria. It also loads and saves the whole set as
 * PKCS#7, JKS or PFX buffers or streams. A shared read/write resource brackets validation and the
 * PKCS#7 paths. The chain heads are cached in FChains and rebuilt lazily whenever FRebuildChains
 * is set, which Add and Clear do.
 */
namespace SBCustomCertStorage {
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class TElCustomCertStorage : SBX509.TElBaseCertStorage {
        /// <summary>
        /// Bit 1 (the constructor's default of 1) makes IsIssuerCertificate also compare key
        /// identifiers after the names match.
        /// </summary>
        private short FOptions;
        protected internal bool FDisposed;
        /// <summary>
        /// Dirty flag. GetChainCount and GetChain rebuild FChains through BuildAllChains while it
        /// is true, and BuildAllChains clears it.
        /// </summary>
        protected internal bool FRebuildChains;
        /// <summary>
        /// Indices into this storage of the certificates that issue no other stored certificate, in
        /// ascending order. Each one is the starting certificate for BuildChain.
        /// </summary>
        protected internal int[] FChains;
        protected internal SBCRL.TElCertificateRevocationList FCRL;
        /// <summary>
        /// Read/write guard taken by BuildAllChains, validation and the PKCS#7 load and save. It is
        /// created in the constructor and freed by Dispose(true).
        /// </summary>
        protected internal SBSharedResource.TElSharedResource FSharedResource;
        /// <summary>
        /// Compares six name fields in a fixed order (country, state, locality, organization, unit,
        /// common name) with ordinal string equality. It stops at the first mismatch, so two names
        /// are equal only when all six match.
        /// </summary>
        protected bool Equal(SBX509.TName N1, SBX509.TName N2) {
            SBX509.TName tempVar = N1;
            string temp_string = tempVar.Country;
            tempVar = N2;
            bool tempVar2;
            if (temp_string == tempVar.Country) {
                tempVar = N1;
                string temp_string2 = tempVar.StateOrProvince;
                tempVar = N2;
                tempVar2 = temp_string2 == tempVar.StateOrProvince;
            } else
                tempVar2 = false;
            bool tempVar3;
            if (tempVar2) {
                tempVar = N1;
                string temp_string2 = tempVar.Locality;
                tempVar = N2;
                tempVar3 = temp_string2 == tempVar.Locality;
            } else
                tempVar3 = false;
            bool tempVar4;
            if (tempVar3) {
                tempVar = N1;
                string temp_string2 = tempVar.Organization;
                tempVar = N2;
                tempVar4 = temp_string2 == tempVar.Organization;
            } else
                tempVar4 = false;
            bool tempVar5;
            if (tempVar4) {
                tempVar = N1;
                string temp_string2 = tempVar.OrganizationUnit;
                tempVar = N2;
                tempVar5 = temp_string2 == tempVar.OrganizationUnit;
            } else
                tempVar5 = false;
            bool tempVar6;
            if (tempVar5) {
                tempVar = N1;
                string temp_string2 = tempVar.CommonName;
                tempVar = N2;
                tempVar6 = temp_string2 == tempVar.CommonName;
            } else
                tempVar6 = false;
            if (tempVar6)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Base storage is empty. Subclasses override this and GetCertificates, and Count, the
        /// indexer and every search loop go through them.
        /// </summary>
        protected virtual int GetCount() {
            return 0;
        }
        protected virtual SBX509.TElX509Certificate GetCertificates(int Index) {
            return null;
        }
        /// <summary>
        /// Returns the number of chain heads, rebuilding the cache first if it is stale. A null
        /// array counts as 0.
        /// </summary>
        protected int GetChainCount() {
            if (FRebuildChains)
                BuildAllChains();
            int[] temp_array = this.FChains;
            int tempVar;
            if (temp_array != null) {
                tempVar = temp_array.Length;
            } else {
                tempVar = 0;
            }
            return tempVar;
        }
        /// <summary>
        /// Returns the storage index of the chain head at Index, or -1 when Index is negative or
        /// past the last head. For example, with FChains = [2, 5], GetChain(1) is 5 and GetChain(2)
        /// is -1.
        /// </summary>
        protected int GetChain(int Index) {
            if (FRebuildChains)
                BuildAllChains();
            bool tempVar;
            if (Index >= 0) {
                int temp_int = Index;
                int[] temp_array = this.FChains;
                int tempVar2;
                if (temp_array != null) {
                    tempVar2 = temp_array.Length;
                } else {
                    tempVar2 = 0;
                }
                tempVar = temp_int < tempVar2;
            } else
                tempVar = false;
            if (tempVar)
                return this.FChains[Index];
            else
                return -1;
        }
        /// <summary>
        /// Decides whether Issuer issued Subject. Every attribute of Subject's issuer RDN must
        /// appear, with identical bytes, among Issuer's subject RDN values for the same OID, and
        /// both RDNs must have the same number of attributes.
        /// </summary>
        protected bool IsIssuerCertificate(SBX509.TElX509Certificate Subject, SBX509.TElX509Certificate Issuer) {
            SBRDN.TElRelativeDistinguishedName SubjectIssuer = default, IssuerSubject = default;
            int i = 0, j = 0;
            bool E = default, Result = default;
            System.Collections.ArrayList Values = default;
            Result = false;
            SubjectIssuer = Subject.IssuerRDN;
            IssuerSubject = Issuer.SubjectRDN;
            if (SubjectIssuer.Count != IssuerSubject.Count)
                return Result;
            Values = new System.Collections.ArrayList();
            Result = true;
            {
                int stop = SubjectIssuer.Count - 1;
                for (i = 0; i <= stop; i++) {
                    // Values is refilled on each pass with all of Issuer's values for this OID.
                    // Any one byte-equal value satisfies this attribute, so the order of
                    // attributes does not matter.
                    IssuerSubject.GetValuesByOID(SubjectIssuer.get_OIDs(i), Values);
                    E = false;
                    {
                        int stop1 = Values.Count - 1;
                        for (j = 0; j <= stop1; j++) {
                            if (SBUtils.__Global.CompareMem((byte[])(Values[j]), SubjectIssuer.get_Values(i))) {
                                E = true;
                                break;
                            }
                        }
                    }
                    if (!E) {
                        Result = false;
                        break;
                    }
                }
            }
            if (!Result)
                return Result;
            // Without option bit 1 the name match alone decides.
            if ((1 & Options) == 0)
                return Result;
            // The key identifiers are compared only when Issuer's Extensions.Included has bit 2
            // and Subject's has bit 1. If either bit is missing, the name match stands.
            if (((2 & Issuer.Extensions.Included) == 2) && ((1 & Subject.Extensions.Included) == 1))
                Result = SBUtils.__Global.CompareContent(Issuer.Extensions.SubjectKeyIdentifier.KeyIdentifier, Subject.Extensions.AuthorityKeyIdentifier.KeyIdentifier);
            return Result;
        }
        /// <summary>
        /// Marks every certificate that GetIssuerCertificate reports as the issuer of some stored
        /// certificate. The unmarked ones become the chain heads. For example, with [root,
        /// intermediate, leaf], leaf marks index 1 and intermediate marks 0. Root reports -1,
        /// because its only name match is itself and GetIssuerCertificate skips an identical hash.
        /// FChains ends as [2].
        /// </summary>
        protected void BuildAllChains() {
            FSharedResource.WaitToRead();
            int i = 0, j = 0;
            bool[] B = null;
            SBUtils.__Global.SetLength(ref B, Count);
            {
                int stop = Count - 1;
                for (i = 0; i <= stop; i++)
                    B[i] = false;
            }
            {
                int stop = Count - 1;
                for (i = 0; i <= stop; i++) {
                    j = GetIssuerCertificate(this[i]);
                    if (j >= 0)
                        B[j] = true;
                }
            }
            // Empties the cache before appending, so a rebuild never keeps stale indices.
            SBUtils.__Global.SetLength(ref this.FChains, 0);
            {
                int stop = Count - 1;
                for (i = 0; i <= stop; i++) {
                    if (!B[i]) {
                        int[] temp_array = this.FChains;
                        int tempVar;
                        if (temp_array != null) {
                            tempVar = temp_array.Length;
                        } else {
                            tempVar = 0;
                        }
                        j = tempVar;
                        SBUtils.__Global.SetLength(ref this.FChains, j + 1);
                        this.FChains[j] = i;
                    }
                }
            }
            // The cache is marked current before the read lock is released.
            FRebuildChains = false;
            FSharedResource.Done();
        }
        /// <summary>
        /// Only stores the reference; Validate consults it on every call.
        /// </summary>
        protected void SetCRL(SBCRL.TElCertificateRevocationList Value) {
            if (FCRL != Value)
                FCRL = Value;
        }
        /// <summary>
        /// A second call does nothing because of FDisposed. The shared resource is freed only on
        /// explicit disposal, and the base class is disposed even if freeing throws.
        /// </summary>
        protected override void Dispose(bool Disposing) {
            if (!FDisposed) {
                try {
                    if (Disposing) {
                        object temp_var;
                        temp_var = FSharedResource;
                        SBUtils.__Global.FreeAndNil(ref temp_var);
                        FSharedResource = (SBSharedResource.TElSharedResource)temp_var;
                        System.GC.SuppressFinalize(this);
                    }
                    FDisposed = true;
                } finally {
                    base.Dispose(Disposing);
                }
            }
        }
        /// <summary>
        /// Starts with an empty, stale chain cache, so the first chain query builds it. Options is
        /// set to 1, which turns on the key-identifier check.
        /// </summary>
        public TElCustomCertStorage(System.ComponentModel.Component Owner) {
            FRebuildChains = true;
            FSharedResource = new SBSharedResource.TElSharedResource();
            FOptions = 1;
            FDisposed = false;
        }
        public TElCustomCertStorage() : this((System.ComponentModel.Component)null) {
        }
        /// <summary>
        /// Returns cvOk, cvSelfSigned or cvInvalid, and fills Reason with bit flags: 2 listed in
        /// the CRL, 4 ValidFrom after the moment, 8 ValidTo before it, 16 a signature check failed,
        /// 32 no issuer found.
        /// </summary>
        public virtual SBX509.TSBCertificateValidity Validate(SBX509.TElX509Certificate Certificate, ref int Reason, System.DateTime ValidityMoment) {
            SBUtils.__Global.CheckLicenseKey();
            return ValidateChecked(Certificate, ref Reason, ValidityMoment);
        }
        /// <summary>What Validate does once the licence is checked.</summary>
        internal SBX509.TSBCertificateValidity ValidateChecked(SBX509.TElX509Certificate Certificate, ref int Reason, System.DateTime ValidityMoment) {
            int i, Cnt;
            SBX509.TElX509Certificate Cert = default;
            double LVal;
            SBX509.TSBCertificateValidity Result = SBX509.TSBCertificateValidity.cvOk;
            // Bit 32 starts set and is cleared only when an issuer is found, a byte-identical copy
            // is stored, or the certificate is self-signed.
            Reason = 32;
            // A moment whose OLE Automation value is zero, which includes default(DateTime), means
            // the current UTC time.
            LVal = ValidityMoment.ToOADate();
            if (LVal == 0) {
                LVal = System.DateTime.Now.ToUniversalTime().ToOADate();
            }
            if (Certificate.ValidFrom.ToOADate() > LVal) {
                Reason = Reason | 4;
                Result = SBX509.TSBCertificateValidity.cvInvalid;
            }
            if (Certificate.ValidTo.ToOADate() < LVal) {
                Reason = Reason | 8;
                Result = SBX509.TSBCertificateValidity.cvInvalid;
            }
            // A self-signed certificate is checked against itself. If that passes, it returns at
            // once with no CRL or storage lookup, and stays cvInvalid if a date bit was set.
            if (Certificate.SelfSigned) {
                if (Result != SBX509.TSBCertificateValidity.cvInvalid)
                    Result = SBX509.TSBCertificateValidity.cvSelfSigned;
                // 65503 is 0xFFDF, which clears only bit 32. 65519 (0xFFEF) below clears only bit
                // 16.
                Reason = Reason & 65503;
                if (Certificate.Validate())
                    return Result;
                else {
                    Result = SBX509.TSBCertificateValidity.cvInvalid;
                    Reason = Reason | 16;
                }
            }
            // A certificate found in the CRL ends validation here as invalid, with bit 2 set.
            if (FCRL != null) {
                if (FCRL.IsPresent(Certificate)) {
                    Result = SBX509.TSBCertificateValidity.cvInvalid;
                    Reason = Reason | 2;
                    return Result;
                }
            }
            // Scans the stored certificates in order. The first one whose subject matches the
            // issuer name and whose signature verifies decides the result.
            FSharedResource.WaitToRead();
            try {
                {
                    int stop = GetCount() - 1;
                    for (i = 0; i <= stop; i++) {
                        Cert = GetCertificates(i);
                        if (SBMessages.__Global.CompareRDN(Certificate.IssuerRDN, Cert.SubjectRDN)) {
                            if (Certificate.ValidateWithCA(Cert)) {
                                // An issuer was found and verified, so bits 16 and 32 are cleared
                                // and only the date bits decide. For example, an expired
                                // certificate gives Reason 32|8 = 40, which becomes 8; 8 & 12 is
                                // nonzero, so the result is cvInvalid.
                                Reason = Reason & 65519;
                                Reason = Reason & 65503;
                                Result = ((Reason & 12) != 0) ? SBX509.TSBCertificateValidity.cvInvalid : SBX509.TSBCertificateValidity.cvOk;
                                return Result;
                            } else {
                                // A name match that fails verification marks bit 16, but the scan
                                // continues. A later issuer that verifies clears the bit again.
                                Reason = Reason | 16;
                                Reason = Reason & 65503;
                                Result = SBX509.TSBCertificateValidity.cvInvalid;
                            }
                        } else if ((Certificate.CertificateSize == Cert.CertificateSize) && SBUtils.__Global.CompareMem(Certificate.CertificateBinary, Cert.CertificateBinary)) {
                            // The certificate itself is stored byte for byte, which counts the
                            // same as a verified issuer.
                            Reason = Reason & 65519;
                            Reason = Reason & 65503;
                            Result = ((Reason & 12) != 0) ? SBX509.TSBCertificateValidity.cvInvalid : SBX509.TSBCertificateValidity.cvOk;
                            return Result;
                        }
                    }
                }
            } finally {
                FSharedResource.Done();
            }
            // Bit 32 still set means neither an issuer nor a stored copy turned up, so the result
            // is invalid whatever was decided before.
            if ((32 & Reason) == 32)
                Result = SBX509.TSBCertificateValidity.cvInvalid;
            return Result;
        }
        /// <summary>
        /// The base only marks the chain cache stale. Overrides that store the certificate must
        /// keep doing so for chains to stay correct.
        /// </summary>
        public virtual void Add(SBX509.TElX509Certificate Certificate, bool CopyPrivateKey = true) {
            FRebuildChains = true;
        }
        /// <summary>What Add does once the licence is checked (a storage whose Add copies through Clone's check).</summary>
        internal virtual void AddChecked(SBX509.TElX509Certificate Certificate, bool CopyPrivateKey) {
            // Dispatches virtually, so a subclass's Add is the one that runs.
            Add(Certificate, CopyPrivateKey);
        }
        public virtual void Remove(int Index) {
        }
        public virtual void ExportTo(TElCustomCertStorage Storage) {
            SBUtils.__Global.CheckLicenseKey();
            ExportToChecked(Storage);
        }
        /// <summary>What ExportTo does once the licence is checked.</summary>
        internal void ExportToChecked(TElCustomCertStorage Storage) {
            // Copies every certificate into Storage through AddChecked, asking for private keys to
            // be copied too.
            int i, Cnt = GetCount();
            {
                int stop = Cnt - 1;
                for (i = 0; i <= stop; i++)
                    Storage.AddChecked(this[i], true);
            }
        }
        public int LoadFromBufferPKCS7(byte[] Buffer) {
            byte[] Data = null;
            SBUtils.__Global.CheckLicenseKey();
            byte[] temp_array = Buffer;
            int tempVar;
            if (Buffer != null) {
                tempVar = temp_array.Length;
            } else {
                tempVar = 0;
            }
            SBPKCS7.TElPKCS7Message PKCS7;
            // Result starts as the buffer length and is passed by reference to the Base64 decoders
            // as the size. Unicode Base64 is tested first, then plain Base64; otherwise the bytes
            // are parsed as binary.
            int i, Cnt, Result = tempVar;
            if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer))
                SBEncoding.__Global.Base64UnicodeDecode(Buffer, ref Data, ref Result);
            else if (SBPEM.__Global.IsBase64Sequence(Buffer))
                SBEncoding.__Global.Base64Decode(Buffer, ref Data, ref Result);
            else
                Data = Buffer;
            PKCS7 = new SBPKCS7.TElPKCS7Message();
            try {
                // A nonzero parser code is returned as is, and nothing is added.
                Result = PKCS7.LoadFromBuffer(Data);
                if (Result != 0)
                    return Result;
                // Only signed-data messages carry a certificate list here; any other content type
                // throws.
                if (PKCS7.ContentType != SBPKCS7.TSBPKCS7ContentType.ctSignedData)
                    throw new EElCertStorageException("No signed data found");
                // Adds every certificate of the message under the write lock. A failure partway
                // leaves the earlier ones added.
                FSharedResource.WaitToWrite();
                try {
                    {
                        int stop = PKCS7.SignedData.Certificates.Count - 1;
                        for (i = 0; i <= stop; i++)
                            Add(PKCS7.SignedData.Certificates[i]);
                    }
                } finally {
                    FSharedResource.Done();
                }
            } finally {
                object temp_var;
                temp_var = PKCS7;
                SBUtils.__Global.FreeAndNil(ref temp_var);
                PKCS7 = (SBPKCS7.TElPKCS7Message)temp_var;
            }
            return Result;
        }
        /// <summary>
        /// Wraps every stored certificate in a version 1 signed-data message and serialises it.
        /// Size carries the buffer size in and the produced length out, and the message's own
        /// SaveToBuffer decides success.
        /// </summary>
        public bool SaveToBufferPKCS7(ref byte[] Buffer, ref int Size) {
            SBUtils.__Global.CheckLicenseKey();
            FSharedResource.WaitToRead();
            SBPKCS7.TElPKCS7Message PKCS7 = new SBPKCS7.TElPKCS7Message();
            PKCS7.ContentType = SBPKCS7.TSBPKCS7ContentType.ctSignedData;
            try {
                PKCS7.SignedData.Version = 1;
                // Fills the message's certificate list while this storage's read lock is held.
                ExportTo(PKCS7.SignedData.Certificates);
                return PKCS7.SaveToBuffer(ref Buffer, ref Size);
            } finally {
                FSharedResource.Done();
                object temp_var;
                temp_var = PKCS7;
                SBUtils.__Global.FreeAndNil(ref temp_var);
                PKCS7 = (SBPKCS7.TElPKCS7Message)temp_var;
            }
        }
        /// <summary>
        /// A Count of 0 reads everything from the current position to the end. A larger Count is
        /// clipped to what remains. For example, with Length 100 and Position 40, Count 0 or Count
        /// 90 both read 60 bytes.
        /// </summary>
        public int LoadFromStreamPKCS7(System.IO.Stream Stream, int Count = 0) {
            if (Count == 0)
                Count = (int)(Stream.Length - Stream.Position);
            else
                Count = (int)(SBUtils.__Global.Min(Count, Stream.Length - Stream.Position));
            byte[] Buffer = null;
            SBUtils.__Global.SetLength(ref Buffer, Count);
            Stream.Read(Buffer, 0, Count);
            return LoadFromBufferPKCS7(Buffer);
        }
        public bool SaveToStreamPKCS7(System.IO.Stream Stream) {
            byte[] Buffer = null;
            int Size = 0;
            // The first call, with an empty buffer, only learns the needed Size. The second call
            // writes into a buffer of exactly that size, and only its result counts.
            SBUtils.__Global.SetLength(ref Buffer, 0);
            SaveToBufferPKCS7(ref Buffer, ref Size);
            SBUtils.__Global.SetLength(ref Buffer, Size);
            bool Result = SaveToBufferPKCS7(ref Buffer, ref Size);
            if (Result)
                Stream.Write(Buffer, 0, Size);
            return Result;
        }
        /// <summary>
        /// Returns true only when the keystore parses and every entry is added. A private-key entry
        /// whose password cannot be resolved returns false, and entries already added stay.
        /// </summary>
        public bool LoadFromBufferJKS(byte[] Buffer, string Pass, SBJKS.TElJKSPasswordEvent OnPassError = null) {
            byte[] Key = null;
            SBUtils.__Global.CheckLicenseKey();
            SBJKS.TElJKS JKS = new SBJKS.TElJKS();
            int i, res;
            SBX509.TElX509Certificate Cert;
            string NewPass;
            int Size2;
            bool Result;
            try {
                res = 0;
                Result = false;
                byte[] temp_array = Buffer;
                int tempVar;
                if (Buffer != null) {
                    tempVar = temp_array.Length;
                } else {
                    tempVar = 0;
                }
                Size2 = tempVar;
                // The keystore is parsed with Pass. A nonzero code skips all entries and leaves
                // the result false.
                if (JKS.LoadFromBuffer(Buffer, Size2, ref res, Pass) == 0) {
                    {
                        int stop = JKS.Entries_Count;
                        // Entries are walked 1-based, so every access uses i - 1.
                        for (i = 1; i <= stop; i++) {
                            // A trusted-certificate entry is cloned, with its key, into a new
                            // certificate owned by this storage.
                            if (!JKS.get_IsPrivateKey(i - 1)) {
                                Cert = new SBX509.TElX509Certificate(this);
                                JKS.GetTrustedCertificate(i - 1).Clone(Cert, true);
                            } else {
                                // For a key entry whose indexer value is 0, no certificate is
                                // added, although the key is still extracted with the password.
                                if (JKS[i - 1] == 0)
                                    Cert = null;
                                else
                                    Cert = JKS.GetKeyCertificate(i - 1, 0);
                                // Without a callback, a wrong password aborts the whole load.
                                if (!JKS.GetPrivateKey(i - 1, Pass, ref Key)) {
                                    if (OnPassError == null) {
                                        Result = false;
                                        return Result;
                                    }
                                    NewPass = Pass;
                                    // The loop first retries the current password, then asks the
                                    // callback for a new one. The callback returning false aborts;
                                    // otherwise it repeats until a key comes out.
                                    while (true) {
                                        if (JKS.GetPrivateKey(i - 1, NewPass, ref Key))
                                            break;
                                        if (!OnPassError(NewPass, ref NewPass)) {
                                            Result = false;
                                            return Result;
                                        }
                                    }
                                }
                                if (Cert != null)
                                    Cert.LoadKeyFromBuffer(Key);
                            }
                            // Each certificate is added through the virtual Add in keystore order.
                            if (Cert != null)
                                Add(Cert);
                        }
                    }
                    Result = true;
                }
            } finally {
                object temp_var;
                temp_var = JKS;
                SBUtils.__Global.FreeAndNil(ref temp_var);
                JKS = (SBJKS.TElJKS)temp_var;
            }
            return Result;
        }
        /// <summary>
        /// Returns false with Size set to the required length when Buffer is empty or Size is too
        /// small. Otherwise it returns whether the save produced code 0.
        /// </summary>
        public bool SaveToBufferJKS(ref byte[] Buffer, string Pass, ref int Size) {
            SBUtils.__Global.CheckLicenseKey();
            int i, cnt, index = 0;
            SBJKS.TElJKS JKS = new SBJKS.TElJKS();
            byte[] Key = null;
            try {
                cnt = Count;
                // Certificates without a private key become trusted entries. Those with one have
                // their key saved and stored under Pass, with the certificate attached to that
                // entry.
                for (i = 1; i <= cnt; i++) {
                    if (!this[i - 1].PrivateKeyExists)
                        JKS.AddTrustedCertificate(this[i - 1]);
                    else {
                        SBUtils.__Global.SetLength(ref Key, 0);
                        this[i - 1].SaveKeyToBuffer(out Key);
                        index = JKS.AddPrivateKey(Pass, Key);
                        JKS.AddKeyCertificate(index - 1, this[i - 1]);
                    }
                }
                byte[] temp_array = Buffer;
                int tempVar;
                if (temp_array != null) {
                    tempVar = temp_array.Length;
                } else {
                    tempVar = 0;
                }
                // The keystore is rebuilt on every call, so the sizing call and the real call each
                // build it from the current contents.
                if ((tempVar == 0) || (Size < JKS.GetSaveBufferSize())) {
                    Size = JKS.GetSaveBufferSize();
                    return false;
                }
                index = 0;
                return JKS.SaveToBuffer(ref Buffer, Size, ref index, Pass) == 0;
            } finally {
                object temp_var;
                temp_var = JKS;
                SBUtils.__Global.FreeAndNil(ref temp_var);
                JKS = (SBJKS.TElJKS)temp_var;
            }
        }
        public bool LoadFromStreamJKS(System.IO.Stream Stream, string Pass, int Count = 0, SBJKS.TElJKSPasswordEvent OnPassError = null) {
            if (Count == 0)
                Count = (int)(Stream.Length - Stream.Position);
            else
                Count = (int)(SBUtils.__Global.Min(Count, Stream.Length - Stream.Position));
            byte[] Buffer = null;
            SBUtils.__Global.SetLength(ref Buffer, Count);
            Stream.Read(Buffer, 0, Count);
            return LoadFromBufferJKS(Buffer, Pass, OnPassError);
        }
        public bool SaveToStreamJKS(System.IO.Stream Stream, string Pass) {
            byte[] Buffer = null;
            int Size = 0;
            SBUtils.__Global.SetLength(ref Buffer, 0);
            SaveToBufferJKS(ref Buffer, Pass, ref Size);
            SBUtils.__Global.SetLength(ref Buffer, Size);
            bool Result = SaveToBufferJKS(ref Buffer, Pass, ref Size);
            if (Result)
                Stream.Write(Buffer, 0, Size);
            return Result;
        }
        /// <summary>
        /// Returns the PKCS#12 parser's code; only 0 adds the contained certificates, in their
        /// order.
        /// </summary>
        public int LoadFromBufferPFX(byte[] Buffer, string Password) {
            SBUtils.__Global.CheckLicenseKey();
            SBPKCS12.TElPKCS12Message P12 = new SBPKCS12.TElPKCS12Message();
            P12.Password = Password;
            int i;
            int Result = P12.LoadFromBuffer(Buffer);
            if (Result == 0) {
                {
                    int stop = P12.Certificates.Count - 1;
                    for (i = 0; i <= stop; i++)
                        Add(P12.Certificates[i]);
                }
            }
            object temp_var;
            temp_var = P12;
            SBUtils.__Global.FreeAndNil(ref temp_var);
            P12 = (SBPKCS12.TElPKCS12Message)temp_var;
            return Result;
        }
        /// <summary>
        /// Packs every stored certificate into a PKCS#12 message with the given password and
        /// algorithm identifiers and a fixed iteration count of 2048. The code from SaveToBuffer is
        /// returned, and Size carries the length in and out.
        /// </summary>
        public int SaveToBufferPFX(ref byte[] Buffer, ref int Size, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm) {
            SBUtils.__Global.CheckLicenseKey();
            SBPKCS12.TElPKCS12Message P12 = new SBPKCS12.TElPKCS12Message();
            P12.Password = Password;
            P12.KeyEncryptionAlgorithm = KeyEncryptionAlgorithm;
            P12.CertEncryptionAlgorithm = CertEncryptionAlgorithm;
            P12.Iterations = 2048;
            int i, Result;
            {
                int stop = Count - 1;
                for (i = 0; i <= stop; i++)
                    P12.Certificates.Add(this[i]);
            }
            Result = P12.SaveToBuffer(ref Buffer, ref Size);
            object temp_var;
            temp_var = P12;
            SBUtils.__Global.FreeAndNil(ref temp_var);
            P12 = (SBPKCS12.TElPKCS12Message)temp_var;
            return Result;
        }
        public int SaveToBufferPFX(ref byte[] Buffer, int StartIndex, ref int Size, string Password) {
            byte[] TempBuffer = null;
            // The message is built in a temporary buffer of Size bytes. On code 0, Size bytes are
            // copied into Buffer starting at StartIndex, so Buffer must have room from there.
            SBUtils.__Global.SetLength(ref TempBuffer, Size);
            // These identifiers are the same ones the two-argument SaveToStreamPFX uses.
            int Result = SaveToBufferPFX(ref TempBuffer, ref Size, Password, 29187, 29189);
            if (Result == 0)
                SBUtils.__Global.Move((System.Array)(TempBuffer), 0, (System.Array)(Buffer), StartIndex, Size);
            return Result;
        }
        public int LoadFromStreamPFX(System.IO.Stream Stream, string Password, int Count = 0) {
            if (Count == 0)
                Count = (int)(Stream.Length - Stream.Position);
            else
                Count = (int)(SBUtils.__Global.Min(Count, Stream.Length - Stream.Position));
            byte[] Buffer = null;
            SBUtils.__Global.SetLength(ref Buffer, Count);
            Stream.Read(Buffer, 0, Count);
            return LoadFromBufferPFX(Buffer, Password);
        }
        /// <summary>
        /// Follows the same size-then-save double call as SaveToStreamPKCS7. The stream is written
        /// only when the second call returns 0.
        /// </summary>
        public int SaveToStreamPFX(System.IO.Stream Stream, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm) {
            byte[] Buffer = null;
            int Size = 0;
            SBUtils.__Global.SetLength(ref Buffer, 0);
            SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
            SBUtils.__Global.SetLength(ref Buffer, Size);
            int Result = SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
            if (Result == 0)
                Stream.Write(Buffer, 0, Size);
            return Result;
        }
        public int SaveToStreamPFX(System.IO.Stream Stream, string Password) {
            return SaveToStreamPFX(Stream, Password, 29187, 29189);
        }
        /// <summary>
        /// Starts from the head certificate at ChainIndex and adds it. It then adds every
        /// certificate found by a lookup on the head's issuer name, skipping a match only when it
        /// is the same object as the one before it. An index past the last chain gives null.
        /// </summary>
        public SBX509.TElX509CertificateChain BuildChain(int ChainIndex) {
            SBX509.TElX509Certificate Cert, CurCert;
            int Index;
            TElCertificateLookup Lookup;
            SBX509.TElX509CertificateChain Result;
            if (ChainIndex > ChainCount - 1)
                Result = null;
            else {
                Result = new SBX509.TElX509CertificateChain(null);
                Cert = this[get_Chains(ChainIndex)];
                if (Cert != null) {
                    CurCert = Cert;
                    AddToChain(Result, Cert);
                    Lookup = new TElCertificateLookup(null);
                    // The lookup is set once from the head's issuer name and is not changed as
                    // certificates are added.
                    Lookup.SubjectRDN.Assign(Cert.IssuerRDN);
                    Lookup.Criteria = 2;
                    Lookup.Options = 3;
                    Index = FindFirst(Lookup);
                    while (true) {
                        if (Index == -1) {
                            break;
                        }
                        Cert = this[Index];
                        if (ReferenceEquals(Cert, CurCert) == false)
                            AddToChain(Result, Cert);
                        CurCert = Cert;
                        Index = FindNext(Lookup);
                    }
                }
            }
            return Result;
        }
        /// <summary>
        /// Finds a certificate by exact comparison of its encoded bytes and returns the first
        /// matching index, or -1.
        /// </summary>
        public virtual int IndexOf(SBX509.TElX509Certificate Certificate) {
            SBUtils.__Global.CheckLicenseKey();
            return IndexOfChecked(Certificate);
        }
        /// <summary>What IndexOf does once the licence is checked.</summary>
        internal int IndexOfChecked(SBX509.TElX509Certificate Certificate) {
            int i;
            SBX509.TElX509Certificate Cert;
            {
                int stop = Count - 1;
                for (i = 0; i <= stop; i++) {
                    Cert = this[i];
                    if (SBUtils.__Global.CompareMem(Cert.CertificateBinary, Certificate.CertificateBinary))
                        return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Goes through the virtual IndexOf, so an override changes this too.
        /// </summary>
        public bool IsPresent(SBX509.TElX509Certificate Certificate) {
            return IndexOf(Certificate) >= 0;
        }
        /// <summary>
        /// Removes from the front until Count reaches zero, so Remove(0) must lower Count or the
        /// loop never ends.
        /// </summary>
        public virtual void Clear() {
            while (Count > 0)
                Remove(0);
            FRebuildChains = true;
        }
        /// <summary>
        /// Hashes each stored certificate's encoded bytes with SHA-1 and returns the first index
        /// whose digest matches, or -1. FindByHashMD5 below does the same with MD5.
        /// </summary>
        public int FindByHashSHA1(SBUtils.TMessageDigest160 Digest) {
            SBUtils.__Global.CheckLicenseKey();
            SBUtils.TMessageDigest160 Cur;
            int i;
            SBX509.TElX509Certificate Cert;
            int Result = -1;
            {
                int stop = GetCount() - 1;
                for (i = 0; i <= stop; i++) {
                    Cert = GetCertificates(i);
                    byte[] temp_array = Cert.CertificateBinary;
                    byte[] temp_array2 = Cert.CertificateBinary;
                    int tempVar;
                    if (temp_array2 != null) {
                        tempVar = temp_array2.Length;
                    } else {
                        tempVar = 0;
                    }
                    Cur = SBSHA.__Global.HashSHA1(temp_array, (uint)(tempVar));
                    if (SBUtils.__Global.CompareMD160(Cur, Digest)) {
                        Result = i;
                        break;
                    }
                }
            }
            return Result;
        }
        public int FindByHashMD5(SBUtils.TMessageDigest128 Digest) {
            SBUtils.__Global.CheckLicenseKey();
            SBUtils.TMessageDigest128 Cur;
            int i;
            SBX509.TElX509Certificate Cert;
            int Result = -1;
            {
                int stop = GetCount() - 1;
                for (i = 0; i <= stop; i++) {
                    Cert = GetCertificates(i);
                    byte[] temp_array = Cert.CertificateBinary;
                    byte[] temp_array2 = Cert.CertificateBinary;
                    int tempVar;
                    if (temp_array2 != null) {
                        tempVar = temp_array2.Length;
                    } else {
                        tempVar = 0;
                    }
                    Cur = SBMD.__Global.HashMD5(temp_array, (uint)(tempVar));
                    if (SBUtils.__Global.CompareMD128(Cur, Digest)) {
                        Result = i;
                        break;
                    }
                }
            }
            return Result;
        }
        /// <summary>
        /// Returns the index of the first stored certificate that IsIssuerCertificate accepts and
        /// whose MD5 differs from Certificate's, or -1.
        /// </summary>
        public virtual int GetIssuerCertificate(SBX509.TElX509Certificate Certificate) {
            SBUtils.__Global.CheckLicenseKey();
            int i;
            SBX509.TElX509Certificate Cert;
            SBUtils.TMessageDigest128 MD5Current, MD5Cert;
            int Result = -1;
            {
                int stop = GetCount() - 1;
                for (i = 0; i <= stop; i++) {
                    Cert = this[i];
                    if (IsIssuerCertificate(Certificate, Cert)) {
                        MD5Current = Certificate.GetHashMD5();
                        MD5Cert = Cert.GetHashMD5();
                        // A certificate identical to the one being checked is not reported as its
                        // own issuer. This is what stops a self-signed root from marking itself in
                        // BuildAllChains.
                        if (SBUtils.__Global.CompareMD128(MD5Current, MD5Cert) == false) {
                            Result = i;
                            break;
                        }
                    }
                }
            }
            return Result;
        }
        /// <summary>
        /// Resets the lookup's position so that the search starts at the beginning. FindNext then
        /// continues from wherever the lookup stopped.
        /// </summary>
        public int FindFirst(TElCertificateLookup Lookup) {
            Lookup.FLastIndex = -1;
            return FindNext(Lookup);
        }
        public int FindNext(TElCertificateLookup Lookup) {
            return Lookup.FindNext(this);
        }
        /// <summary>
        /// Adds each certificate of the chain in order through the virtual Add.
        /// </summary>
        public virtual void ImportFrom(SBX509.TElX509CertificateChain Chain) {
            int i;
            {
                int stop = Chain.Count - 1;
                for (i = 0; i <= stop; i++)
                    Add(Chain[i]);
            }
        }
        public virtual TElCustomCertStorage.MetaClass GetMetaClass() {
            return TElCustomCertStorage.MetaClass.instance;
        }
        /// <summary>
        /// Always asks the base metaclass instance, so it reports the base answer even when a
        /// subclass's metaclass overrides ReadOnly.
        /// </summary>
        public static bool ReadOnly() {
            return TElCustomCertStorage.MetaClass.instance.ReadOnly();
        }
        public int Count {
            get {
                return GetCount();
            }
        }

        /// <summary>
        /// Read-only access through GetCertificates. The index range is whatever the subclass
        /// allows.
        /// </summary>
        public SBX509.TElX509Certificate this[int Index] {
            get {
                return GetCertificates(Index);
            }
        }
        public int ChainCount {
            get {
                return GetChainCount();
            }
        }

        /// <summary>
        /// Indexed access to the chain heads, returning -1 when out of range (see GetChain).
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int get_Chains(int Index) {
            return GetChain(Index);
        }

        public SBCRL.TElCertificateRevocationList CRL {
            get {
                return FCRL;
            }
            set {
                SetCRL(value);
            }
        }
        public short Options {
            get {
                return FOptions;
            }
            set {
                FOptions = value;
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass : System.MarshalByRefObject {
            static internal readonly TElCustomCertStorage.MetaClass instance;
            protected internal MetaClass() {
            }
            public static TElCustomCertStorage.MetaClass Instance {
                get {
                    return instance;
                }
            }
            /// <summary>
            /// The single instance is created once, when the type is initialised.
            /// </summary>
            static MetaClass() {
                instance = new TElCustomCertStorage.MetaClass();
            }
            public virtual System.Type ActualType {
                get {
                    return typeof(TElCustomCertStorage);
                }
            }
            /// <summary>
            /// Subclass metaclasses can override this; the base storage reports false.
            /// </summary>
            public virtual bool ReadOnly() {
                return false;
            }
            public object @new() {
                return new TElCustomCertStorage();
            }
            public object @new(System.ComponentModel.Component Owner) {
                return new TElCustomCertStorage(Owner);
            }
        }
    }
}
