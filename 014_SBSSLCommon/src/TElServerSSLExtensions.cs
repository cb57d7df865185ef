/*
 * The server-side counterpart of the client extension settings: two owned certificate-type
 * extensions, a strict certificate-request flag and a PSK identity hint string. Assign copies both
 * scalar settings and passes each certificate-type extension to that extension's own Assign. Clear
 * and DisableAll pass through to the base class and then act on both extensions.
 */
namespace SBSSLCommon
{
    using System.Security.Cryptography;
    using SBSSLConstants;
    using SBCustomCertStorage;
    using SBUtils;
    using SBSymmetricCrypto;
    using SBHMAC;

    public class TElServerSSLExtensions : TElCustomSSLExtensions
    {
        internal bool FStrictCertRequest;

        internal string FPSKIdentityHint;

        internal TElServerCertificateTypeSSLExtension FCertTypeServer;

        internal TElServerCertificateTypeSSLExtension FCertTypeClient;

        public TElServerSSLExtensions() : base()
        {
            this.FCertTypeServer = new TElServerCertificateTypeSSLExtension();
            this.FCertTypeClient = new TElServerCertificateTypeSSLExtension();
        }

        public override void Destroy()
        {
            {
                // The hint is reset before the owned extensions are freed, and base.Destroy runs
                // last.
                this.FPSKIdentityHint = "";
                {
                    object __temp__object0 = this.FCertTypeServer;
                    SBUtils.__Global.FreeAndNil(ref __temp__object0);
                    this.FCertTypeServer = (TElServerCertificateTypeSSLExtension)__temp__object0;
                }

                {
                    object __temp__object1 = this.FCertTypeClient;
                    SBUtils.__Global.FreeAndNil(ref __temp__object1);
                    this.FCertTypeClient = (TElServerCertificateTypeSSLExtension)__temp__object1;
                }

                base.Destroy();
            }
        }

        public override void Assign(TElCustomSSLExtensions Source)
        {
            // Requires a server extensions object; a client one or null raises EConvertError
            // before anything is copied.
            if ((Source as TElServerSSLExtensions) == null)
                throw new SBUtils.EConvertError("Invalid object type");
            base.Assign(Source);
            this.FStrictCertRequest = ((Source as TElServerSSLExtensions)).FStrictCertRequest;
            // Strings are immutable in .NET, so sharing the reference with Source is enough.
            this.FPSKIdentityHint = ((Source as TElServerSSLExtensions)).FPSKIdentityHint;
            this.FCertTypeClient.Assign(((Source as TElServerSSLExtensions)).FCertTypeClient);
            this.FCertTypeServer.Assign(((Source as TElServerSSLExtensions)).FCertTypeServer);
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

        public bool StrictCertRequest
        {
            get { return this.FStrictCertRequest; }
            set { this.FStrictCertRequest = value; }
        }

        public string PSKIdentityHint
        {
            get { return this.FPSKIdentityHint; }
            set { this.FPSKIdentityHint = value; }
        }

        /// <summary>
        /// Returns the owned instance for configuration in place; callers must not free it.
        /// </summary>
        public TElServerCertificateTypeSSLExtension ServerCertificateType
        {
            get { return FCertTypeServer; }
        }

        public TElServerCertificateTypeSSLExtension ClientCertificateType
        {
            get { return FCertTypeClient; }
        }
    }
}
