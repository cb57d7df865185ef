/*
 * Keeps an in-memory list of X.509 certificates that mirrors an LDAP directory, reached through a
 * TElLDAPSClient that must be assigned before the list can load. Reads, validation, Add and Remove
 * all call LoadFromLDAP first. On its first successful run it binds, runs the client's search,
 * parses the certificate attribute values into the list and unbinds, and after that the list is
 * served from memory. Add and Remove change the list and write the complete resulting set back to
 * the entry at the client's BaseDN as a single attribute built by ToAttribute. Access to the list
 * is guarded by the inherited FSharedResource read/write lock.
 */
using System;
using System.ComponentModel;
using SBTypes;
using SBUtils;
using SBX509;
using SBCustomCertStorage;
using SBLDAPSClient;
using SBLDAPSCore;

namespace SBLDAPCertStorage
{
    [ToolboxItem(true)]
    [PopulateAsyncMethods(true)]
    public class TElLDAPCertStorage : TElCustomCertStorage
    {
        /// <summary>
        /// Client used for every directory call; each operation binds and unbinds around its own
        /// work, and this class neither creates nor frees it.
        /// </summary>
        private TElLDAPSClient FLDAPSClient;
        /// <summary>
        /// Owns the parsed TElX509Certificate instances, which Destroy extracts and frees one by
        /// one.
        /// </summary>
        private TSBDisposableObjectList FCertificateList;
        /// <summary>
        /// Set once a load completes, after which LoadFromLDAP returns at once; nothing in this
        /// class clears it again, so the directory is not re-read.
        /// </summary>
        private bool FLoaded;
        /// <summary>
        /// Attribute name used when writing to the directory, defaulting to userCertificate;binary;
        /// LoadFromLDAP looks up its own fixed names instead.
        /// </summary>
        private string FCertAttributeName;

        /// <summary>
        /// Builds one attribute named FCertAttributeName whose values are every listed certificate
        /// in list order, followed by NewCert when it is not null. Because it carries the full set,
        /// a moReplace with it overwrites the stored certificates. For example, with two
        /// certificates listed and a new one passed, the attribute holds three values. The caller
        /// frees the returned attribute.
        /// </summary>
        private TElLDAPPartialAttribute ToAttribute(TElX509Certificate NewCert,
            TSBLDAPModifyOperation ModifyOperation)
        {   
            byte[] FBuffer; 
            TElX509Certificate LTempCert;
            int j, LCertIndex;

            TElLDAPPartialAttribute result = new TElLDAPPartialAttribute(FCertAttributeName,
                ModifyOperation);
            FBuffer = SBUtils.__Global.EmptyArray();

            for (LCertIndex = 0; LCertIndex < FCertificateList.Count; LCertIndex++)
            {
                LTempCert = FCertificateList[LCertIndex] as TElX509Certificate;

                // Each certificate is saved twice: first with j set to zero, then, after the
                // buffer is resized to the j that call leaves, again to fill that buffer.
                j = 0;
                LTempCert.SaveToBuffer(ref FBuffer, ref j);
                SBUtils.__Global.SetLength(ref FBuffer, j);

                LTempCert.SaveToBuffer(ref FBuffer, ref j);
                SBUtils.__Global.SetLength(ref FBuffer, j);
                result.Add(FBuffer);
            }

            if (NewCert != null)
            {
                j = 0;
                NewCert.SaveToBuffer(ref FBuffer, ref j);
                SBUtils.__Global.SetLength(ref FBuffer, j);

                NewCert.SaveToBuffer(ref FBuffer, ref j);
                SBUtils.__Global.SetLength(ref FBuffer, j);
                result.Add(FBuffer);
            }

            return result;
        }

