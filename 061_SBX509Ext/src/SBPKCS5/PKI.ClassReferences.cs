// The class-reference objects of the descriptor classes: each descriptor's static constructor
// stores its single instance here; the descendants' descriptors take it as their class parent.

namespace SBPKCS5
{
	public partial class EElPKCS5Error
	{
		public partial class EElPKCS5ErrorClass
		{
			public static EElPKCS5ErrorClass Instance;
		}
	}
	public partial class EElPKCS5InternalError
	{
		public partial class EElPKCS5InternalErrorClass
		{
			public static EElPKCS5InternalErrorClass Instance;
		}
	}
	public partial class EElPKCS5InvalidParameterError
	{
		public partial class EElPKCS5InvalidParameterErrorClass
		{
			public static EElPKCS5InvalidParameterErrorClass Instance;
		}
	}
	public partial class EElPKCS5InvalidPasswordError
	{
		public partial class EElPKCS5InvalidPasswordErrorClass
		{
			public static EElPKCS5InvalidPasswordErrorClass Instance;
		}
	}
}

namespace SBPublicKeyCrypto
{
	public partial class TElPublicKeyMaterial
	{
		public partial class TElPublicKeyMaterialClass
		{
			public static TElPublicKeyMaterialClass Instance;
		}
	}
	public partial class EElPublicKeyCryptoError
	{
		public partial class EElPublicKeyCryptoErrorClass
		{
			public static EElPublicKeyCryptoErrorClass Instance;
		}
	}
	public partial class TElPublicKeyCrypto
	{
		public partial class TElPublicKeyCryptoClass
		{
			public static TElPublicKeyCryptoClass Instance;
		}
	}
	public partial class TElRSAKeyMaterial
	{
		public partial class TElRSAKeyMaterialClass
		{
			public static TElRSAKeyMaterialClass Instance;
		}
	}
	public partial class TElRSAPublicKeyCrypto
	{
		public partial class TElRSAPublicKeyCryptoClass
		{
			public static TElRSAPublicKeyCryptoClass Instance;
		}
	}
	public partial class TElDSAKeyMaterial
	{
		public partial class TElDSAKeyMaterialClass
		{
			public static TElDSAKeyMaterialClass Instance;
		}
	}
	public partial class TElDSAPublicKeyCrypto
	{
		public partial class TElDSAPublicKeyCryptoClass
		{
			public static TElDSAPublicKeyCryptoClass Instance;
		}
	}
	public partial class TElPublicKeyCryptoFactory
	{
		public partial class TElPublicKeyCryptoFactoryClass
		{
			public static TElPublicKeyCryptoFactoryClass Instance;
		}
	}
}

namespace SBOCSPCommon
{
	public partial class EOCSPParseError
	{
		public partial class EOCSPParseErrorClass
		{
			public static EOCSPParseErrorClass Instance;
		}
	}
	public partial class TElOCSPClass
	{
		public partial class TElOCSPClassClass
		{
			public static TElOCSPClassClass Instance;
		}
	}
	public partial class EElOCSPError
	{
		public partial class EElOCSPErrorClass
		{
			public static EElOCSPErrorClass Instance;
		}
	}
}

namespace SBOCSPClient
{
	public partial class TElOCSPClient
	{
		public partial class TElOCSPClientClass
		{
			public static TElOCSPClientClass Instance;
		}
	}
	public partial class TElFileOCSPClient
	{
		public partial class TElFileOCSPClientClass
		{
			public static TElFileOCSPClientClass Instance;
		}
	}
}

namespace SBOCSPServer
{
	public partial class TElOCSPServer
	{
		public partial class TElOCSPServerClass
		{
			public static TElOCSPServerClass Instance;
		}
	}
}

namespace SBTSPServer
{
	public partial class TElServerTSPInfo
	{
		public partial class TElServerTSPInfoClass
		{
			public static TElServerTSPInfoClass Instance;
		}
	}
	public partial class TElCustomTSPServer
	{
		public partial class TElCustomTSPServerClass
		{
			public static TElCustomTSPServerClass Instance;
		}
	}
	public partial class TElFileTSPServer
	{
		public partial class TElFileTSPServerClass
		{
			public static TElFileTSPServerClass Instance;
		}
	}
}

namespace SBSMIMESignatures
{
	public partial class TElSMIMEMessageSigner
	{
		public partial class TElSMIMEMessageSignerClass
		{
			public static TElSMIMEMessageSignerClass Instance;
		}
	}
	public partial class TElSMIMEMessageVerifier
	{
		public partial class TElSMIMEMessageVerifierClass
		{
			public static TElSMIMEMessageVerifierClass Instance;
		}
	}
}
