namespace PELSANIA.RALSAVEL.RD.SIG.API.Accessory
{
	/// <summary>
	/// Sets up the signing library's units before documents are read or signed: the PDF engine and
	/// its password and public-key security handlers (the PAdES handler registers itself when a
	/// signer first creates one).
	/// </summary>
	public static class SecureBlackBoxHelper
	{
		public static void InitializeSigning()
		{
			SBPDF.__Global.Initialize();
			SBPDFSecurity.__Global.Initialize();
		}
	}
}
