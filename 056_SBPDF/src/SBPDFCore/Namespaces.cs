// Units that the PDF files import and that hold nothing these files use (or that are not in the
// build yet); declaring them lets the imports stand.
namespace SBByteSet { }
namespace SBDeclarations { }
namespace SBPDFConsts { }
namespace SBPDFDefinitions { }
namespace SBPDFExtDefinitions { }
namespace SBPDFStrUtils { }
namespace SBTypedef { }
namespace SBUtilStreams { }
namespace SBRTL { }
namespace SBCrypto { }
namespace SBASN1Tree { }
namespace SBPKCS11 { }
namespace SBX509 { }
namespace SBPDFConstants { }
namespace SBPDFDecode { }
namespace SBPDFStore { }
namespace SBGraphic { }
namespace SBFiles { }
namespace SBSecureMem { }
namespace SBProgress { }
namespace SBMessageDigest { }
namespace SBConvert { }
namespace SBECC { }
namespace SBTimestampMessages { }
namespace SBMIME { }
