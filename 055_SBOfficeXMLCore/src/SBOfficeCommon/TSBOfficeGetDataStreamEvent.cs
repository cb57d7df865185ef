using System.IO;

namespace SBOfficeCommon
{
	/// <summary>
	/// Asks the application for the stream of the entry at Path (a package kept in a folder or
	/// elsewhere outside the package's own storage).
	/// </summary>
	public delegate void TSBOfficeGetDataStreamEvent(object Sender, string Path, ref Stream Result);
}
