/*
 * A slice of PKCS#7 content that is held either in a byte array or as FSize bytes starting at
 * FOffset in a stream. Size and Read choose the source by whether FStream is null.
 */
using SBASN1;
using System;
using System.IO;
using SBConstants;
using SBUtils;
using SBASN1Tree;
using SBSHA;
using SBX509;
using SBX509Ext;
using SBCustomCertStorage;
using SBPEM;
using SBRSA;
using SBPublicKeyCrypto;
using System.Runtime.InteropServices;

namespace SBPKCS7 {
#region Class TElPKCS7ContentPart
	/// @exclude
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElPKCS7ContentPart {
		private int GetSize() {
			if (this.FStream == null)
				return (FContent == null) ? 0 : FContent.Length;
			else
				return this.FSize;
		}

		public int Read(ref byte[] Buffer, int StartIndex, int Count, [DefaultParameterValue(0)] int StartOffset)
		{
			int Saved = 0;
			int res = 0;
			if (this.FStream == null)
			{
				// Copies at most the bytes left after StartOffset; for example, a 10-byte array
				// with StartOffset 4 and Count 8 yields 6 bytes.
				res = (int)SBUtils.__Global.Min((long)Count, (long)(((FContent == null) ? 0 : FContent.Length) - StartOffset));
				SBUtils.__Global.Move(FContent, StartOffset, Buffer, StartIndex, res);
			}
			else
			{
				// The position is saved and restored in finally, so the stream is left where the
				// caller had it even if Read throws.
				Saved = (int)this.FStream.Position;
				try {
					// StartOffset is relative to the part, so FOffset is added to get the absolute
					// stream position.
					this.FStream.Position = StartOffset + this.FOffset;
					res = this.FStream.Read(Buffer, StartIndex, (int)SBUtils.__Global.Min((long)Count, (long)(this.FSize - StartOffset)));
				}
				finally
				{
					this.FStream.Position = Saved;
				}
			}
			return res;
		}
		
		public int Size
		{
			get
			{
				return GetSize();
			}
		}
		
		private System.IO.Stream FStream;
		private int FOffset;
		private int FSize;
		private byte[] FContent;

	}

#endregion
}
