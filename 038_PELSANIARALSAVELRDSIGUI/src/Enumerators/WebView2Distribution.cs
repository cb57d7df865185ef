namespace PELSANIA.RALSAVEL.RD.SIG.UI.Enumerators
{
	/// <summary>
	/// Where the embedded browser's runtime comes from: none found, the system-wide (Evergreen)
	/// install, or the fixed copy installed with the program.
	/// </summary>
	public enum WebView2Distribution
	{
		None,
		Evergreen,
		FixedRALSAVEL
	}
}
