/*
 * Message texts for the asynchronous public-key computations, plus one process-wide
 * TElPublicKeyAsyncCalculator. GetGlobalAsyncCalculator creates that calculator on first use and
 * hands back the same object on every later call.
 */
using SBConstants;
using SBPublicKeyCrypto;
using SBRSA;
using SBUtils;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBPKIAsync
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global
	{
		internal const string SNotAnElgamalSigningToken = "Not an Elgamal signing token";
		internal const string SNotADSASigningToken = "Not a DSA signing token";
		internal const string SNotAPrimeGenerationToken = "Not a prime generation token";
		internal const string SNotAnElgamalEncryptionToken = "Not an Elgamal encryption token";
		internal const string SNotAnRSAGenerationToken = "Not an RSA generation token";
		internal const string SNotADSAGenerationToken = "Not a DSA generation token";
		internal const string SNotAnElgamalGenerationToken = "Not an Elgamal generation token";
		internal const string SRSAGenerationFailed = "RSA generation failed";
		internal const string SRSAPrivateKeyDecodingFailed = "RSA private key decoding failed";
		internal const string SDSAGenerationFailed = "DSA generation failed";
		internal const string SElgamalGenerationFailed = "Elgamal generation failed";
		internal const string SComputationCanceled = "Public key computation canceled";
		/// <summary>
		/// Starts as null and is filled on demand by GetGlobalAsyncCalculator. Resetting it to null
		/// makes the next call build a new calculator.
		/// </summary>
		internal static TElPublicKeyAsyncCalculator GlobalAsyncCalc;

		private __Global()
		{
		}

		/// <summary>
		/// Creates the calculator only when the field is null; otherwise it returns the instance
		/// already stored.
		/// </summary>
		public static TElPublicKeyAsyncCalculator GetGlobalAsyncCalculator()
		{
			if (GlobalAsyncCalc == null)
			{
				GlobalAsyncCalc = new TElPublicKeyAsyncCalculator();
			}
			return GlobalAsyncCalc;
		}
	}
}
