/*
 * Reads and writes one certificate element of a serialized certificate store. An element is a
 * 32-bit ElementLength value (always written as 32), a 32-bit encoding type, a 32-bit data length
 * and then the raw certificate bytes. LoadFromStream skips elements whose ElementLength is neither
 * 32 nor 0. On a 0 it rewinds to the start of that header and returns, so
 * TElOfficeDocSigSerializedCertStore can read the same zero as its end marker.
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

	public class TElOfficeCertStoreCertificateGroup: TElOfficeBinaryObject
	{
		  private byte[] FCertificateData;

		  private uint FEncodingType;

		private void SetCertificateData(byte[] Value)
		{
			FCertificateData = SBUtils.__Global.CloneArray( Value );
		}

		public TElOfficeCertStoreCertificateGroup(): base()
		{
			SBUtils.__Global.SetLength( ref FCertificateData, 0 );
			FEncodingType = 0U;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray( ref FCertificateData );
			base.Destroy();
		}

		public override void LoadFromStream(Stream Stream)
		{
			TElOfficeCertStoreCertificateGroup _; _ = this;
			if (Stream == null) throw new EElOfficeReadError(733956, "No Stream Available");
			long Position = Stream.Position;
			uint ElementLength = _.ReadUInt32(Stream);
			uint EncodingType = _.ReadUInt32(Stream);
			uint CertificateDataLength = _.ReadUInt32(Stream);
			// Each element whose ElementLength is neither 32 nor 0 is skipped by seeking
			// CertificateDataLength bytes past its header and reading the next header, so the
			// stream must be seekable.
			while (!((ElementLength == 32U) || (ElementLength == 0U)))
			{
				Stream.Position = Stream.Position + (long) CertificateDataLength;
			    Position = Stream.Position;
			    ElementLength = _.ReadUInt32(Stream);
			    EncodingType = _.ReadUInt32(Stream);
			    CertificateDataLength = _.ReadUInt32(Stream);
			}
			if (ElementLength == 0U) 
			{
				// The rewind points at the 12-byte header holding the zero, so the caller's next
				// read sees that zero again; this object keeps whatever data it already had.
				Stream.Position = Position;
				return;
			}
			FEncodingType = EncodingType;
			// The length is checked before allocating: above int.MaxValue always throws, and on a
			// seekable stream so does any length larger than the bytes left, e.g. 50 with 40 left.
			if ((CertificateDataLength > (uint) int.MaxValue) || (Stream.CanSeek && ((long) CertificateDataLength > Stream.Length - Stream.Position)))
				throw new EElOfficeReadError(733954, "Failed to read value");
			SBUtils.__Global.SetLength( ref FCertificateData, (int) CertificateDataLength );
			// One Read call must return the whole buffer; a short read throws rather than
			// retrying.
			if (Stream.Read(FCertificateData, (int) 0, (int)((FCertificateData != null) ? ((System.Array)FCertificateData).Length : 0)) != ((FCertificateData != null) ? ((System.Array)FCertificateData).Length : 0)) throw new EElOfficeReadError(733954, "Failed to read value");
		}

		public override void SaveToStream(Stream Stream)
		{
			TElOfficeCertStoreCertificateGroup _; _ = this;
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			// ElementLength is always written as 32, so a saved element is read back without
			// entering the skip loop.
			_.GetBytes32(Stream, 32U);
			_.GetBytes32(Stream, FEncodingType);
			_.GetBytes32(Stream, (uint)((FCertificateData != null) ? ((System.Array)FCertificateData).Length : 0));
			Stream.Write(FCertificateData, (int) 0, (int)((FCertificateData != null) ? ((System.Array)FCertificateData).Length : 0));
		}

		public byte[] CertificateData
		{
			get { return FCertificateData; }
			set { TElOfficeCertStoreCertificateGroup _; _ = this; _.SetCertificateData(value); }
		}

		public uint EncodingType
		{
			get { return FEncodingType; }
			set { FEncodingType = value; }
		}
	}

	#pragma warning restore 1591
}
