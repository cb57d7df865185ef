using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvDefault;
using SBCustomCrypto;
using SBSymmetricCrypto;
using SBCryptoProvUtils;

namespace SBSymmetricCrypto {
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElSymmetricCryptoFactory  {
		// *** Runtime fields ***
		private TElCustomCryptoProvider FCryptoProvider;
		// *** Constructor ***
		public TElSymmetricCryptoFactory() 
		{
		}
		// *** Methods ***
		public TElSymmetricCrypto CreateInstance(byte[] OID, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault) {
			// Each method in this class picks its provider the same way: the assigned
			// CryptoProvider if set, otherwise the library default.
			TElCustomCryptoProvider F;
			if (FCryptoProvider != null)
				F = FCryptoProvider;
			else
				F = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			// Returns null instead of throwing when the provider does not support the OID in the
			// requested mode. The instance is built with the assigned provider, or none.
			if (F.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(Mode)))
				return new TElSymmetricCrypto(OID, Mode, FCryptoProvider);
			else
				return null;
		}

		/// <summary>
		/// Works like the OID overload, with the algorithm given as an integer id. The support
		/// check uses the resolved provider F, but the new instance receives FCryptoProvider, which
		/// may be null.
		/// </summary>
		public TElSymmetricCrypto CreateInstance(int Alg, TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault) {
			TElCustomCryptoProvider F;
			if (FCryptoProvider != null)
				F = FCryptoProvider;
			else
				F = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			if (F.IsAlgorithmSupported(Alg, __Global.ConvertSymmetricCryptoMode(Mode)))
				return new TElSymmetricCrypto(Alg, Mode, FCryptoProvider);
			else
				return null;
		}
		public bool IsAlgorithmSupported(byte[] OID) {
			TElCustomCryptoProvider F;
			if (FCryptoProvider != null)
				F = FCryptoProvider;
			else
				F = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			// Passes 0 as the mode instead of a converted TSBSymmetricCryptoMode, so the answer
			// can differ from whether CreateInstance succeeds for a given mode.
			return F.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
		}

		public bool IsAlgorithmSupported(int Alg) {
			TElCustomCryptoProvider F;
			if (FCryptoProvider != null)
				F = FCryptoProvider;
			else
				F = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			return F.IsAlgorithmSupported(Alg, 0);
		}

		public bool GetDefaultKeyAndBlockLengths(int Alg, ref int KeyLen, ref int BlockLen) {
			TElCustomCryptoProvider F;
			if (FCryptoProvider != null)
				F = FCryptoProvider;
			else
				F = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			// Both lengths come from provider properties through GetIntegerPropFromBuffer, with 0
			// as its second argument.
			KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(F.GetAlgorithmProperty(Alg, 
				0, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(F.GetAlgorithmProperty(Alg, 
				0, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			// Returns true in every case, so the caller learns nothing about support from this
			// value.
			return true;
		}

		public bool GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
			TElCustomCryptoProvider F;
			if (FCryptoProvider != null)
				F = FCryptoProvider;
			else
				F = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			// Same lookup as the integer overload, keyed by OID with an empty parameter buffer and
			// mode 0.
			KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(F.GetAlgorithmProperty(
				OID, SBUtils.__Global.EmptyBuffer, 0, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(F.GetAlgorithmProperty(
				OID, SBUtils.__Global.EmptyBuffer, 0, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			return true;
		}
		/// <summary>
		/// Setting null makes every later call fall back to the default provider for checks and
		/// lengths. Created instances receive this value as it is.
		/// </summary>
		public TElCustomCryptoProvider CryptoProvider {
			get 
			{
				return FCryptoProvider;
			}
			set 
			{
				FCryptoProvider = value;
			}
		}
    }
}
