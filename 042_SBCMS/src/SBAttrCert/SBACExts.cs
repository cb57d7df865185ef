/*
 * Defines attribute-certificate extensions as subclasses of TElACExtension. Some set their OID and
 * criticality in the constructor, others wrap a PKIX extension object in FPKIXExtension, and one
 * builds its own encoded value. The constructors set the shared base-class state in FCritical,
 * FOID and FPKIXExtension.
 */
using SBX509Ext;
using SBAttrCert;

namespace SBAttrCert
{
    public class TElACAuditIdentityExtension : TElACExtension
    {
        public TElACAuditIdentityExtension() : base()
        {
            // Audit identity is always marked critical, and its OID comes from the shared global
            // constant.
            base.FCritical = true;
            base.FOID = SBAttrCert.__Global.SB_OID_AC_AUDIT_IDENTITY;
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }

    public class TElACAuthorityKeyIdentifierExtension : TElACExtension
    {
        public TElACAuthorityKeyIdentifierExtension() : base()
        {
            // The wrapped PKIX key-identifier object is stored in the base-class field, and the
            // next two classes follow the same pattern with their own PKIX types.
            FPKIXExtension = new TElAuthorityKeyIdentifierExtension();
        }

        public override void Destroy()
        {
            base.Destroy();
        }
        
    }

    public class TElACAuthorityInformationAccessExtension : TElACExtension
    {
        public TElACAuthorityInformationAccessExtension() : base()
        {
            FPKIXExtension = new TElAuthorityInformationAccessExtension();
        }

        public override void Destroy()
        {
            base.Destroy();
        }

    }

    public class TElACCRLDistributionPointsExtension : TElACExtension
    {
        public TElACCRLDistributionPointsExtension() : base()
        {
            FPKIXExtension = new TElCRLDistributionPointsExtension();
        }

        public override void Destroy()
        {
            base.Destroy();
        }

    }

    public class TElNoRevocationExtension : TElACExtension
    {
        /// <summary>
        /// Returns the extension value as the encoding of an ASN.1 NULL, which is tag 5 with empty
        /// content.
        /// </summary>
        protected internal override byte[] GetValue()
        {
            SBASN1Tree.TElASN1SimpleTag tag = SBASN1Tree.TElASN1SimpleTag.CreateInstance();
            try
            {
                tag.TagId = 5;
                tag.Content = SBUtils.__Global.EmptyArray();
                int index = 0;
                byte[] buff = default(byte[]);
                tag.SaveToBuffer(ref buff, ref index);
                SBUtils.__Global.SetLength(ref buff, index);
                tag.SaveToBuffer(ref buff, ref index);
                SBUtils.__Global.SetLength(ref buff, index);
                return buff;
            }
            finally
            {
                // FreeAndNil takes a ref object, so the tag goes through an object variable and is
                // copied back, ending as null.
                object tagObject = tag;
                SBUtils.__Global.FreeAndNil(ref tagObject);
                tag = (SBASN1Tree.TElASN1SimpleTag)tagObject;
            }
        }

        public TElNoRevocationExtension() : base()
        {
            // Unlike audit identity, this extension is marked non-critical.
            base.FCritical = false;
            base.FOID = SBAttrCert.__Global.SB_OID_AC_NO_REV_AVAIL;
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
