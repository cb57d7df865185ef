/*
 * Keeps the certificate-issuer CRL entry extension as a TElGeneralNames list and converts it to
 * and from its encoded value. SetValue parses the bytes and loads the names from the first field.
 * GetValue saves FIssuer into a tag and serializes it. The OID is fixed.
 */
using SBASN1Tree;
using SBUtils;
using SBConstants;
using SBMath;
using SBX509;
using SBX509Ext;

namespace SBCRL
{
	public class TElCertificateIssuerCRLExtension : TElCustomExtension
	{
		private TElGeneralNames FIssuer;

		protected internal override void Clear()
		{
			FIssuer = new TElGeneralNames();
		}

		protected internal override byte[] GetOID()
		{
			return (byte[]) __Global.SB_OID_EXT_CERTIFICATEISSUER;
		}

		/// <summary>
		/// The OID comes from a constant, so a value set here is ignored.
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			// If parsing fails, the buffer is empty, or the first field is primitive, FIssuer
			// keeps its previous names and no error is raised.
			if (
				Tag.LoadFromBuffer(Value) && Tag.Count >= 1 &&
				Tag.GetField(0).IsConstrained)
				FIssuer.LoadFromTag(Tag.GetField(0) as TElASN1ConstrainedTag, false);
		}

		protected internal override byte[] GetValue()
		{
			byte[] Result = null;
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			FIssuer.SaveToTag(Tag);

			int i = 0;
			SBUtils.__Global.SetLength(ref Result, 0);
			// The first call runs on an empty buffer and leaves the needed size in i. The buffer
			// is then resized to i, and the second call writes the encoding.
			Tag.SaveToBuffer(ref Result, ref i);
			SBUtils.__Global.SetLength(ref Result, i);
			Tag.SaveToBuffer(ref Result, ref i);
			SBUtils.__Global.SetLength(ref Result, i);

			return Result;
		}

		// -------------------------------------------------------------------------

		public TElCertificateIssuerCRLExtension() : base()
		{
			FIssuer = new TElGeneralNames();
		}

		// -------------------------------------------------------------------------

		public TElGeneralNames Issuer
		{
			get {
				return FIssuer;
			}
		}
	}
}
