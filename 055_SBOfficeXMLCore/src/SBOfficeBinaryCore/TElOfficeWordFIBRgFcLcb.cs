/*
 * Holds the raw bytes of a table of 8-byte entries. SaveToStream writes a 16-bit entry count
 * before the bytes. ChangeOffsets adds a shift to selected 32-bit values at fixed positions in the
 * bytes. The blob is only set through the Blob property; this type reads nothing from a stream
 * itself.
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
using SBX509;

using SBX509Ext;

using SBMessages;
using SBOfficeCommon;
using SBOfficeBinaryCore;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	public class TElOfficeWordFIBRgFcLcb: TElOfficeBinaryObject
	{
		  private byte[] FBlob;

		private void SetBlob(byte[] Value)
		{
			FBlob = SBUtils.__Global.CloneArray( Value );
		}

		public TElOfficeWordFIBRgFcLcb(): base()
		{
			SBUtils.__Global.SetLength( ref FBlob, 0 );
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray( ref FBlob );
			base.Destroy();
		}

		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			TElOfficeWordFIBRgFcLcb _; _ = this;
			// The count is the length divided by 8, truncated to 16 bits, e.g. 744 bytes gives 93.
			// Any remainder bytes are still written but not counted.
			_.GetBytes16(Stream, (ushort) ((FBlob != null ? ((System.Array)FBlob).Length : 0) >> 3));
			Stream.Write(FBlob, (int) 0, (int)((FBlob != null) ? ((System.Array)FBlob).Length : 0));
		}

		public void ChangeOffsets(int Shift)
		{
			const int lcbDop = 8;
			// Blobs shorter than 744 bytes are left unchanged.
			if ((FBlob != null ? ((System.Array)FBlob).Length : 0) < 744)
				return;

			// The value at offset 8 is always shifted, even when it is zero or negative.
			int lcbPlcfBtePapx = __Global.BufferToInt32(FBlob, lcbDop);
			lcbPlcfBtePapx += Shift;		
			__Global.Int32ToBuffer(ref FBlob, lcbDop, lcbPlcfBtePapx);
			int i = 16;
			// Starting at offset 16, the value in each 8-byte step is shifted only if it is
			// positive. At the listed offsets the loop jumps an extra 8 or 16 bytes, e.g. after 48
			// it moves to 56 and then to 64, so 56 is skipped. It stops at 1312 or when i reaches
			// the length minus 8.
			while (i < (FBlob != null ? ((System.Array)FBlob).Length : 0) - 8)
			{
				lcbPlcfBtePapx = __Global.BufferToInt32(FBlob, i);
				if (lcbPlcfBtePapx > 0)
				{
					lcbPlcfBtePapx += Shift;
					__Global.Int32ToBuffer(ref FBlob, i, lcbPlcfBtePapx);
				}
				i += 8;
				if (i == 56 || i == 112 || i == 160 || i == 360 || i == 392 || i == 552 ||
					i == 696 || i == 864 || i == 1048 || i == 1160)
					i += 8;
				else if (i == 200 || i == 272 || i == 304)
					i += 16;
				else if (i >= 1312)
					break;
			}
		}

		public byte[] Blob
		{
			get { return FBlob; }
			set { TElOfficeWordFIBRgFcLcb _; _ = this; _.SetBlob(value); }
		}
	}

	#pragma warning restore 1591
}
