namespace SBPDFCore {
	
	/// <summary>
	///  This event is periodically called while loading, assembling and signing operations
	///  are in progress.
	/// </summary>
	public delegate void TSBPDFProgressEvent(System.Object Sender, int Percent, ref bool Cancel);
}
