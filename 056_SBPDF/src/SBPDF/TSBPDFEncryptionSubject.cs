namespace SBPDF {
	/// <summary>
	///  Describes the encryption subject type.
	/// </summary>
	public enum TSBPDFEncryptionSubject {
		/// <summary>
		/// Selects whether a stream or a string object is being encrypted.
		/// </summary>
		esStream,
		esString
	}
}
