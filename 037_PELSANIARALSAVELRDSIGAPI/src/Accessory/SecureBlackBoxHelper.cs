namespace PELSANIA.RALSAVEL.RD.SIG.API.Accessory
{
	/// <summary>
	/// Sets up the signing library's units before documents are read or signed: the PDF engine and
	/// its password, public-key and PAdES security handlers (SignatureInfo reads the PAdES handler's
	/// CMS).
	/// </summary>
	public static class SecureBlackBoxHelper
	{
		public static void InitializeSigning()
		{
			SBPDF.__Global.Initialize();
			SBPDFSecurity.__Global.Initialize();
			SBPAdES.__Global.Initialize();
		}
	}
}
