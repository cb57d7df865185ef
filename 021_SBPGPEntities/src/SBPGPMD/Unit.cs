/*
 * Hashes data for PGP by first mapping each PGP algorithm number through
 * TranslateMDAlgorithmFromPGP, then using TElHashFunction. MDHash runs MDInitialize, one Update
 * and MDFinalize in that order.
 */
namespace SBPGPMD
{
    public class __Global 
    {
        public static int MDGetDigestSize(int Algorithm) 
        {
            // GetDigestSizeBits returns bits, so shifting right by 3 gives bytes: 256 bits becomes
            // 32.
            return SBHashFunction.TElHashFunction.GetDigestSizeBits(SBPGPUtils.__Global.TranslateMDAlgorithmFromPGP(Algorithm), (SBCryptoProv.TElCustomCryptoProvider)null) >> 3;
        }

        public static void MDInitialize(ref SBHashFunction.TElHashFunction HashFunction, int Algorithm) 
        {
            HashFunction = new SBHashFunction.TElHashFunction(SBPGPUtils.__Global.TranslateMDAlgorithmFromPGP(Algorithm), (SBCryptoProv.TElCustomCryptoProvider)null);
        }

        public static byte[] MDHash(int Algorithm, byte[] Data, int Size) 
        {
            SBHashFunction.TElHashFunction HashFunction = null;
            SBPGPMD.__Global.MDInitialize(ref  HashFunction, Algorithm);
            // Only the first Size bytes of Data, starting at offset 0, are hashed.
            HashFunction.Update(Data, 0, Size);
            return SBPGPMD.__Global.MDFinalize(ref  HashFunction);
        }

        public static byte[] MDFinalize(ref SBHashFunction.TElHashFunction HashFunction) 
        {
            byte[] result = HashFunction.Finish();
            // FreeAndNil takes an object by ref, so the hasher goes through an object temporary
            // and is cast back into the caller's variable.
            object tempRef_HashFunction = HashFunction;
            SBUtils.__Global.FreeAndNil(ref  tempRef_HashFunction);
            HashFunction = (SBHashFunction.TElHashFunction)tempRef_HashFunction;
            return result;
        }
    }

    public class Unit : __Global
    {
    }
}
