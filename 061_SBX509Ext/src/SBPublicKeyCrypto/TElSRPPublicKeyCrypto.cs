using System;
using SBUtils;
using SBMath;
using SBHashFunction;
using SBConstants;
using SBCryptoProv;
using System.Runtime.InteropServices;
using SBSRP;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Implements SecureBlackbox SRP algorithm implementation. SRP is quite special public key algorithm
	/// it's intended use is connected with keyt agreement. It can't do the data encryption or signing.
	/// </summary>
	public partial class TElSRPPublicKeyCrypto : TElPublicKeyCrypto
	{

        /// <summary>
        /// SRP only agrees keys, so encryption and signing are both reported as unsupported.
        /// </summary>
        protected internal override bool GetSupportsEncryption()
		{
			return false;
		}

        protected internal override bool GetSupportsSigning()
		{
			return false;
		}

        protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			// While FBusy is set the new material is silently ignored; otherwise anything but
			// TElSRPKeyMaterial is rejected.
			if (!FBusy)
			{
				if (!(Material is TElSRPKeyMaterial))
					throw new EElPublicKeyCryptoError("Bad key material");
				FKeyMaterial = Material;
			}
		}
		/// <summary>
		/// Create an instance of TElSRPPublicKeyCrypto with the specified cryptoprovider.
		///  </summary>
		
		public TElSRPPublicKeyCrypto() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		public TElSRPPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}
		/// <summary>
		/// Create an instance of TElSRPPublicKeyCrypto with the specific related to the specified OID algorithm.
		///  </summary>
        
		public TElSRPPublicKeyCrypto(byte[] OID, [Optional] TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
		{
		}
		/// <summary>
		/// Create an instance of TElSRPPublicKeyCrypto with the specific related to the specified algorithm.
		///  </summary>
		
		public TElSRPPublicKeyCrypto(int Alg, [Optional] TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider)
		{
		}

		/// <summary>
		/// Call this method on server after it have received client parameter A to generate key.
		/// </summary>
		/// <param name="Buffer">Client parameter A.</param>
		/// <param name="Index">Starting index of the A value.</param>
		/// <param name="Len">Length of A data.</param>
		/// <param name="Master">Generated master key. Should be passed later as Key parameter to DecryptBuffer method.</param>
        
		public void GetServerKey(byte[] Buffer, int Index, int Len, ref byte[] Master)
		{
			byte[] Source = default(byte[]);
			TElSRPKeyMaterial SRPMaterial;
			TLInt TempA;
			int i;
			// Copies A out of the caller's buffer first, so Index and Len must lie inside Buffer.
			SBUtils.__Global.SetLength(ref Source, Len);
			SRPMaterial = FKeyMaterial as TElSRPKeyMaterial;
			SBUtils.__Global.Move(Buffer, Index, Source, 0, Len);
			// A is loaded into the context's big integer before SrpGetServerKey reads it, so this
			// order must be kept.
			TempA = SRPMaterial.FSRPContext.A;
			SBMath.__Global.LInit(ref TempA, SBUtils.__Global.BinaryToString(Source));
			SBSRP.__Global.SrpGetServerKey(ref SRPMaterial.FSRPContext);
			// Len is reused for the length of the shared secret S, and Master is resized to match,
			// for example 128 bytes for a 1024-bit S.
			i = SRPMaterial.S != null ? SRPMaterial.S.Length : 0;
			Len = i;
			SBUtils.__Global.SetLength(ref Master, Len);
			SBUtils.__Global.Move(SRPMaterial.GetS(), 0, Master, 0, Len);
		}

		/// <summary>
		/// Call this method on client before calling encrypt method to get the key.
		/// </summary>
		/// <param name="UserName"></param>
		/// <param name="UserPassword"></param>
		/// <param name="A">Client's SRP parameter A that should be passed to GetServerKey on the server.</param>
		
		public void GetClientKeyParam(string UserName, string UserPassword, ref byte[] A)
		{
			int Len;
			TElSRPKeyMaterial SRPMaterial;
			SRPMaterial = FKeyMaterial as TElSRPKeyMaterial;
			// SrpGetA has to fill the context before SrpGetClientKey derives the client key from
			// it.
			SBSRP.__Global.SrpGetA(UserName, UserPassword, ref SRPMaterial.FSRPContext);
			SBSRP.__Global.SrpGetClientKey(ref SRPMaterial.FSRPContext);
			// A null A yields an empty output array rather than an exception.
			Len = SRPMaterial.A != null ? SRPMaterial.A.Length : 0;
			SBUtils.__Global.SetLength(ref A, Len);
			SBUtils.__Global.Move(SRPMaterial.A, 0, A, 0, Len);
		}



		/// <exclude />
		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <exclude />
		new protected internal static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}
		/// <exclude />
		new protected internal static string GetName()
		{
			return MetaClass.instance.GetName();
		}
		/// <exclude />
		new protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		/// <exclude />
		new protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
        /// <exclude />
        public new  partial class MetaClass : TElPublicKeyCrypto.MetaClass
        {
            internal static readonly MetaClass instance;

            protected internal MetaClass() : base()
            {
            }
            
            /// <exclude />
            public static MetaClass Instance {
                get {
                    return instance;
                }
            }

            static MetaClass()
            {
                instance = new MetaClass();
            }
            
            /// <exclude />
            public override Type ActualType
            {
                get
                {
                    return typeof(TElSRPPublicKeyCrypto);
                }
            }
            /// <exclude />
            public override object @new()
            {
                return new TElSRPPublicKeyCrypto();
            }
            /// <exclude />
            public override object @new(int Alg, [Optional] TElCustomCryptoProvider CryptoProvider)
            {
                return new TElSRPPublicKeyCrypto(Alg, CryptoProvider);
            }
            /// <exclude />
            public override object @new(byte[] OID, [Optional] TElCustomCryptoProvider CryptoProvider)
            {
                return new TElSRPPublicKeyCrypto(OID, CryptoProvider);
            }
            /// <exclude />
            public override object @new(TElCustomCryptoProvider CryptoProvider)
            {
                return new TElSRPPublicKeyCrypto(CryptoProvider);
            }
            /// <exclude />
            protected internal override string GetDescription()
            {
                return "Implements base SRP key exchange functionality";
            }
            /// <exclude />
            protected internal override string GetName()
            {
                return "SRP";
            }
            /// <exclude />
            protected internal override bool IsAlgorithmSupported(byte[] OID)
            {
                return false;
            }
            /// <exclude />
            protected internal override bool IsAlgorithmSupported(int Alg)
            {
                // Selects this class only by algorithm ID 29704; lookup by OID always fails.
                return Alg == 29704;
            }
        }

    
	
	}
	
}
