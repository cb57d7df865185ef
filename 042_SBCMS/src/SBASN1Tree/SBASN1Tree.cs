/*
 * Declares a stream access mode and a callback that fills a caller's buffer on demand.
 */
using System;

namespace SBASN1Tree
{
	public enum TSBASN1StreamAccess : int
	{
		saStoreStream
	}

	public delegate void TSBASN1VirtualDataNeededEvent(object Sender, long StartIndex, byte[] Buffer, int Offset, int MaxSize, ref int Read);
}
