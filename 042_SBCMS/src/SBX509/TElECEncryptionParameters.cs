using System;
using SBUtils;
using SBConstants;
using SBRDN;
using SBX509Ext;
using SBASN1Tree;
using SBCryptoProv;
using SBPEM;

namespace SBX509
{
	/// <summary>
	/// EC encyption algorithms parameter set.
	/// </summary>
	public class TElECEncryptionParameters : TElEncryptionParameters
	{

		// Elliptic curve parameters

		// Curve's modulus.
		internal byte[] FP;

		// Curve's order.
		internal byte[] FN;

		// Curve's parameter A.
		internal byte[] FA;

		// Curve's parameter B.
		internal byte[] FB;

		// The point Y it the curve defines the public key to be used for verification.
		internal byte[] FY;

		// The point X it the curve defines the public key to be used for verification.
		internal byte[] FX;

		// Coordinates of base point
		internal byte[] FBase;

		// The named curve's OID (content octets), from the key's AlgorithmIdentifier.
		internal byte[] FCurveOID;

		protected internal override void LoadPublicKey(TElASN1ConstrainedTag Tag)
		{
			// The public key must be a single OCTET STRING; anything else counts as invalid
			// certificate data.
			if ((Tag.Count == 1) && Tag.GetField(0).CheckType(4 /* OCTET STRING */, false))
				this.FY = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
			else
				throw new EElCertificateException("Invalid certificate data");
		}

		/// <summary>
		/// Each curve field is copied into a new array of the source's length, so later changes to
		/// the source's arrays do not affect this object.
		/// </summary>
		public override void Assign(TElEncryptionParameters Source)
		{
			base.Assign(Source);
			// A null source field becomes a zero-length array, and the copy is skipped when the
			// length is 0.
			if (Source is TElECEncryptionParameters)
			{	
				SBUtils.__Global.SetLength(ref this.FP, (Source as TElECEncryptionParameters).FP != null ? (Source as TElECEncryptionParameters).FP.Length : 0);
				if ((this.FP != null ? this.FP.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FP as System.Array), 0, (this.FP as System.Array), 0, this.FP != null ? this.FP.Length : 0);

				SBUtils.__Global.SetLength(ref this.FN, (Source as TElECEncryptionParameters).FN != null ? (Source as TElECEncryptionParameters).FN.Length : 0);
				if ((this.FN != null ? this.FN.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FN as System.Array), 0, (this.FN as System.Array), 0, this.FN != null ? this.FN.Length : 0);

				SBUtils.__Global.SetLength(ref this.FA, (Source as TElECEncryptionParameters).FA != null ? (Source as TElECEncryptionParameters).FA.Length : 0);
				if ((this.FA != null ? this.FA.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FA as System.Array), 0, (this.FA as System.Array), 0, this.FA != null ? this.FA.Length : 0);

				SBUtils.__Global.SetLength(ref this.FB, (Source as TElECEncryptionParameters).FB != null ? (Source as TElECEncryptionParameters).FB.Length : 0);
				if ((this.FB != null ? this.FB.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FB as System.Array), 0, (this.FB as System.Array), 0, this.FB != null ? this.FB.Length : 0);

				SBUtils.__Global.SetLength(ref this.FX, (Source as TElECEncryptionParameters).FX != null ? (Source as TElECEncryptionParameters).FX.Length : 0);
				if ((this.FX != null ? this.FX.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FX as System.Array), 0, (this.FX as System.Array), 0, this.FX != null ? this.FX.Length : 0);

				// Base is copied the same way as the other fields.
				SBUtils.__Global.SetLength(ref this.FBase, (Source as TElECEncryptionParameters).FBase != null ? (Source as TElECEncryptionParameters).FBase.Length : 0);
				if ((this.FBase != null ? this.FBase.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FBase as System.Array), 0, (this.FBase as System.Array), 0, this.FBase != null ? this.FBase.Length : 0);

				SBUtils.__Global.SetLength(ref this.FY, (Source as TElECEncryptionParameters).FY != null ? (Source as TElECEncryptionParameters).FY.Length : 0);
				if ((this.FY != null ? this.FY.Length : 0) > 0)
					SBUtils.__Global.Move(( (Source as TElECEncryptionParameters).FY as System.Array), 0, (this.FY as System.Array), 0, this.FY != null ? this.FY.Length : 0);
			}
		}

		/// <summary>
		/// Curve's modulus.
		/// </summary>
        public byte[] P
		{
			get { return this.FP; }
			set { this.FP = value; }
		}

		/// <summary>
		/// Curve's order.
		///	</summary>
		public byte[] N
		{
			get { return this.FN; }
			set { this.FN = value; }
		}

		/// <summary>
		/// Curve's parameter A.
		/// </summary>
        public byte[] A
		{
			get { return this.FA; }
			set { this.FA = value; }
		}

		/// <summary>
		/// Curve's parameter B.
		/// </summary>
        public byte[] B
		{
			get { return this.FB; }
			set { this.FB = value; }
		}

		/// <summary>
		/// Point Y.
		///	</summary>
		///	<remarks>
		///	Point Y in the curve defines the public key to be used for verification.
		///	</remarks>
		public byte[] Y
		{
			get { return this.FY; }
			set { this.FY = value; }
		}
		
		/// <summary>
		/// Point X.
		///	</summary>
		///	<remarks>
		///	Point X in the curve defines the public key to be used for verification.
		///	</remarks>
		public byte[] X
		{
			get { return this.FX; }
			set { this.FX = value; }
		}
	
		/// <summary>
		/// Coordinates of base point.
		///	</summary>
		public byte[] Base
		{
			get { return this.FBase; }
			set { this.FBase = value; }
		}
	}
}
