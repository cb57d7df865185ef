using System.IO;

namespace SBOfficeCommon
{
	/// <summary>
	/// A temporary stream that the application gave is no longer needed.
	/// </summary>
	public delegate void TSBOfficeCloseTemporaryStreamEvent(object Sender, Stream Stream);
}
