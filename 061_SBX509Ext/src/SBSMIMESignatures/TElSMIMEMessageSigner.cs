/*
 * Signs a message as S/MIME by setting up a plain TElMessageSigner with the same hash algorithm
 * and certificate storage. That inner signer gets four authenticated attributes: content type,
 * signing time, message digest of the whole input, and an S/MIME capabilities list. It then does
 * the signing, and it is freed on every path. SigningTime supplies the time that is written. Its
 * default value, year 1, is before 1950, so an unset time is encoded as GeneralizedTime.
 */
using System;
using SBUtils;
using SBPKCS7Utils;
using SBPKCS7;
using SBCustomCertStorage;
using SBMessages;
using SBASN1Tree;
using SBConstants;
using SBCryptoProv;
using SBHashFunction;

namespace SBSMIMESignatures
{
	public partial class TElSMIMEMessageSigner : TElMessageSigner
	{
		private DateTime FSigningTime;

		public override int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool Detached = false)
		{
			int Result = 0;
			TElMessageSigner NewSigner = new TElMessageSigner();

			try
			{
				NewSigner.HashAlgorithm = HashAlgorithm;
				NewSigner.CertStorage = CertStorage;

				byte[] OID = null;
				byte[] HashValue = null;

				TElHashFunction HF = new TElHashFunction(HashAlgorithm);
				// The digest covers the whole input; a null InBuffer is hashed as zero bytes.
				HF.Update(InBuffer as byte[], 0, (InBuffer == null) ? 0 : (InBuffer).Length);
				HashValue = HF.Finish();

				if ((HashValue == null ? 0 : (HashValue).Length) > 0)
				{
					// The digest is wrapped as an OCTET STRING (tag 4) with a one-byte length. A
					// 20-byte hash gives 22 bytes: 04, 14, then the digest.
					SBUtils.__Global.SetLength(ref OID, (HashValue == null ? 0 : (HashValue).Length) + 2);
					OID[0] = 4;
					OID[1] = (byte) ((HashValue == null) ? 0 : (HashValue).Length);
					SBUtils.__Global.Move(HashValue, 0, OID, 2, (HashValue == null) ? 0 : (HashValue).Length);
				}
				else
					return 8200;

				// Setting Count to 4 creates slots 0 to 3, which the steps below fill in order.
				NewSigner.AuthenticatedAttributes.Count = 4;
				NewSigner.AuthenticatedAttributes[0] = (byte[]) __Global.OID_CONTENT_TYPE;
				// The value is a full OBJECT IDENTIFIER encoding: tag 6, a length byte, then the
				// PKCS#7 data OID bytes.
				NewSigner.AuthenticatedAttributes.get_Values(0).Add((byte[]) ((TBufferTypeConst) '\u0006' + (TBufferTypeConst) (char) SBConstants.__Global.SB_OID_PKCS7_DATA.Length() + SBConstants.__Global.SB_OID_PKCS7_DATA));
				NewSigner.AuthenticatedAttributes[1] = (byte[]) __Global.OID_SIGNING_TIME;
				byte[] SigningTime = null;
				// Times from 1950 up to but not including 2050 use UTCTime (tag 23); all others
				// use GeneralizedTime (tag 24). For example, 2049-12-31 gives UTCTime and
				// 2050-01-01 gives GeneralizedTime.
				if (FSigningTime >= new DateTime(2050, 1, 1) || FSigningTime < new DateTime(1950, 1, 1))
				{
					SigningTime = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FSigningTime));
					SigningTime = SBMessages.__Global.FormatAttributeValue((byte) 24, SigningTime);
				}
				else
				{
					SigningTime = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToUTCTime(FSigningTime));
					SigningTime = SBMessages.__Global.FormatAttributeValue((byte) 23, SigningTime);
				}
				NewSigner.AuthenticatedAttributes.get_Values(1).Add(SigningTime);
				NewSigner.AuthenticatedAttributes[2] = (byte[]) __Global.OID_MESSAGE_DIGEST;
				NewSigner.AuthenticatedAttributes.get_Values(2).Add(OID);
				NewSigner.AuthenticatedAttributes[3] = (byte[]) __Global.OID_SMIME_CAPABILITIES;
				// The capabilities value is a SEQUENCE of SEQUENCEs, each starting with an
				// algorithm OID. Some entries add an INTEGER parameter. Entries are written in the
				// order listed.
				TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
				Tag.TagId = 0x30;
				TElASN1ConstrainedTag SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				TElASN1SimpleTag STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) __Global.OID_DES_EDE3_CBC;
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) __Global.OID_RC2_CBC;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 2;
				// The INTEGER content bytes 00 80 encode 128; the leading zero keeps the value
				// from reading as negative.
				STag.Content = (byte[]) (TBufferTypeConst) "\0\u0080";
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) SBConstants.__Global.SB_OID_AES128_CBC;
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) SBConstants.__Global.SB_OID_AES192_CBC;
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) SBConstants.__Global.SB_OID_AES256_CBC;
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) __Global.OID_RC2_CBC;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 2;
				// The single byte 0x40 encodes INTEGER 64; no leading zero is needed below 0x80.
				STag.Content = (byte[]) (TBufferTypeConst) '@';
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) __Global.OID_DES_CBC;
				SeqTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SeqTag.TagId = 0x30;
				STag = SeqTag.GetField(SeqTag.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = 6;
				STag.Content = (byte[]) SBConstants.__Global.SB_OID_SHA1_RSA;
				int i = 0;
				byte[] IntValue = null;
				// This is the same two-pass save: the first call reports the size, then the buffer
				// is sized and written.
				Tag.SaveToBuffer(ref IntValue, ref i);
				SBUtils.__Global.SetLength(ref IntValue, i);
				Tag.SaveToBuffer(ref IntValue, ref i);
				SBUtils.__Global.SetLength(ref IntValue, i);
				NewSigner.AuthenticatedAttributes.get_Values(3).Add(IntValue);

				// The inner signer's result code becomes this method's result.
				Result = NewSigner.Sign(InBuffer, ref OutBuffer, ref OutSize, Detached);
			}
			finally
			{
				// Runs on success, on the early 8200 return, and on exceptions.
				object TempNewSigner = NewSigner;
				SBUtils.__Global.FreeAndNil(ref TempNewSigner);
				NewSigner = TempNewSigner as TElMessageSigner;
			}

			return Result;
		}

		// -------------------------------------------------------------------------

		public TElSMIMEMessageSigner(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}

		// -------------------------------------------------------------------------

		public TElSMIMEMessageSigner() : base()
		{
		}

		// -------------------------------------------------------------------------

		public DateTime SigningTime
		{
			get {
				return FSigningTime;
			}
			set {
				FSigningTime = value;
			}
		}
	}
}
