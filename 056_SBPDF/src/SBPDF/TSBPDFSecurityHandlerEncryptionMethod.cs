namespace SBPDF {
	
	/// <summary>
	///  Describes the encryption method selected by the standard security handler.
	/// </summary>
	public enum TSBPDFSecurityHandlerEncryptionMethod {
		
		/// <summary>
		///  No encryption (plaintext mode).
		/// </summary>
		emNone,
		
		/// <summary>
		///  The V2 encryption method.
		/// </summary>
		emV2,
		
		/// <summary>
		///  The AESV2 encryption method.
		/// </summary>
		emAESV2,
		
		/// <summary>
		///  The AESV3 encryption method.
		/// </summary>
		emAESV3,
		
		/// <summary>
		///  Unknown (unsupported) encryption method.
		/// </summary>
		emUnknown
	}
}
