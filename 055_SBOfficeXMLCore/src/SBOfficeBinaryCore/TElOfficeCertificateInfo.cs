/*
 * Serializes one certificate info record of a signature. The record starts with a fixed header:
 * two name lengths, two 64-bit times, a hash algorithm id, four byte-field lengths and two fields
 * that must be zero. Two Unicode strings follow, then the signature, encoded certificate, serial
 * number and issuer blob bytes, in the same order as their header lengths. LoadFromStream and
 * SaveToStream mirror each other field for field. Both pass the times through SwapTimeEncoding and
 * the signature through ReverseBuffer, so the property values stay consistent with what is written
 * back. Records are held and framed by TElOfficeCryptoAPIDigitalSignature.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;


using System.Net.Sockets;
using SBStrUtils;
using SBWinCertStorage;
using SBSocket;

using SBRandom;

using SBConstants;

using SBX509Ext;

using SBMessages;
using SBOfficeCommon;
using SBOfficeBinaryCore;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	public class TElOfficeCertificateInfo: TElOfficeBinaryObject
	{
		  /// <summary>
		  /// Holds the value after SwapTimeEncoding was applied on load; SaveToStream applies the
		  /// same call before writing.
		  /// </summary>
		  private long FExpireTime;

		  private long FSignTime;

		  private int FAlgIDHash;

		  private string FSignerName;

		  private string FIssuerName;

		  private byte[] FSignature;

		  private byte[] FEncodedCertificate;

		  private byte[] FIssuerBlob;

		  private byte[] FSerialNumber;

		private void SetSignature(byte[] Value)
		{
			FSignature = SBUtils.__Global.CloneArray( Value );
		}

		private void SetEncodedCertificate(byte[] Value)
		{
			FEncodedCertificate = SBUtils.__Global.CloneArray( Value );
		}

		private void SetSerialNumber(byte[] Value)
		{
			FSerialNumber = SBUtils.__Global.CloneArray( Value );
		}

		private void SetIssuerBlob(byte[] Value)
		{
			FIssuerBlob = SBUtils.__Global.CloneArray( Value );
		}

		/// <summary>
		/// The remaining byte count is taken from the current position while still inside the
		/// header, so this is an upper bound only. Strings and earlier buffers still to be read
		/// share those bytes.
		/// </summary>
		private static int CheckLength(Stream Stream, uint Length)
		{
			if ((Length > (uint) int.MaxValue) || (Stream.CanSeek && ((long) Length > Stream.Length - Stream.Position)))
				throw new EElOfficeReadError(733954, "Failed to read value");
			return (int) Length;
		}

		public TElOfficeCertificateInfo(): base()
		{
			// Empty strings and buffers make a fresh object save with all length fields zero.
			SBUtils.__Global.SetLength( ref FSignerName, 0 );
			SBUtils.__Global.SetLength( ref FIssuerName, 0 );
			SBUtils.__Global.SetLength( ref FSignature, 0 );
			SBUtils.__Global.SetLength( ref FEncodedCertificate, 0 );
			SBUtils.__Global.SetLength( ref FIssuerBlob, 0 );
			SBUtils.__Global.SetLength( ref FSerialNumber, 0 );
			FAlgIDHash = unchecked((int) 0);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString( ref FSignerName );
			SBUtils.__Global.ReleaseString( ref FIssuerName );
			SBUtils.__Global.ReleaseArray( ref FSignature );
			SBUtils.__Global.ReleaseArray( ref FEncodedCertificate );
			SBUtils.__Global.ReleaseArray( ref FIssuerBlob );
			SBUtils.__Global.ReleaseArray( ref FSerialNumber );
			base.Destroy();
		}

		public override void LoadFromStream(Stream Stream)
		{
			TElOfficeCertificateInfo _; _ = this;
			if (Stream == null) throw new EElOfficeReadError(733956, "No Stream Available");
			// Both name lengths are only checked after the strings are read, against the string
			// Length in chars.
			int SignerNameLength = _.ReadInt32(Stream);
			int IssuerNameLength = _.ReadInt32(Stream);
			FExpireTime = __Global.SwapTimeEncoding(_.ReadInt64(Stream));
			FSignTime = __Global.SwapTimeEncoding(_.ReadInt64(Stream));
			FAlgIDHash = _.ReadInt32(Stream);
			// The buffers are only sized here; their contents are read at the end, after the two
			// strings.
			SBUtils.__Global.SetLength( ref FSignature, CheckLength(Stream, _.ReadUInt32(Stream)) );
			SBUtils.__Global.SetLength( ref FEncodedCertificate, CheckLength(Stream, _.ReadUInt32(Stream)) );
			// The first zero field must be 0; any other value is rejected as a wrong version.
			if (_.ReadUInt32(Stream) != 0U) throw new EElOfficeReadError(733968, "Invalid CertificateInfo version");
			SBUtils.__Global.SetLength( ref FSerialNumber, CheckLength(Stream, _.ReadUInt32(Stream)) );
			SBUtils.__Global.SetLength( ref FIssuerBlob, CheckLength(Stream, _.ReadUInt32(Stream)) );
			if (_.ReadUInt32(Stream) != 0U) throw new EElOfficeReadError(733957, "Invalid reserved value");
			FSignerName = _.ReadUnicodeStringPtr(Stream);
			// A null string counts as length 0, so a header length of 0 matches a null result.
			if ((FSignerName != null ? FSignerName.Length : 0) != SignerNameLength) throw new EElOfficeReadError(733969, "Invalid CertificateInfo signer name length");
			FIssuerName = _.ReadUnicodeStringPtr(Stream);
			if ((FIssuerName != null ? FIssuerName.Length : 0) != IssuerNameLength) throw new EElOfficeReadError(733970, "Invalid CertificateInfo issuer name length");
			if (Stream.Read(FSignature, (int) 0, (int)((FSignature != null) ? ((System.Array)FSignature).Length : 0)) != ((FSignature != null) ? ((System.Array)FSignature).Length : 0)) throw new EElOfficeReadError(733954, "Failed to read value");
			// The signature goes through ReverseBuffer here and again in SaveToStream, so the
			// property holds it in the form that the save step converts back.
			FSignature = __Global.ReverseBuffer( FSignature );
			if (Stream.Read(FEncodedCertificate, (int) 0, (int)((FEncodedCertificate != null) ? ((System.Array)FEncodedCertificate).Length : 0)) != ((FEncodedCertificate != null) ? ((System.Array)FEncodedCertificate).Length : 0)) throw new EElOfficeReadError(733954, "Failed to read value");
			if (Stream.Read(FSerialNumber, (int) 0, (int)((FSerialNumber != null) ? ((System.Array)FSerialNumber).Length : 0)) != ((FSerialNumber != null) ? ((System.Array)FSerialNumber).Length : 0)) throw new EElOfficeReadError(733954, "Failed to read value");
			if (Stream.Read(FIssuerBlob, (int) 0, (int)((FIssuerBlob != null) ? ((System.Array)FIssuerBlob).Length : 0)) != ((FIssuerBlob != null) ? ((System.Array)FIssuerBlob).Length : 0)) throw new EElOfficeReadError(733954, "Failed to read value");
		}

		public override void SaveToStream(Stream Stream)
		{
			TElOfficeCertificateInfo _; _ = this;
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			// The header lengths are computed from the current field values at save time, so they
			// always agree with the body written below.
			_.GetBytes32(Stream, (uint)((FSignerName != null) ? FSignerName.Length : 0));
			_.GetBytes32(Stream, (uint)((FIssuerName != null) ? FIssuerName.Length : 0));
			_.WriteInt64(Stream, __Global.SwapTimeEncoding(FExpireTime));
			_.WriteInt64(Stream, __Global.SwapTimeEncoding(FSignTime));
			_.WriteInt32(Stream, FAlgIDHash);
			_.GetBytes32(Stream, (uint)((FSignature != null) ? ((System.Array)FSignature).Length : 0));
			_.GetBytes32(Stream, (uint)((FEncodedCertificate != null) ? ((System.Array)FEncodedCertificate).Length : 0));
			// This is the zero that LoadFromStream checks as the version; the second zero written
			// below is the reserved field.
			_.GetBytes32(Stream, 0U);
			_.GetBytes32(Stream, (uint)((FSerialNumber != null) ? ((System.Array)FSerialNumber).Length : 0));
			_.GetBytes32(Stream, (uint)((FIssuerBlob != null) ? ((System.Array)FIssuerBlob).Length : 0));
			_.GetBytes32(Stream, 0U);
			_.WriteUnicodeStringPtr(Stream, FSignerName);
			_.WriteUnicodeStringPtr(Stream, FIssuerName);
			// The converted signature goes into a separate buffer so FSignature is left as it was.
			// The finally block releases that buffer even if a write throws.
			Byte[] Sig = __Global.ReverseBuffer( FSignature );
			try
			{
				Stream.Write(Sig, (int) 0, (int)((Sig != null) ? ((System.Array)Sig).Length : 0));
				Stream.Write(FEncodedCertificate, (int) 0, (int)((FEncodedCertificate != null) ? ((System.Array)FEncodedCertificate).Length : 0));
				Stream.Write(FSerialNumber, (int) 0, (int)((FSerialNumber != null) ? ((System.Array)FSerialNumber).Length : 0));
				Stream.Write(FIssuerBlob, (int) 0, (int)((FIssuerBlob != null) ? ((System.Array)FIssuerBlob).Length : 0));
			}
			finally { SBUtils.__Global.ReleaseArray( ref Sig ); }
		}

		public long ExpireTime
		{
			get { return FExpireTime; }
			set { FExpireTime = value; }
		}

		public long SignTime
		{
			get { return FSignTime; }
			set { FSignTime = value; }
		}

		public int AlgIDHash
		{
			get { return FAlgIDHash; }
			set { FAlgIDHash = value; }
		}

		public string SignerName
		{
			get { return FSignerName; }
			set { FSignerName = value; }
		}

		public string IssuerName
		{
			get { return FIssuerName; }
			set { FIssuerName = value; }
		}

		public byte[] Signature
		{
			get { return FSignature; }
			set { TElOfficeCertificateInfo _; _ = this; _.SetSignature(value); }
		}

		public byte[] EncodedCertificate
		{
			get { return FEncodedCertificate; }
			set { TElOfficeCertificateInfo _; _ = this; _.SetEncodedCertificate(value); }
		}

		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
			set { TElOfficeCertificateInfo _; _ = this; _.SetSerialNumber(value); }
		}

		public byte[] IssuerBlob
		{
			get { return FIssuerBlob; }
			set { TElOfficeCertificateInfo _; _ = this; _.SetIssuerBlob(value); }
		}
	}

	#pragma warning restore 1591
}
