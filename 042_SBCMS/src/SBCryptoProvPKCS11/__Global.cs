/*
 * Holds shared helpers for the PKCS#11 crypto provider. They are the names of the padding schemes,
 * a lazily created provider instance, and a routine that strips leading zero bytes from a
 * parameter.
 */
using System.Runtime.InteropServices;

using SBCryptoProv;
using SBPKCS11Common;
using SBCustomCertStorage;
using SBConstants;
using SBStrUtils;

#pragma warning disable IDE1006 // Naming Styles
namespace SBCryptoProvPKCS11
{
	[StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public sealed class __Global
	{
		#region Protected fields
		internal static readonly SBUtils.TBufferTypeConst SB_ALGSCHEME_PKCS1 = (SBUtils.TBufferTypeConst)"pkcs#1";
		internal static readonly SBUtils.TBufferTypeConst SB_ALGSCHEME_OAEP = (SBUtils.TBufferTypeConst)"oaep";
		internal static readonly SBUtils.TBufferTypeConst SB_ALGSCHEME_PSS = (SBUtils.TBufferTypeConst)"pss";
		#endregion


		#region Public methods

		internal static SBCryptoProv.TElCustomCryptoProvider PKCS11CryptoProv;
		/// <summary>
		/// The first call creates the provider and registers it as a global object, and later calls
		/// return that same instance.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider PKCS11CryptoProvider()
		{
			if (PKCS11CryptoProv == null)
			{
				PKCS11CryptoProv = new TElPKCS11CryptoProvider();
				SBUtils.__Global.RegisterGlobalObject(PKCS11CryptoProv);
			}
			return PKCS11CryptoProv;
		}



		/// <summary>
		/// Removes leading zero bytes but never returns an empty array: {0,0,5,1} becomes {5,1},
		/// while {0,0}, an empty array and null all become {0}.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			int i = 0;
			while (i < (((Par == null) ? 0 : Par.Length)) && (Par[i] == 0))
			{
				i++;
			}
			byte[] Result = SBUtils.__Global.Copy(Par, i, ((Par == null) ? 0 : Par.Length) - i);
			if (((Result == null) ? 0 : Result.Length) == 0)
			{
				SBUtils.__Global.SetLength(ref Result, 1);
				Result[0] = 0;
			}

			return (byte[])Result;
		}
		#endregion

		#region Constructors and destructors
		private __Global()
		{
		}
		#endregion
	}
}
