using System.Text;
using SBChSConv;

namespace SBSSHCommon
{
	/// <summary>
	/// Helpers of the SSH units: text of the protocol's strings in the peer's charset.
	/// </summary>
	public static partial class __Global
	{
		/// <summary>
		/// Encodes S as UTF-8, in CustomEncoding, through the charset converter, or as ANSI bytes,
		/// in that order of choice.
		/// </summary>
		public static byte[] SSHEncodeString(string S, bool UseUTF8, Encoding CustomEncoding, TPlConverter FromLocal)
		{
			if (UseUTF8)
				return SBUtils.__Global.StrToUTF8(S);
			if (CustomEncoding != null)
				return CustomEncoding.GetBytes(S ?? "");
			if (FromLocal != null)
			{
				byte[] Res = null;
				FromLocal.Convert(Encoding.Unicode.GetBytes(S ?? ""), ref Res, 0);
				return Res;
			}
			return SBUtils.__Global.BytesOfString(S);
		}

		public static string SSHDecodeString(byte[] S, bool UseUTF8, Encoding CustomEncoding, TPlConverter ToLocal)
		{
			if (UseUTF8)
				return SBUtils.__Global.UTF8ToStr(S);
			if (CustomEncoding != null)
				return CustomEncoding.GetString(S ?? new byte[0]);
			if (ToLocal != null)
			{
				byte[] Res = null;
				ToLocal.Convert(S, ref Res, 0);
				return Encoding.Unicode.GetString(Res);
			}
			return SBUtils.__Global.StringOfBytes(S);
		}
	}
}
