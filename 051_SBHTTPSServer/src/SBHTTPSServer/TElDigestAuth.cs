using SBHTTPSCommon;
#if !CLR17
using System.Runtime.CompilerServices;
#endif
using SBUtils;
using SBHashFunction;
using SBStrUtils;

namespace SBHTTPSServer
{
	internal class TElDigestAuth : SBUtils.TSBDisposableBase
	{
		protected internal string FUserName;
		protected internal string FPassword;
		protected internal string FResponse;
		protected internal string FNonce;
		protected internal string FOpaque;
		protected internal string FcNonce;
		protected internal string FcNonceCount;
		protected internal string FRealm;
		protected internal string FRequestMethod;
		protected internal string FRequestURI;
		protected internal string FQop;

		public static string CalcHA1(string Username, string Realm, string Password)
		{
			SBHashFunction.TElHashFunction HashFunc = new SBHashFunction.TElHashFunction(28930 /* hfMD5 */, (SBCryptoProv.TElCustomCryptoProvider)null);

			try
            {
				HashFunc.Reset();
				string HashInput = Username + ":" + Realm + ":" + Password;
				HashFunc.Update(SBUtils.__Global.BytesOfString(HashInput));
				byte[] Result = HashFunc.Finish();
				return SBUtils.__Global.BinaryToString(Result);
			}
			finally
            {
                object FuncObj = HashFunc; SBUtils.__Global.FreeAndNil(ref FuncObj); HashFunc = (SBHashFunction.TElHashFunction)FuncObj;
            }
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FUserName);
			SBUtils.__Global.ReleaseString(ref FPassword);
			SBUtils.__Global.ReleaseString(ref FResponse);
			SBUtils.__Global.ReleaseString(ref FNonce);
			SBUtils.__Global.ReleaseString(ref FOpaque);
			SBUtils.__Global.ReleaseString(ref FcNonce);
			SBUtils.__Global.ReleaseString(ref FcNonceCount);
			SBUtils.__Global.ReleaseString(ref FRealm);
			SBUtils.__Global.ReleaseString(ref FRequestMethod);
            SBUtils.__Global.ReleaseString(ref FRequestURI);
            SBUtils.__Global.ReleaseString(ref FQop);
            base.Destroy();
		}
		
