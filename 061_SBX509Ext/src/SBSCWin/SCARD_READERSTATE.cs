namespace SBSCWin
{
	/// <summary>
	/// A reader's name and the state PC/SC last reported for it (SCARD_STATE_ flags and the card's
	/// answer to reset).
	/// </summary>
	public struct SCARD_READERSTATE
	{
		public string szReader;
		public uint dwCurrentState;
		public uint dwEventState;
		public byte[] rgbAtr;
	}
}
