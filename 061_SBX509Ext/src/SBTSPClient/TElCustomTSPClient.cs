/*
 * Builds a DER time-stamp request from a caller-supplied hash, turns a server reply (raw DER or
 * Base64 text) into status, failure info and the CMS token, and checks the reply against the
 * request. Subclasses supply Timestamp; the protected helpers share FTSPInfo, whose nonce goes
 * into the request and is later compared with its ResponseNonce.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBPEM;
using SBTSPCommon;
using SBUtils;
using SBStrUtils;
using System.Collections;
using static SBASN1.__Global;
using static SBASN1Tree.__Global;
using static SBPEM.__Global;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBEncoding.__Global;

namespace SBTSPClient
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(false)]
	public abstract partial class TElCustomTSPClient:TElTSPClass
	{
		private const byte ASN1_INTEGER = 2;
		private const byte ASN1_BIT_STRING = 3;
		/// <summary>
		/// Used by the constructor as the default for FHashAlgorithm.
		/// </summary>
		private const int SB_ALGORITHM_DGST_SHA1 = 0x7101;

		/// <summary>
		///  Contains information about server response for timestamp request.
		/// </summary>
		protected TElClientTSPInfo FTSPInfo;
		protected int FHashAlgorithm;
		protected bool FIncludeCertificates;
		/// <summary>
		/// Contains information about server response for timestamp request.
		/// </summary>
		public TElClientTSPInfo TSPInfo
		{
			get
			{
				return FTSPInfo;
			}
		}

		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}

		public bool IncludeCertificates
		{
			get
			{
				return FIncludeCertificates;
			}
			set
			{
				FIncludeCertificates = value;
			}
		}

		/// <summary>
		/// Sends a time-stamp request to the server and retrieves the time-stamping reply.
		/// </summary>
		/// <param name="HashedData">The data hash to be attached to the request.</param>
		/// <param name="ServerResult">The contents of PKIStatus field for the server response.</param>
		/// <param name="FailureInfo">The contents of FailureInfo field for the server response.</param>
		/// <param name="ReplyCMS">The access point to the byte array representing the CMS with the response.</param>
		public abstract int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS);
		/// <summary>
		/// The request is a SEQUENCE of version, message imprint, optional nonce and the
		/// certificate-request flag, written in that order.
		/// </summary>
		protected void CreateRequest(byte[] HashedData, ref byte[] Request)
		{
			ArrayList temp1 = new ArrayList();

			temp1.Add(WriteInteger(1, 2)); // write version

			temp1.Add(MessageImprint(HashedData));

			// write nonce (if provided)
			if (FTSPInfo.Nonce != null && FTSPInfo.Nonce.Length != 0)
			{
				// The nonce is cut to 8 bytes in place, so FTSPInfo keeps the shortened value and
				// MatchTSPRequirements compares against it.
				if (FTSPInfo.FNonce != null && FTSPInfo.FNonce.Length > 8)
					SetLength(ref FTSPInfo.FNonce, 8);

				// The nonce bytes go in unchanged as the INTEGER content.
				temp1.Add(WritePrimitive(ASN1_INTEGER, FTSPInfo.FNonce));
			}

			// The flag is always written, even when false.
			temp1.Add(WriteBoolean(FIncludeCertificates));

			Request = WriteSequence(temp1);
		}

		/// <summary>
		/// Gives SEQUENCE { SEQUENCE { OID }, OCTET STRING }; the algorithm identifier has no
		/// parameters element, and HashedData is not checked against the chosen algorithm's digest
		/// size.
		/// </summary>
		protected byte[] MessageImprint(byte[] HashedData)
		{
			ArrayList temp = new ArrayList();
			
			temp.Add(WriteOID(GetOIDByHashAlgorithm(FHashAlgorithm)));
			byte[] temp1 = WriteSequence(temp);
			
			temp = new ArrayList();
			
			temp.Add(temp1);
			temp.Add(WriteOctetString(HashedData));
			
			return WriteSequence(temp);
		}

		protected int ProcessReply(byte[] Reply, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
		{
			byte[] buf = null;
			// res stays this error code for every structural failure; only a found token sets it
			// to 0.
			int len, res = 0x14805;
			TElASN1ConstrainedTag Tag;
			TElASN1ConstrainedTag PKIStatus;
			TElASN1SimpleTag Tag1;
			ServerResult = 0;
			FailureInfo = 0;
			ReplyCMS = null;

			// len starts as the input size and is passed as the buffer capacity; the decoder
			// replaces it with the decoded length, which then trims buf.
			len = (Reply == null) ? 0 : Reply.Length;
			if (IsBase64UnicodeSequence(Reply))
			{
				SetLength(ref buf, Reply.Length);
				Base64UnicodeDecode(Reply, ref buf, ref len);
				SetLength(ref buf, len);
			}
			else if (IsBase64Sequence(Reply))
			{
				SetLength(ref buf, Reply.Length);
				Base64Decode(Reply, ref buf, ref len);
				SetLength(ref buf, len);
			}
			else
				buf = Reply;
			try
			{
				Tag = null;
				TElASN1ConstrainedTag Response = null;
				try
				{
					Tag = new TElASN1ConstrainedTag();
					if (!Tag.LoadFromBuffer(buf))
						return res;
				}
				catch
				{
					return res;
				}
				if (Tag.Count == 0)
					return res;
				// The loaded tag wraps the response SEQUENCE; its field 0 is the status info and
				// its optional field 1 is the token.
				Response = Tag.GetField(0) as TElASN1ConstrainedTag;
				if (Response == null || !Response.IsConstrained)
					return res;
				if (Response.Count < 1)
					return res;
				PKIStatus = Response.GetField(0) as TElASN1ConstrainedTag;
				if (PKIStatus == null || !PKIStatus.IsConstrained)
					return res;
				Tag1 = PKIStatus.GetField(0) as TElASN1SimpleTag;
				if (Tag1 == null || Tag1.IsConstrained || Tag1.TagId != ASN1_INTEGER)
					return res;
				ServerResult = ASN1ReadInteger(Tag1);

				// Failure info normally sits at index 1, but a constructed field there is taken as
				// a status text, so index 2 is read instead.
				Tag1 = (PKIStatus.GetField(1) as TElASN1SimpleTag);
				if (PKIStatus.GetField(1) is TElASN1ConstrainedTag)
					Tag1 = (PKIStatus.GetField(2) as TElASN1SimpleTag);
				if (Tag1 != null && !Tag1.IsConstrained && Tag1.TagId == ASN1_BIT_STRING)
					FailureInfo = ASN1ReadInteger(Tag1);

				// With no token the method falls through to return 0, leaving ReplyCMS null while
				// ServerResult is set.
				Response = Response.GetField(1) as TElASN1ConstrainedTag;
				if (Response != null && Response.IsConstrained)
				{
					int temp = 0;
					// The first save into an empty buffer yields the needed size in temp; the
					// buffer is then sized and saved again.
					SetLength(ref ReplyCMS, temp);
					Response.SaveToBuffer(ref ReplyCMS, ref temp);
					SetLength(ref ReplyCMS, temp);
					Response.SaveToBuffer(ref ReplyCMS, ref temp);
					res = 0;
					return res;
				}
			}
			catch
			{
				// Exceptions here still end in a return of 0, so the failure shows only through
				// these outputs.
				ServerResult = 2;
				FailureInfo = 0x19;
			}

			return 0;
		}

		/// <summary>
		/// Checks run in order and the first failure wins: e.g. matching nonces but a differing
		/// imprint gives 0x14806.
		/// </summary>
		protected int MatchTSPRequirements(byte[] HashedData)
		{
			int res = 0;

			if (!CompareMem(FTSPInfo.Nonce, FTSPInfo.ResponseNonce))
				res = 0x14807;
			else if (!ValidateImprint(FHashAlgorithm, HashedData, FTSPInfo.FMessageImprint))
				res = 0x14806;
			else if ((!IncludeCertificates) && (TSPInfo.Certificates.Count > 0))
				res = 0x14808;

			return res;
		}

		protected override void Dispose(bool Disposing)
		{
			// FTSPInfo is freed only on explicit disposal, and only once; base disposal runs even
			// if freeing throws.
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object temp = FTSPInfo;
						FreeAndNil(ref temp);
						FTSPInfo = temp as TElClientTSPInfo;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Owner is not used. Defaults: certificates requested and the SHA1 constant as hash
		/// algorithm.
		/// </summary>
		public TElCustomTSPClient(Component Owner):base()
		{
			FTSPInfo = new TElClientTSPInfo();
			FTSPInfo.FOwner = this;
			IncludeCertificates = true;
			FHashAlgorithm = SB_ALGORITHM_DGST_SHA1;
		}

		public TElCustomTSPClient():this(null)
		{
			;
		}
	}
}
