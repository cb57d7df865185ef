using System.IO;

namespace SBOfficeCommon
{
	/// <summary>
	/// Asks the application for a stream to hold a temporary copy of ExpectedSize bytes; left
	/// null, the package uses memory. FreeOnClose says whether the package frees it.
	/// </summary>
	public delegate void TSBOfficeCreateTemporaryStreamEvent(object Sender, ulong ExpectedSize, ref Stream Stream, ref bool FreeOnClose);
}
