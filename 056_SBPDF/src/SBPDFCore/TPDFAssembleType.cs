namespace SBPDFCore {
	
	/// <summary>
	///  Specifies a type of assembling conducted on a PDF document's storage.
	/// </summary>
	public enum TPDFAssembleType {
		
		/// <summary>
		///  Changes in the document are appended to the underlying storage.
		/// </summary>
		atAppendChanges,
		
		/// <summary>
		/// Document is re-assembled entirely.
		/// </summary>
		atReassemble
	}
}
