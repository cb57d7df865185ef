namespace SBSSHCommon
{
	/// <summary>
	/// SSH1 encryption state.
	/// </summary>
	public enum TSSH1State : byte
	{
		/// <summary>
		/// Data is not encrypted.
		/// </summary>
		stNotEncrypted = 0,
		/// <summary>
		/// Data is encrypted.
		/// </summary>
		stEncrypted = 1,
	}

	/// <summary>
	///  Indicates the type of termination a channel is encountering.
	/// </summary>
	public enum TSSHCloseType : byte
	{
		/// <summary>
		/// The channel terminates normally.
		/// </summary>
		ctReturn = 0,
		/// <summary>
		/// The channel terminates with a signal.
		/// </summary>
		ctSignal = 1,
		/// <summary>
		/// The channel has encountered an error.
		/// </summary>
		ctError = 2,
	}

	/// <summary>
	/// Shows the expected receive state.
	/// </summary>
	public enum TSSHReceiveState : byte
	{
		/// <summary>
		/// A record header is expected.
		/// </summary>
		rsRecordHeaderWanted = 0,
		/// <summary>
		/// A record data is expected.
		/// </summary>
		rsRecordWanted = 1,
		/// <summary>
		/// A record Message Authentication Code is expected.
		/// </summary>
		rsMACWanted = 2
	}

	/// <summary>
	/// Specifies the type of a tunnel.
	/// </summary>
	public enum TSSHTunnelType : byte
	{
		/// <summary>
		/// Local port to remote address translation.
		/// </summary>
		ttLocalPortToRemoteAddress = 0,
		/// <summary>
		/// Remote port to local address translation.
		/// </summary>
		ttRemotePortToLocalAddress = 1,
		/// <summary>
		/// X11 forwarding.
		/// </summary>
		ttX11 = 2,
		/// <summary>
		/// Authentication agent forwarding.
		/// </summary>
		ttAuthenticationAgent = 3,
		/// <summary>
		/// Subsystem forwarding.
		/// </summary>
		ttSubsystem = 4,
		/// <summary>
		/// Command forwarding.
		/// </summary>
		ttCommand = 5,
		/// <summary>
		/// Shell forwarding.
		/// </summary>
		ttShell = 6
	}
}
