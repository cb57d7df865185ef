namespace SBJKS
{
	/// <summary>
	/// Asked when a key entry's password (Password) does not decrypt it: the handler puts another
	/// password in NewPassword and returns true to try again, or false to give up.
	/// </summary>
	public delegate bool TElJKSPasswordEvent(string Password, ref string NewPassword);
}
