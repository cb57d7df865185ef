using SBUtils;
using SBSymmetricCrypto;
using SBConstants;
using SBPDFCore;
using SBUtils;


namespace SBPDF
{
}
