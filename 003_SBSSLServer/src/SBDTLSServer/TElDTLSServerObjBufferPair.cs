/*
 * Pairs a DTLS server with its own copy of a ClientHello slice, Size bytes starting at StartIndex,
 * until the factory hands it to that server. Destroy drops the server reference without freeing
 * the server.
 */
using System;
using SBUtils;

namespace SBDTLSServer
{
	
	internal class TElDTLSServerObjBufferPair : TSBDisposableBase
	{
		private TElDTLSServer FObj;
		
		private byte[] FBuffer;
		
		public TElDTLSServerObjBufferPair(TElDTLSServer Obj, byte[] Buffer, int StartIndex, int Size) : base()
		{
			FObj = Obj;
			FBuffer = SBUtils.__Global.CloneArray(Buffer, StartIndex, Size);
		}
		
		public override void  Destroy()
		{
			FObj = null;
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			base.Destroy();
		}
		
		public TElDTLSServer Obj { get { return FObj; } }
		
		public byte[] Buffer { get { return FBuffer; } }
	}
}
