using System.Runtime.Serialization;
using RentaRel.PowershellHost;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>
	/// Part 013: the pool of script-runner sessions. PowerShell doesn't run under Mono: the tests load the types from
	/// PowerShellStandard's reference assembly, and the controller is made without opening a runspace.
	/// </summary>
	public class PowershellHostTests
	{
		[Fact]
		public void AReturnedSessionIsTakenAgain()
		{
			var session = (RunspaceController)FormatterServices.GetUninitializedObject(typeof(RunspaceController));
			RunspacePool.ReturnRunspace(session);
			Assert.Same(session, RunspacePool.GetRunspace());
		}
	}
}
