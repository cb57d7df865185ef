namespace SBPDFCore {
	
	/// <summary>
	/// Defines the type of an xref entry.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>Generic entry</b> indicates a direct well-known object. 
	/// For such entries, field f1 contains the byte position of the object in the PDF 
	/// document, and field f2 contains the generation number. 
	/// </para>
	/// 
	/// <para>
	/// <b>Object stream entry</b> contains the number of the object stream object, and
	/// the index inside this stream (counting from 0). For this type of entry, the property f1 contains
	/// the stream number, and the property f2 contains the object's index.
	/// </para>
	/// </remarks>
	public enum TPDFXrefEntryType {
		
		/// <summary>
		/// This is the generic (direct) object, stored in the entry's f1 property as an offset inside
		/// the document, and as a generation number in f2.
		/// </summary>
		etGeneric,
		
		/// <summary>
		/// This is the object stream object, with the stream number stored in f1 and the index inside
		/// the stream stored in f2.
		/// </summary>
		etObjStream
	}
}