        /// <summary>
        /// Fills the list from the directory once. It requires LDAPSClient, holds the write lock
        /// for the whole exchange, and unbinds in a finally block even when Bind or Search throws.
        /// </summary>
        protected void LoadFromLDAP()
        {
            if (FLDAPSClient == null)
                throw new EElLDAPCertStorageError(
                    "You must set LDAPSClient property first");

            // Checked before the lock is taken, so calls after a completed load skip both locking
            // and network traffic.
            if (FLoaded)
                return;

            FSharedResource.WaitToWrite();
            try
            {
                TElLDAPResponse LDAPResponse = null;
                TElLDAPPartialAttribute PartialAttribute;
                TElX509Certificate LTempCert;
                object Obj;

                byte[] FBuffer;
                int i, j;

                try
                {
                    FLDAPSClient.Bind();

                    LDAPResponse = FLDAPSClient.Search();
                    if ((LDAPResponse != null) && (LDAPResponse.Count > 0))
                    {
                        for (i = 0; i < LDAPResponse.Count; i++)
                        {
                            // Only responses whose Code is 0x64 are read, and they are treated as
                            // search entry messages.
                            if (LDAPResponse[i].Code == 0x64)
                            {
                                // The ;binary name is tried first, and the plain name only when
                                // the entry lacks it; values from both are never combined.
                                PartialAttribute = (LDAPResponse[i] as TElLDAPSearchEntryMessage).
                                    get_ByType("userCertificate;binary");

                                if (PartialAttribute == null)
                                    PartialAttribute = (LDAPResponse[i] as TElLDAPSearchEntryMessage).
                                        get_ByType("userCertificate");

                                if (PartialAttribute != null)
                                    for (j = 0; j < PartialAttribute.Count; j++)
                                    {
                                        FBuffer = PartialAttribute[j].Value;
                                        LTempCert = new TElX509Certificate();
                                        // A value that fails to parse is skipped and its
                                        // certificate object freed, unless DefaultExceptionHandler
                                        // returns true, in which case the exception ends the load
                                        // with FLoaded still unset and earlier parsed certificates
                                        // left in the list.
                                        try
                                        {
                                            LTempCert.LoadFromBuffer(FBuffer, 0, (FBuffer != null) ? FBuffer.Length : 0);
                                            FCertificateList.Add(LTempCert);
                                        }
                                        catch (Exception E)
                                        {
                                            if (SBUtils.__Global.DefaultExceptionHandler(E))
                                                throw;
                                            Obj = LTempCert;
                                            SBUtils.__Global.FreeAndNil(ref Obj);
                                            LTempCert = (TElX509Certificate)Obj;
                                        }
                                    }
                            }
                        }
                    }
                    // Also reached when the search returned null or no responses, so an empty
                    // result still counts as loaded.
                    FLoaded = true;
                }
                finally
                {
                    // FLoaded stays unset when binding or searching failed, so a later call
                    // retries the load.
                    Obj = LDAPResponse;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    LDAPResponse = (TElLDAPResponse)Obj;
                    FLDAPSClient.Unbind();
                }
            }
            finally
            {
                FSharedResource.Done();
            }
        }

        /// <summary>
        /// Load failures go to DefaultExceptionHandler and are swallowed unless it returns true.
        /// The count then reflects whatever the list holds, for instance zero when the first bind
        /// fails.
        /// </summary>
        protected override int GetCount()
        {
            try { LoadFromLDAP(); }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
            }
            
            FSharedResource.WaitToRead();
            try
            {
                return FCertificateList.Count;
            }
            finally
            {
                FSharedResource.Done();
            }
        }

        protected void SetLDAPSClient(TElLDAPSClient Value)
        {
            FLDAPSClient = Value;
        }

        /// <summary>
        /// Unlike GetCount, load errors propagate here. An index outside 0..Count-1 yields null
        /// rather than an exception.
        /// </summary>
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override TElX509Certificate GetCertificates(int Index)
        {
            this.LoadFromLDAP();

            FSharedResource.WaitToRead();
            try
            {
                if ((Index < 0) || (Index >= FCertificateList.Count))
                    return null;
                else
                    return FCertificateList[Index] as TElX509Certificate;
            }
            finally
            {
                FSharedResource.Done();
            }
        }

        /// <summary>
        /// The list starts empty and unloaded; nothing contacts the directory until a member that
        /// calls LoadFromLDAP runs.
        /// </summary>
        public TElLDAPCertStorage(Component Owner) : base(Owner)
        {
            FLoaded = false;
            FCertAttributeName = "userCertificate;binary";
            FCertificateList = new TSBDisposableObjectList();
        }

        public TElLDAPCertStorage() : this(null) {}

