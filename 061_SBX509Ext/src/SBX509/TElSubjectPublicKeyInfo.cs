/*
 * Holds a subject public key's algorithm number, encryption parameters and raw bytes, all exposed
 * as read-only properties. Code in the same assembly fills the internal fields directly.
 */
using SBStrUtils;
using SBUtils;
using SBConstants;
using SBTypes;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBStringList;
using SBRC4;
using SBMath;
using SBPublicKeyCrypto;
using SBCertValidator;
using SBCRL;
using SBHashFunction;
using SBCryptoProv;
using SBRandom;
using SBMessages;
using SBCustomCertStorage;

namespace SBX509
{
	/// <summary>
	/// The class implements TElSubjectPublicKeyInfo
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	public class TElSubjectPublicKeyInfo 
	{
		internal TElEncryptionParameters FEncryptionParameters;

		internal int FPublicKeyAlgorithm;

		internal byte[] FRawData;



		public TElSubjectPublicKeyInfo()
		{
			FEncryptionParameters = null;
		}
		
		/// <summary>
		/// Frees only the encryption parameters and sets them to null; FPublicKeyAlgorithm and
		/// FRawData keep their values.
		/// </summary>
		public void Clear()
		{
			if (FEncryptionParameters != null)
			{
				// An object local is used because FreeAndNil takes a ref object; the cast then
				// writes its result back into the typed field.
				object t1 = FEncryptionParameters;
				SBUtils.__Global.FreeAndNil(ref t1);
				FEncryptionParameters = (t1 as TElEncryptionParameters);
			}
		}
		
		public int PublicKeyAlgorithm
		{
			get {return FPublicKeyAlgorithm;}
		}
		
		public TElEncryptionParameters EncryptionParameters
		{
			get {return FEncryptionParameters;}
		}
		
		public byte[] RawData
		{
			get {return FRawData;}
		}
	}
}
