/*
 * Certificate list whose entries are created as TElXMLCertifiedRole objects, through the
 * overridden factory that AddCertificate calls.
 */
using SBXMLDefs;
using SBXMLCore;
using SBXMLSec;
using SBX509;
using SBPKCS7;
using SBSharedResource;
using SBUtils;

namespace SBXMLAdES
{
    public class TElXMLCertifiedRolesList : TElXMLEncapsulatedX509Certificates
    {

        protected override TElXMLEncapsulatedPKIData CreatePKIData(short AXAdESVersion)
        {
            return new TElXMLCertifiedRole(AXAdESVersion);
        }
    }
}
