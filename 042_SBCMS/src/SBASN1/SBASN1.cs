/*
 * Declares callback delegate types for supplying, skipping, reading and writing raw bytes and for
 * reporting each parsed tag header.
 */
using System;

namespace SBASN1
{
	/// <summary>
	/// Size is by reference, so the handler can change the value the caller sees.
	/// </summary>
	public delegate void TSBASN1ReadEvent(object Sender, byte[] Buffer, ref int Size);

	public delegate void TSBASN1SkipEvent(object Sender, ref long Count);

	public delegate void TSBASN1TagHeaderEvent(object Sender, byte TagID, long TagLen, int HeaderLen, bool UndefLen);

	public delegate bool asn1tCallBackFunc
	(
		byte[] Stream,
		short TagType,
		bool TagConstrained,
		byte[] Tag,
		int TagSize,
		int Size,
		byte[] Data,
		int BitRest
	);

	public delegate int asn1tReadFunc(byte[] Stream, byte[] Data, int Size);

	public delegate void asn1tWriteFunc
	(
		byte[] Stream,
		byte[] Data,
		int Size,
		int FromIndex = 0
	);
}
