using SBPublicKeyCrypto;
using SBUtils;
using SBConstants;
using SBXMLCore;
using SBRSA;
using SBXMLUtils;

namespace SBXMLSec
{
}
