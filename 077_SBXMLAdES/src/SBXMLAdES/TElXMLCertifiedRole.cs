/*
 * Holds one encapsulated PKI data entry whose XML element is named "CertifiedRole" unless another
 * name is given. Its metaclass lets shared code create instances by version and name without
 * knowing the concrete type. All behavior beyond naming and construction comes from
 * TElXMLEncapsulatedPKIData.
 */
using System;

using SBXMLDefs;
using SBXMLCore;
using SBXMLSec;
using SBX509;
using SBPKCS7;
using SBSharedResource;

namespace SBXMLAdES
{
    public class TElXMLCertifiedRole : TElXMLEncapsulatedPKIData
    {

        public TElXMLCertifiedRole(short AVersion) :
            this(AVersion, "CertifiedRole", false)
        {
        }

        public TElXMLCertifiedRole(short AVersion, string AName) :
            this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Both shorter constructors lead here and pass false for SupportedV141 when it is not
        /// given.
        /// </summary>
        public TElXMLCertifiedRole(short AVersion, string AName, bool SupportedV141) :
            base(AVersion, AName, SupportedV141)
        {
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLCertifiedRole.MetaClass.fInstance; }

        public new class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
        {
            internal static readonly TElXMLCertifiedRole.MetaClass fInstance;

            public MetaClass()
            {
            }

            public static TElXMLCertifiedRole.MetaClass Instance
            {
                get { return fInstance; }
            }

            public override Type ActualType { get { return typeof(TElXMLCertifiedRole); } }

            /// <summary>
            /// The static constructor builds the single instance once, before Instance or
            /// GetMetaClass can read it.
            /// </summary>
            static MetaClass()
            {
                fInstance = new TElXMLCertifiedRole.MetaClass();
            }

            public object @new(short AVersion)
            {
                return new TElXMLCertifiedRole(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLCertifiedRole(AVersion, AName);
            }

            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLCertifiedRole(AVersion, AName, SupportedV141);
            }
        }
    }
}
