/*
 * Holds the to-be-signed fields of an X.509 certificate as internal fields. The constructor and
 * Clear both leave version 3 and no signature parameters.
 */
using System.Runtime.InteropServices;
using SBStringList;
namespace SBX509
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElTBSCertificate
	{
		internal byte FVersion;
		internal byte[] FSerialNumber;
		internal TElEncryptionParameters FSignature;
		internal TValidity Validity;
		internal TElStringList FIssuer;
		internal TElStringList FSubject;
		internal TElSubjectPublicKeyInfo FSubjectPublicKeyInfo;
		internal byte[] FIssuerUniqueID;
		internal byte[] FSubjectUniqueID;
		
		public TElTBSCertificate() : base()
		{
			FIssuer = new TElStringList();
			FSubject = new TElStringList();
			FSubjectPublicKeyInfo = new TElSubjectPublicKeyInfo();
			FSignature = null;
			FVersion = 3;
		}
		
		/// <summary>
		/// Lists and key info are emptied in place, so existing references to them stay valid;
		/// FSignature is freed and nulled, and Validity is left unchanged.
		/// </summary>
		public void Clear()
		{
			FIssuer.Clear();
			FSubject.Clear();
			FVersion = 3;
			SBUtils.__Global.SetLength(ref FSerialNumber, 0);
			if (FSignature != null)
			{
				object tempObject;
				tempObject = FSignature;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				FSignature = tempObject as TElEncryptionParameters;
			}
			FSubjectPublicKeyInfo.Clear();
			SBUtils.__Global.SetLength(ref FIssuerUniqueID, 0);
			SBUtils.__Global.SetLength(ref FSubjectUniqueID, 0);
		}
	}
}
