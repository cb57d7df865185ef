/*
 * Stores an RSA key's parts as byte arrays. LoadPublicKey fills the modulus and public exponent
 * from an ASN.1 tag, and Assign copies all three arrays from another RSA parameters object after
 * the base class has copied its own state.
 */
using System;

using SBUtils;

namespace SBX509
{
	public class TElRSAEncryptionParameters : TElEncryptionParameters
	{
		internal byte[] FPublicExponent;
		/// <summary>
		/// Neither LoadPublicKey nor anything else here sets this field; only Assign copies it from
		/// a source.
		/// </summary>
		internal byte[] FPrivateExponent;
		internal byte[] FPublicModulus;
		
		protected internal override void LoadPublicKey(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			// The tag must hold exactly one SEQUENCE, and that SEQUENCE must hold exactly two
			// INTEGERs. Any other shape raises a certificate exception.
			if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(0x30, true)))
			{
				SBASN1Tree.TElASN1ConstrainedTag tag = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
				if ((tag.Count == 2) && (tag.GetField(0).CheckType((((int)((byte)0) & 31) << 24) | 0x02, false)) && (tag.GetField(1).CheckType((((int)((byte)0) & 31) << 24) | 0x02, false)))
				{
					// The first INTEGER is the modulus and the second the exponent, as in an
					// RSAPublicKey.
					FPublicModulus = (tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
					FPublicExponent = (tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
				}
				else
				{
					throw new SBX509Ext.EElCertificateException("Invalid certificate data");
				}
			}
			else
			{
				throw new SBX509Ext.EElCertificateException("Invalid certificate data");
			}
		}

		public override void Assign(TElEncryptionParameters Source)
		{
			base.Assign(Source);
			// A source of another parameters type updates only the base state; these arrays keep
			// their old values.
			if (Source is TElRSAEncryptionParameters)
			{
				// Each array is resized to the source length and then filled. A null or empty
				// source gives an empty array and skips the Move.
				SBUtils.__Global.SetLength(ref FPublicExponent, (((TElRSAEncryptionParameters)Source).FPublicExponent != null) ? ((TElRSAEncryptionParameters)Source).FPublicExponent.Length : 0);
				if (((FPublicExponent != null) ? FPublicExponent.Length : 0) > 0)
				{
					SBUtils.__Global.Move(((TElRSAEncryptionParameters) Source).FPublicExponent as Array, 0, FPublicExponent as Array, 0, (FPublicExponent != null) ? ((System.Array)FPublicExponent).Length : 0);
				}
				
				SBUtils.__Global.SetLength(ref FPublicModulus, (((TElRSAEncryptionParameters)Source).FPublicModulus != null) ? ((TElRSAEncryptionParameters)Source).FPublicModulus.Length : 0);
				if (((FPublicModulus != null) ? FPublicModulus.Length : 0) > 0)
				{
					SBUtils.__Global.Move(((TElRSAEncryptionParameters) Source).FPublicModulus as Array, 0, FPublicModulus as Array, 0, (FPublicModulus != null) ? ((Array)FPublicModulus).Length : 0);
				}
				SBUtils.__Global.SetLength(ref FPrivateExponent, (((TElRSAEncryptionParameters)Source).FPrivateExponent != null) ? ((TElRSAEncryptionParameters)Source).FPrivateExponent.Length : 0);
				if (((FPrivateExponent != null) ? FPrivateExponent.Length : 0) > 0)
				{
					SBUtils.__Global.Move(((TElRSAEncryptionParameters) Source).FPrivateExponent as Array, 0, FPrivateExponent as Array, 0, (FPrivateExponent != null) ? ((int)FPrivateExponent.Length) : 0);
				}
			}
		}

		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public byte[] PublicExponent { get {
			return FPublicExponent;
		} }

		public byte[] PrivateExponent { get {
			return FPrivateExponent;
		} }

		public byte[] PublicModulus { get {
			return FPublicModulus;
		} }
	}
}
