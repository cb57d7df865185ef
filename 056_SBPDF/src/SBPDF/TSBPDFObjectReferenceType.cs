namespace SBPDF {
	
	/// <summary>
	///  Describes the kind of an object reference.
	/// </summary>
	internal enum TSBPDFObjectReferenceType {
		/// <summary>
		/// Distinguishes generic references from references to stream values.
		/// </summary>
		ortGeneric,
		ortStreamValue
	}
}
