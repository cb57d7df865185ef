/*
 * Generates a new Diffie-Hellman key of the requested bit length in the provider key FKey, after
 * Reset returns the key and store formats to raw.
 */
using System;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBUtils;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBPublicKeyCrypto
{
	using System;
	using SBCryptoProv;
    using SBUtils;

    public partial class TElDHKeyMaterial
    {
        /// <summary>
        /// Reinitializes with fresh key.
        /// </summary>
        protected internal override void InternalGenerate(int Bits)
        {
			SBUtils.TSBProgressFunc Progress;
			if (FWorkingThread != null)
				Progress = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
			else
				Progress = null;

            // Formats are reset before generation so that the new key is described as raw.
            this.Reset();

            FKey.Generate(Bits, null, null, null);
        }
    }
}