        /// <summary>
        /// Under the write lock, each certificate is extracted from the list before it is freed,
        /// and then the emptied list itself is freed.
        /// </summary>
        public override void Destroy()
        {
            FSharedResource.WaitToWrite();
            try
            {
                TElX509Certificate Cert;
                object Obj;
                while (FCertificateList.Count > 0)
                {
                    Cert = FCertificateList.Extract(FCertificateList[0]) as TElX509Certificate;
                    Obj = Cert;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
                Obj = FCertificateList;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FCertificateList = (TSBDisposableObjectList)Obj;
            }
            finally
            {
                FSharedResource.Done();
            }

            SBUtils.__Global.ReleaseString(ref FCertAttributeName);
            base.Destroy();
        }

        /// <summary>
        /// Reason is preset to 1, so the caller sees that value if LoadFromLDAP throws;
        /// base.Validate then receives the same Reason by reference.
        /// </summary>
        public override TSBCertificateValidity Validate(TElX509Certificate Certificate,
            ref int Reason, bool CheckCACertDates, DateTime ValidityMoment)
        {
            Reason = 1;
            this.LoadFromLDAP();
            return base.Validate(Certificate, ref Reason, CheckCACertDates, ValidityMoment);
        }

        /// <summary>
        /// Stores a copy of the certificate in the directory entry and in the list, and ignores a
        /// certificate that Equals one already listed. The write first tries replacing the whole
        /// attribute. If the client raises error code 32, it instead adds the entry at BaseDN with
        /// a moAdd attribute. Any other client error propagates before the copy is listed.
        /// </summary>
        public override void Add(TElX509Certificate X509Certificate, bool CopyPrivateKey = true)
        {
            TElLDAPPartialAttribute[] LDAPPartialAttributes = { null };

            bool LAddNeeded;
            int k;
            object Obj;

            // Loading happens before WaitToWrite, so LoadFromLDAP takes and releases its own write
            // lock before this method takes one.
            this.LoadFromLDAP();
            FSharedResource.WaitToWrite();

            try
            {
                for (k = 0; k < FCertificateList.Count; k++)
                    if (X509Certificate.Equals(FCertificateList[k] as TElX509Certificate))
                        return;

                LAddNeeded = false;
                LDAPPartialAttributes[0] = this.ToAttribute(X509Certificate, TSBLDAPModifyOperation.moReplace);
                FLDAPSClient.Bind();
                try
                {
                    FLDAPSClient.Modify(FLDAPSClient.BaseDN, LDAPPartialAttributes);
                }
                catch (EElLDAPSClientError E)
                {
                    if (E.ErrorCode == 32)
                        LAddNeeded = true;
                    else
                        throw;
                }

                // The replace attribute is freed before the add attribute is built, so the array
                // holds only one attribute for the finally block to free.
                if (LAddNeeded)
                {
                    Obj = LDAPPartialAttributes[0];
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    LDAPPartialAttributes[0] = (TElLDAPPartialAttribute)Obj;
                    LDAPPartialAttributes[0] = this.ToAttribute(X509Certificate,
                        TSBLDAPModifyOperation.moAdd);
                    FLDAPSClient.Add(FLDAPSClient.BaseDN, LDAPPartialAttributes);
                }

                // A copy of the caller's instance is stored. FRebuildChains marks chains
                // built from the old contents as stale.
                TElX509Certificate LCopy = new TElX509Certificate();
                X509Certificate.Clone(LCopy, CopyPrivateKey);
                FCertificateList.Add(LCopy);
                FRebuildChains = true;
            }
            finally
            {
                Obj = LDAPPartialAttributes[0];
                SBUtils.__Global.FreeAndNil(ref Obj);
                LDAPPartialAttributes[0] = (TElLDAPPartialAttribute)Obj;
                __Global.ReleaseArributes(ref LDAPPartialAttributes);
                FLDAPSClient.Unbind();
                FSharedResource.Done();
            }
        }

        /// <summary>
        /// Removes the certificate at Index from the list, then writes the remaining set back with
        /// a replace. For example, removing index 1 of three certificates sends an attribute
        /// holding the other two. An out-of-range Index changes no entry.
        /// </summary>
        public override void Remove(int Index)
        {
            TElLDAPPartialAttribute[] LDAPPartialAttributes = { null };

            TElX509Certificate Cert;
            object Obj;

            this.LoadFromLDAP();
            FSharedResource.WaitToWrite();

            try
            {
                if ((Index < 0) || (Index >= FCertificateList.Count))
                    return;

                Cert = FCertificateList[Index] as TElX509Certificate;

                // The certificate leaves the list before ToAttribute runs, and that keeps it out
                // of the written set.
                FCertificateList.Remove(Cert);
                LDAPPartialAttributes[0] = this.ToAttribute(null, TSBLDAPModifyOperation.moReplace);
                FLDAPSClient.Bind();
                FLDAPSClient.Modify(FLDAPSClient.BaseDN, LDAPPartialAttributes);
                FRebuildChains = true;
            }
            finally
            {
                Obj = LDAPPartialAttributes[0];
                SBUtils.__Global.FreeAndNil(ref Obj);
                LDAPPartialAttributes[0] = (TElLDAPPartialAttribute)Obj;
                __Global.ReleaseArributes(ref LDAPPartialAttributes);
                FLDAPSClient.Unbind();
                FSharedResource.Done();
            }
        }


        /// <summary>
        /// Assigning a client does not reset FLoaded, so an already loaded storage keeps the
        /// certificates read through the earlier client.
        /// </summary>
        public TElLDAPSClient LDAPSClient
        {
            get { return FLDAPSClient; }
            set { this.SetLDAPSClient(value); }
        }
        /// <summary>
        /// A new name affects only later writes from Add and Remove.
        /// </summary>
        public string CertAttributeName
        {
            get { return FCertAttributeName; }
            set { FCertAttributeName = value; }
        }

        /// <summary>
        /// Describes this class for code that creates storages by type. A single shared instance
        /// reports the concrete type and builds new storages with or without an owner.
        /// </summary>
        public new class MetaClass : TElCustomCertStorage.MetaClass
        {
            public MetaClass() : base() { }
            
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            
            public override Type ActualType { get { return typeof(TElLDAPCertStorage); } }
            
            public object @new(Component Owner)
            { 
                return new TElLDAPCertStorage(Owner); 
            }

            public new object @new()
            { 
                return new TElLDAPCertStorage(); 
            }
        }
        /// <summary>
        /// Returns the shared MetaClass instance rather than creating one per call.
        /// </summary>
        public override TElCustomCertStorage.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
    }
} // namespace SBLDAPCertStorage
