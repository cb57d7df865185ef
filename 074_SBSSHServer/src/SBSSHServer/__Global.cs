namespace SBSSHServer
{
	/// <summary>
	/// The SBSSHServer unit's helpers.
	/// </summary>
	public static class __Global
	{
		/// <summary>Parts of the identification of clients with known quirks.</summary>
		internal static readonly byte[] SSH_BUFFER_SECURE_SHELL = SBUtils.__Global.BytesOfString("SSH Secure Shell");
		internal static readonly byte[] SSH_BUFFER_FSECURE_CLIENT = SBUtils.__Global.BytesOfString("F-Secure SSH");

		internal static long G_TickCounter;

		/// <summary>Always true; counts the calls.</summary>
		internal static bool TickCounter()
		{
			G_TickCounter++;
			return true;
		}

		internal static byte[] WriteInt(byte[] S) => SBSSHKeyStorage.__Global.WriteInt(S);

		/// <summary>
		/// The SSH_AUTH_TYPE_ number of an authentication method's name (0 for "none" and names
		/// it doesn't know).
		/// </summary>
		internal static int LookupAuthMethod(byte[] Name)
		{
			switch (SBUtils.__Global.StringOfBytes(Name))
			{
				case "publickey": return SBSSHConstants.__Global.SSH_AUTH_TYPE_PUBLICKEY;
				case "password": return SBSSHConstants.__Global.SSH_AUTH_TYPE_PASSWORD;
				case "hostbased": return SBSSHConstants.__Global.SSH_AUTH_TYPE_HOSTBASED;
				case "keyboard-interactive": return SBSSHConstants.__Global.SSH_AUTH_TYPE_KEYBOARD;
				default: return 0;
			}
		}
	}
}
