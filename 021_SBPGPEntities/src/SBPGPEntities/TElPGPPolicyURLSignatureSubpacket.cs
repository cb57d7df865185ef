/*
 * Holds a URL string for a PGP signature subpacket, decoding it from UTF-8 bytes on load and
 * encoding it back to UTF-8 on save. SaveToBuffer supports a size query: a caller can learn the
 * needed length first, then call again with a large enough buffer. Assign and AssignTo copy the
 * URL only between instances of this class.
 */
using System;

using SBUtils;
using SBStrUtils;

using SBPGPConstants;
using SBPGPExceptions;

namespace SBPGPEntities
{
	public class TElPGPPolicyURLSignatureSubpacket : TElPGPSignatureSubpacket
	{
		internal string FURL;

		internal override byte GetPacketType()
		{
			// Subpacket type code reported for this class.
			return 26;
		}

		protected internal override void LoadFromBuffer(byte[] Buffer, int Size)  
		{
			FURL = SBStrUtils.__Global.UTF8ToStr(Buffer);
		}
	
		protected internal override void SaveToBuffer(ref byte[] Buffer, ref int Size)
		{			
			byte[] buf = SBStrUtils.__Global.StrToUTF8(FURL);
			int toWrite = (buf == null) ? 0 : buf.Length;
            
            // A null or short buffer only reports the needed length. For URL "abc", a call with
            // Size 0 returns Size 3 and writes nothing.
            if (Buffer == null || Size < toWrite)
            {
                Size = toWrite;
                return;
            }
			
			SBUtils.__Global.SBMove(buf, 0, Buffer, 0, toWrite);
            // On success, Size becomes the number of bytes written, not the buffer's capacity.
            Size = toWrite;
		}
		
		public TElPGPPolicyURLSignatureSubpacket() 
		{
			// Starts empty so that SaveToBuffer always has a string to encode.
			FURL = "";
		}		

		public override void Destroy() 
		{
			SBUtils.__Global.ReleaseString(ref FURL);
			base.Destroy();
		}

		public override void Assign(object Source)
		{
			base.Assign(Source);
			if (!(Source is TElPGPPolicyURLSignatureSubpacket))
			{
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			}
			
			this.FURL = string.Copy((Source as TElPGPPolicyURLSignatureSubpacket).FURL);
		}

		public override void AssignTo(object Dest)
		{
			if (!(Dest is TElPGPPolicyURLSignatureSubpacket))
			{
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			}
			(Dest as TElPGPPolicyURLSignatureSubpacket).Assign(this);
		}

		public string URL
		{
			get { return FURL; }
			set { FURL = value; }
		}
	}
}
