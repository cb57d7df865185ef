/*
 * A thin subclass of TElSymmetricCrypto that adds no cipher logic of its own; every constructor
 * passes its arguments to the base. The parameterless and mode-only constructors supply algorithm
 * ID 28689, while the ID and OID forms take whatever the caller passes. The nested MetaClass
 * singleton creates instances through each constructor form and is what GetMetaClass returns.
 */
using System;
using SBAES;
using SBDES;
using SBSHA2;
using SBRandom;
using SBCryptoProv;
using SBASN1;
using SBUtils;
using SBConstants;
using SBMath;
using SBStrUtils;
using SBBlowfish;
using SBRC2;
using SBTwofish;
using SBHashFunction;
using SBRSA;
using SBRC4;
using SBSRP;

namespace SBSymmetricCrypto
{
	public class TElTwofishSymmetricCrypto : TElSymmetricCrypto
	{
		public TElTwofishSymmetricCrypto() :
			base(28689, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		public TElTwofishSymmetricCrypto(int AlgID,
			TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null) :
			base(AlgID, Mode, CryptoProvider)
		{
		}
		
		public TElTwofishSymmetricCrypto(byte[] AlgOID,
			TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null) :
			base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		public TElTwofishSymmetricCrypto(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
			TElCustomCryptoProvider CryptoProvider = null) :
			base(Mode, CryptoProvider)
		{
			// The base constructor used here takes no ID, so the same default ID as the
			// parameterless constructor is assigned afterwards.
			FAlgID = 28689;
		}

        public class MetaClass : TElSymmetricCrypto.MetaClass
        {
            internal static readonly TElTwofishSymmetricCrypto.MetaClass instance;
            protected internal MetaClass() { }
            public static MetaClass Instance { get { return TElTwofishSymmetricCrypto.MetaClass.instance; } }
            static MetaClass() { instance = new MetaClass(); }
            public override Type ActualType { get { return typeof(TElTwofishSymmetricCrypto); } }
            
            public override object @new(TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault,
    			TElCustomCryptoProvider CryptoProvider = null) 
    		{
    			return new TElTwofishSymmetricCrypto(Mode, CryptoProvider);   
    		}
            
            public override object @new(byte[] AlgOID,
    			TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null)
    		{
    			return new TElTwofishSymmetricCrypto(AlgOID, Mode, CryptoProvider);     
    		}
            
            public override object @new(int AlgID,
				TSBSymmetricCryptoMode Mode = TSBSymmetricCryptoMode.cmDefault, TElCustomCryptoProvider CryptoProvider = null)
    		{
    			return new TElTwofishSymmetricCrypto(AlgID, Mode, CryptoProvider);    
    		}

            public override object @new()
            {
                return new TElTwofishSymmetricCrypto();
            }
        }
        public override TElSymmetricCrypto.MetaClass GetMetaClass() { return TElTwofishSymmetricCrypto.MetaClass.instance; }
	}
}
