// The class-reference objects of the descriptor classes: each descriptor's static constructor
// stores its single instance here; the descendants' descriptors take it as their class parent.

namespace SBPKCS5
{
	public partial class EElPKCS5Error
	{
		public partial class dp
		{
			public static dp jl;
		}
	}
	public partial class EElPKCS5InternalError
	{
		public partial class dq
		{
			public static dq jm;
		}
	}
	public partial class EElPKCS5InvalidParameterError
	{
		public partial class dr
		{
			public static dr jn;
		}
	}
	public partial class EElPKCS5InvalidPasswordError
	{
		public partial class ds
		{
			public static ds jo;
		}
	}
}

namespace SBPublicKeyCrypto
{
	public partial class TElPublicKeyMaterial
	{
		public partial class dt
		{
			public static dt jp;
		}
	}
	public partial class EElPublicKeyCryptoError
	{
		public partial class du
		{
			public static du jq;
		}
	}
	public partial class TElPublicKeyCrypto
	{
		public partial class dv
		{
			public static dv jr;
		}
	}
	public partial class TElRSAKeyMaterial
	{
		public partial class dw
		{
			public static dw js;
		}
	}
	public partial class TElRSAPublicKeyCrypto
	{
		public partial class dx
		{
			public static dx jt;
		}
	}
	public partial class TElDSAKeyMaterial
	{
		public partial class dy
		{
			public static dy ju;
		}
	}
	public partial class TElDSAPublicKeyCrypto
	{
		public partial class dz
		{
			public static dz jv;
		}
	}
	public partial class TElPublicKeyCryptoFactory
	{
		public partial class ea
		{
			public static ea jw;
		}
	}
}

namespace SBOCSPCommon
{
	public partial class EOCSPParseError
	{
		public partial class eb
		{
			public static eb jx;
		}
	}
	public partial class TElOCSPClass
	{
		public partial class ec
		{
			public static ec jy;
		}
	}
	public partial class EElOCSPError
	{
		public partial class ed
		{
			public static ed jz;
		}
	}
}

namespace SBOCSPClient
{
	public partial class TElOCSPClient
	{
		public partial class ee
		{
			public static ee ka;
		}
	}
	public partial class TElFileOCSPClient
	{
		public partial class ef
		{
			public static ef kb;
		}
	}
}

namespace SBOCSPServer
{
	public partial class TElOCSPServer
	{
		public partial class eg
		{
			public static eg kc;
		}
	}
}

namespace SBTSPServer
{
	public partial class TElServerTSPInfo
	{
		public partial class eh
		{
			public static eh kd;
		}
	}
	public partial class TElCustomTSPServer
	{
		public partial class ei
		{
			public static ei ke;
		}
	}
	public partial class TElFileTSPServer
	{
		public partial class ej
		{
			public static ej kf;
		}
	}
}

namespace SBSMIMESignatures
{
	public partial class TElSMIMEMessageSigner
	{
		public partial class ek
		{
			public static ek kg;
		}
	}
	public partial class TElSMIMEMessageVerifier
	{
		public partial class el
		{
			public static el kh;
		}
	}
}
