/*
 * Defines a handler type that outputs a stream and a flag, and three stub source kinds.
 */
namespace MelnoDex
{
	public delegate void TSBZIPGetStubStreamEvent(object Sender, out System.IO.Stream Stream, out bool FreeStub);

	public enum TSBZIPStubSource
	{
		ssStream = 0, ssFile = 1, ssResource = 2
	}
}
