using System;
using System.Collections.Generic;
using SBUtils;

namespace SBFTPSServer {
	/// <summary>
	/// The reply texts of the FTPS server (RFC 959, 2228, 2428, 3659), keyed by reply code and
	/// command. GetMessage looks for the command's own text first, then for the code's; the
	/// server fills the placeholders %cmd%, %param%, %dir%, %address%, %path%, %pos%, %status%
	/// and %code%.
	/// </summary>
	public class TElFTPSServerMessageTable : TSBDisposableBase
	{
		protected internal Dictionary<string, string> FMessages = new Dictionary<string, string>();
		protected internal string FGreeting = "";

		public void SetDefaults()
		{
			FMessages.Clear();
			FGreeting = "FTP server ready.";
			string[] Table = {
				"200", "", "%cmd% command okay.",
				"200", "STAT", "Status of %param%:\n%status%\nEnd of status.",
				"211", "FEAT", "Extensions supported:",
				"212", "STAT", "Status of %param%:\n%status%End of status.",
				"213", "STAT", "Status of %param%:\n%status%End of status.",
				"214", "HELP", "The following commands are recognized:\n ABOR ACCT ALLO APPE AUTH CCC CDUP CWD DELE EPRT EPSV FEAT HELP HOST LIST MDTM MKD MLSD MLST MODE NLST NOOP OPTS PASS PASV PBSZ PORT PROT PWD QUIT REIN REST RETR RMD RNFR RNTO SITE SIZE STAT STOR STRU SYST TYPE USER\n%code% Help OK.",
				"220", "", "Service ready for new user.",
				"221", "", "Goodbye.",
				"225", "", "Data connection open; no transfer in progress.",
				"226", "", "Closing data connection; transfer complete.",
				"226", "ABOR", "Abort command successful.",
				"227", "PASV", "Entering Passive Mode %address%.",
				"229", "", "Entering Extended Passive Mode (%param%).",
				"230", "", "User logged in, proceed.",
				"234", "", "AUTH command okay; starting TLS connection.",
				"250", "", "Requested file action okay, completed.",
				"250", "MLST", "Listing %path%",
				"257", "PWD", "\"%dir%\" is the current directory.",
				"257", "XPWD", "\"%dir%\" is the current directory.",
				"257", "", "\"%dir%\" created.",
				"125", "", "Data connection already open; transfer starting.",
				"150", "", "File status okay; about to open data connection.",
				"331", "", "User name okay, need password.",
				"332", "", "Need account for login.",
				"350", "REST", "Restarting at %pos%. Send STORE or RETRIEVE to initiate transfer.",
				"350", "", "Requested file action pending further information.",
				"421", "", "Service not available, closing control connection.",
				"425", "", "Can't open data connection.",
				"426", "", "Connection closed; transfer aborted.",
				"450", "", "Requested file action not taken.",
				"451", "", "Requested action aborted: local error in processing.",
				"452", "", "Requested action not taken. Insufficient storage space in system.",
				"500", "", "Syntax error, command unrecognized.",
				"501", "", "Syntax error in parameters or arguments.",
				"502", "", "Command not implemented.",
				"503", "", "Bad sequence of commands.",
				"504", "", "Command not implemented for that parameter.",
				"522", "", "Network protocol not supported, use (%param%).",
				"530", "", "Not logged in.",
				"533", "", "Command protection level denied for policy reasons.",
				"534", "", "Request denied for policy reasons.",
				"550", "", "Requested action not taken. File unavailable."
			};
			for (int i = 0; i < Table.Length; i += 3)
				FMessages[Table[i] + " " + Table[i + 1]] = Table[i + 2];
		}

		/// <summary>
		/// The text for Code answering Command; an empty string where the table has none.
		/// </summary>
		public string GetMessage(int Code, string Command)
		{
			string Result;
			if (FMessages.TryGetValue(Code.ToString() + " " + (Command ?? "").ToUpperInvariant(), out Result)
				|| FMessages.TryGetValue(Code.ToString() + " ", out Result))
				return Result;
			return "";
		}

		public string Greeting { get { return FGreeting; } set { FGreeting = value; } }
	}
}
