/*
 * Base type for key parameter sets. It holds the algorithm code shared by every subtype, makes
 * each subtype parse its public key from an ASN.1 tag, and lets subtypes extend Assign.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;
using SBConstants;
using SBStrUtils;
using SBSocket;
using SBASN1Tree;
using SBASN1;
using SBStreams;
using SBX509Ext;
using SBRC2;
using SBCryptoProv;

namespace SBX509
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElEncryptionParameters
	{
		protected internal int FAlgorithm;
		protected internal abstract void LoadPublicKey(TElASN1ConstrainedTag Tag);

		/// <summary>
		/// Overrides call this first to copy the algorithm and then copy their own fields; a null
		/// Source throws here.
		/// </summary>
		public virtual void Assign(TElEncryptionParameters Source)
		{
			this.FAlgorithm = Source.FAlgorithm;
		}

        public TElEncryptionParameters() : base()
        {
        }
        
        /// <summary>
        /// Returns encryption mechanism associated with the key.
        /// </summary>
        public int Algorithm
        {
            get
            {
    
                return this.FAlgorithm;
    
            }
        }
		
	}
}
