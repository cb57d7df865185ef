namespace SBPDFSecurity {
	/// <summary>
	/// PKCS7-specific error; FErrorInfo is never set by the constructor shown, so ErrorInfo stays
	/// null unless a subclass sets it.
	/// </summary>
	public class EElPDFPublicKeySecurityHandlerPKCS7Error : EElPDFPublicKeySecurityHandlerError {
		protected string FErrorInfo;
		public EElPDFPublicKeySecurityHandlerPKCS7Error(string AMessage) : base(AMessage) {
		}
		public string ErrorInfo {
			get {
				return FErrorInfo;
			}
		}
	}
}
