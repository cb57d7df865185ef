namespace SBSSHTerm
{
	/// <summary>
	/// The terminal that a shell or command channel asks the server for (pty-req): its type and
	/// size in characters and pixels.
	/// </summary>
	public partial class TElTerminalInfo : System.ComponentModel.Component, System.IDisposable
	{
		public TElTerminalInfo() : base()
		{
		}

		public TElTerminalInfo(System.ComponentModel.Component AOwner) : this()
		{
		}

		public string TerminalType { get; set; } = "vt100";
		public int Cols { get; set; } = 80;
		public int Rows { get; set; } = 24;
		public int Width { get; set; }
		public int Height { get; set; }
	}
}
