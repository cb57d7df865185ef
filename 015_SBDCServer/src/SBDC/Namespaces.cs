// Units that the DC server files import and that hold nothing these files use; declaring them
// lets the imports stand.
namespace SBNCSocket { }
namespace SBPKCS7Defs { }
namespace SBAuthenticatorDefs { }
namespace SBSecureTransport { }
namespace SBDCTypes { }
namespace SBBinaryTreeUtils { }
namespace SBTSP { }
