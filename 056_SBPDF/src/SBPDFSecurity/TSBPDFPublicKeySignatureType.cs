namespace SBPDFSecurity {
	
	/// <summary>
	/// Specifies a type of signature to use for signing a document.
	/// </summary>
	public enum TSBPDFPublicKeySignatureType : int {
		
		/// <summary>
		/// X509 certificate and RSA key with SHA-1 in signature.
		/// </summary>
		pstX509RSASHA1,
		
		/// <summary>
		/// PKCS7-encoded signature with SHA-1 hash of data used.
		/// </summary>
		pstPKCS7SHA1
	}
}