		public void Init(string UserParams)
		{
			int i;
			int StartPos;
			string CurParam = null;
			StartPos = 0;
			int ParamsLen;
			string ParamName;
			if (UserParams != null)
				ParamsLen = UserParams.Length;
			else
				ParamsLen = 0;
			int LastIndex;
			LastIndex = ParamsLen + 0;
			for (i = 1; i <= LastIndex; i++)
            {
				int CurLen;
				string ParamValue;
				if (UserParams != null)
					CurLen = UserParams.Length;
				else
					CurLen = 0;
				if (i == CurLen + 0 || UserParams[i]  == ',')
                {
					CurParam = SBStrUtils.__Global.StringSubstring(UserParams, StartPos, i - StartPos);
					SBStrUtils.__Global.StringSplitPV(CurParam, out ParamName, out ParamValue, '=');
					ParamValue = SBStrUtils.__Global.StringTrim(ParamValue);
					int ValueLen;
					if (ParamValue != null)
						ValueLen = ParamValue.Length;
					else
						ValueLen = 0;
					bool IsQuoted;
					if (ValueLen >= 3 && ParamValue[0] == '"')
                    {
						int QuotedLen;
                        string QuotedValue;
                        if (ParamValue != null)
                            QuotedLen = ParamValue.Length;
                        else
                            QuotedLen = 0;
                        QuotedValue = ParamValue;
						IsQuoted = QuotedValue[QuotedLen - 1] == '"';
                    }
					else
					    IsQuoted = false;
                    if (IsQuoted)
					{
						ParamValue = SBStrUtils.__Global.StringSubstring(ParamValue, 1, ParamValue.Length - 2);
					}
					ParamName = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringToUpper(ParamName));
					if (ParamName == "USERNAME") FUserName = ParamValue;
					else
					if (ParamName == "RESPONSE") FResponse = ParamValue;
					else
					if (ParamName == "NONCE") FNonce = ParamValue;
					else
					if (ParamName == "OPAQUE") FOpaque = ParamValue;
					else
					if (ParamName == "CNONCE") FcNonce = ParamValue;
					else
					if (ParamName == "NC") FcNonceCount = ParamValue;
					else
					if (ParamName == "URI") FRequestURI = ParamValue;
					else
					if (ParamName == "QOP") FQop = ParamValue;
					else
					if (ParamName == "REALM") FRealm = ParamValue;
					StartPos = i + 1;
                }
            }
			SBUtils.__Global.ReleaseString(ref CurParam);
		}
		
		public string CalcHash(string A1)
		{
			TElHashFunction HashFunc;
			string Result;
			string StrToHash = null;
			string PaddedNC = null;
            string TmpQoP = null;
            HashFunc = new TElHashFunction(28930 /* hfMD5 */, (SBCryptoProv.TElCustomCryptoProvider)null);
			try {
                int A1Len;
				if (A1 != null)
					A1Len = A1.Length;
				else
					A1Len = 0;
                if (A1Len == 0)
				{
                    A1 = CalcHA1(UserName, FRealm, Password);
				}
				A1 = SBUtils.__Global.LowerCase(A1);
				HashFunc.Reset();
                StrToHash = FRequestMethod + ":" + FRequestURI;
				HashFunc.Update(SBUtils.__Global.BytesOfString(StrToHash));
                string A2 = SBUtils.__Global.LowerCase(SBUtils.__Global.BinaryToString(HashFunc.Finish()));
                HashFunc.Reset();
                StrToHash = ":";
                HashFunc.Update(SBUtils.__Global.BytesOfString(A1));
                HashFunc.Update(SBUtils.__Global.BytesOfString(StrToHash));
                HashFunc.Update(SBUtils.__Global.BytesOfString(FNonce));
                HashFunc.Update(SBUtils.__Global.BytesOfString(StrToHash));
                if (!SBStrUtils.__Global.StringIsEmpty(FQop))
				{
                    TmpQoP = FcNonceCount;
					int NCLen;
					if (TmpQoP != null)
						NCLen = TmpQoP.Length;
					else
						NCLen = 0;
					PaddedNC = SBStrUtils.__Global.PrefixString(TmpQoP, 8 - NCLen, '0');
                    HashFunc.Update(SBUtils.__Global.BytesOfString(PaddedNC));
                    HashFunc.Update(SBUtils.__Global.BytesOfString(StrToHash));
                    HashFunc.Update(SBUtils.__Global.BytesOfString(FcNonce));
                    HashFunc.Update(SBUtils.__Global.BytesOfString(StrToHash));
                    HashFunc.Update(SBUtils.__Global.BytesOfString(FQop));
                    HashFunc.Update(SBUtils.__Global.BytesOfString(StrToHash));
				}
				HashFunc.Update(SBUtils.__Global.BytesOfString(A2));
				Result = SBUtils.__Global.LowerCase(SBUtils.__Global.BinaryToString(HashFunc.Finish()));
                SBUtils.__Global.ReleaseString(ref StrToHash);
                SBUtils.__Global.ReleaseString(ref PaddedNC);
                SBUtils.__Global.ReleaseString(ref TmpQoP);
                SBUtils.__Global.ReleaseString(ref A1);
                SBUtils.__Global.ReleaseString(ref A2);
            }
            finally
            {
				object FuncObj = HashFunc; SBUtils.__Global.FreeAndNil(ref FuncObj); HashFunc = (TElHashFunction)FuncObj;
            }
			return Result;
		}

		public string Nonce 
		{
			get { return FNonce; }
			set { FNonce = value; }
		}
		
		public string Password 
		{
			get { return FPassword; }
			set { FPassword = value; } 
		}
		
		public string RequestMethod 
		{
			get { return FRequestMethod; }
			set { FRequestMethod = value; }
		}
		
		public string RequestURI 
		{
			get { return FRequestURI; }
			set { FRequestURI = value; }
		}
		
		public string Response 
		{
			get { return FResponse; }
			set { FResponse = value; }
		}

		public string UserName 
		{
			get { return FUserName; }
			set { FUserName = value; }
		}
	}
}
