/*
 * Holds the client side's TLS extension settings: two certificate-type extensions (one for the
 * server's certificate, one for the client's), a list of acceptable CA names and a fallback flag.
 * The list owns the distinguished-name objects added to it. ClearAcceptableCAs frees each one, and
 * Destroy runs it before freeing the list itself. Assign, Clear and DisableAll first let the base
 * class handle its share, then apply the same step to both certificate-type extensions.
 */
namespace SBSSLCommon
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using SBSSLConstants;
    using SBCustomCertStorage;
    using SBUtils;
    using SBSymmetricCrypto;
    using SBHMAC;

    public class TElClientSSLExtensions : TElCustomSSLExtensions
    {
        /// <summary>
        /// Owned TElRelativeDistinguishedName objects; ClearAcceptableCAs frees every entry, so an
        /// object added here must not be freed elsewhere.
        /// </summary>
        internal ArrayList FAcceptableCAs;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public SBRDN.TElRelativeDistinguishedName GetAcceptableCA(int Index)
        {
            SBRDN.TElRelativeDistinguishedName result;
            // Valid indices run from 0 to Count-1; with three entries, index 3 or -1 raises
            // ESecureBlackboxError instead of reaching the list.
            if ((Index >= 0) && (Index < this.FAcceptableCAs.Count))
            {
                result = (this.FAcceptableCAs[Index] as SBRDN.TElRelativeDistinguishedName);
            }
            else
                throw new SBUtils.ESecureBlackboxError("Index out of bounds");
            return result;
        }

        internal int GetAcceptableCACount()
        {
            {
                return this.FAcceptableCAs.Count;
            }
        }

        internal bool FFallbackConnection;

        internal TElClientCertificateTypeSSLExtension FCertTypeServer;

        internal TElClientCertificateTypeSSLExtension FCertTypeClient;

        public TElClientSSLExtensions() : base()
        {
            this.FCertTypeServer = new TElClientCertificateTypeSSLExtension();
            this.FCertTypeClient = new TElClientCertificateTypeSSLExtension();
            this.FAcceptableCAs = new ArrayList();
            this.FFallbackConnection = false;
        }

        /// <summary>
        /// The CA entries are freed before the list that holds them is released, and the base
        /// destructor runs last, after all owned members are gone.
        /// </summary>
        public override void Destroy()
        {
            {
                this.ClearAcceptableCAs();
                {
                    // FreeAndNil takes an object by ref, so the typed field is copied into an
                    // object local, freed and nulled there, then cast back so the field ends up
                    // null.
                    object __temp__object0 = this.FAcceptableCAs;
                    SBUtils.__Global.FreeAndNil(ref __temp__object0);
                    this.FAcceptableCAs = (ArrayList)__temp__object0;
                }

                {
                    object __temp__object1 = this.FCertTypeServer;
                    SBUtils.__Global.FreeAndNil(ref __temp__object1);
                    this.FCertTypeServer = (TElClientCertificateTypeSSLExtension)__temp__object1;
                }

                {
                    object __temp__object2 = this.FCertTypeClient;
                    SBUtils.__Global.FreeAndNil(ref __temp__object2);
                    this.FCertTypeClient = (TElClientCertificateTypeSSLExtension)__temp__object2;
                }

                base.Destroy();
            }
        }

        public override void Assign(TElCustomSSLExtensions Source)
        {
            // Only another client extensions object is accepted; a server extensions object or
            // null raises EConvertError before any state is changed.
            if ((Source as TElClientSSLExtensions) == null)
                throw new SBUtils.EConvertError("Invalid object type");
            base.Assign(Source);
            this.FCertTypeClient.Assign(((Source as TElClientSSLExtensions)).FCertTypeClient);
            this.FCertTypeServer.Assign(((Source as TElClientSSLExtensions)).FCertTypeServer);
        }

        public override void Clear()
        {
            base.Clear();
            this.FCertTypeClient.Clear();
            this.FCertTypeServer.Clear();
        }

        public override void DisableAll()
        {
            base.DisableAll();
            this.FCertTypeClient.Enabled = false;
            this.FCertTypeServer.Enabled = false;
        }

        public void ClearAcceptableCAs()
        {
            {
                Int32 i = 0;
                Int32 stop = this.FAcceptableCAs.Count - 1;
                // The loop runs for i = 0 through Count-1 because stop is raised to Count before
                // the do-while; on an empty list this test fails and nothing is freed.
                if (i <= stop)
                {
                    stop++;
                    do
                    {
                        ((SBUtils.TSBDisposableBase)((this.FAcceptableCAs[i] as SBRDN.TElRelativeDistinguishedName)))
                            .Free();
                        i++;
                    }
                    while (i != stop);
                }

                // Once every entry is freed the list is emptied, so it keeps no references to
                // freed objects.
                this.FAcceptableCAs.Clear();
            }
        }

        /// <summary>
        /// Appends Value without copying it or checking for duplicates, and the list takes
        /// ownership of it.
        /// </summary>
        public void AddAcceptableCAs(SBRDN.TElRelativeDistinguishedName Value)
        {
            this.FAcceptableCAs.Add(Value);
        }

        /// <summary>
        /// The read-only indexer is exposed under the name AcceptableCAs and relies on
        /// GetAcceptableCA for its bounds check.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("AcceptableCAs")]
        public SBRDN.TElRelativeDistinguishedName this[int Index]
        {
            get { return GetAcceptableCA(Index); }
        }

        public int AcceptableCACount
        {
            get { return GetAcceptableCACount(); }
        }

        public bool FallbackConnection
        {
            get { return this.FFallbackConnection; }
            set { this.FFallbackConnection = value; }
        }

        /// <summary>
        /// Returns the owned instance itself, so callers configure it in place and must not free
        /// it.
        /// </summary>
        public TElClientCertificateTypeSSLExtension ServerCertificateType
        {
            get { return FCertTypeServer; }
        }

        public TElClientCertificateTypeSSLExtension ClientCertificateType
        {
            get { return FCertTypeClient; }
        }
    }
}
