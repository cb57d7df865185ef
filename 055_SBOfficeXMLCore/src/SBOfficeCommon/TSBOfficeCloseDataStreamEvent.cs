using System.IO;

namespace SBOfficeCommon
{
	/// <summary>
	/// A stream got through TSBOfficeGetDataStreamEvent is no longer needed.
	/// </summary>
	public delegate void TSBOfficeCloseDataStreamEvent(object Sender, Stream Stream);
}
