namespace SBSSHCommon
{
	/// <summary>
	/// What holds a list of auth handlers (an SSH client or server, or a component built on one).
	/// </summary>
	public interface IElSSHAuthHandlerContainer
	{
	}
}
