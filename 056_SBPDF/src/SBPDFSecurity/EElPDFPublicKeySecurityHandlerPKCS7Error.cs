namespace SBPDFSecurity {
	/// <summary>
	/// PKCS7-specific error; FErrorInfo is never set by the constructor shown, so ErrorInfo stays
	/// null unless a subclass sets it.
	/// </summary>
	public class EElPDFPublicKeySecurityHandlerPKCS7Error : EElPDFPublicKeySecurityHandlerError {
		protected string FErrorInfo;
		public EElPDFPublicKeySecurityHandlerPKCS7Error(string AMessage) : base(AMessage) {
		}
		/// <summary>
		/// The message is filled with the error code and the signer's error text, which is kept in
		/// ErrorInfo.
		/// </summary>
		public EElPDFPublicKeySecurityHandlerPKCS7Error(string AMessageFormat, int Code, string Info) : base(string.Format(AMessageFormat, Code, Info)) {
			FErrorInfo = Info;
		}
		public string ErrorInfo {
			get {
				return FErrorInfo;
			}
		}
	}
}
