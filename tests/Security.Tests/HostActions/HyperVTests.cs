using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>
	/// Part 007: the hypervisor actions. WMI is Windows-only: under Mono they run up to the probe for the
	/// hypervisor's WMI namespace, which reports the failure; the checks before it run in full.
	/// </summary>
	public class HyperVTests : HostActionTest
	{
		private const string CheckState = "HyperVActions.HyperVCheckVMState";
		private const string Apply = "HyperVActions.HyperVApplySnapshot";
		private const string Create = "HyperVActions.HyperVCreateSnapshot";
		private static readonly string[] Local = { "UseGlobalHost=false", "Hostname=localhost", "UseAuthentication=false", "UseGlobalAuthentication=false", "ConnectionTimeout=0", "VirtualMachineName=agent" };

		[Fact]
		public void CheckingAStateRunsUpToTheWmiProbe()
		{
			Assert.False(Run(CheckState, Join(Local, "IsOutputToVariable=true", "OutputVariable=STATE", "IsFailIfNotFound=true")));
			Assert.True(Logged("Information: Host is local machine."));
			Assert.True(LoggedStart("Error: Error: Unable to locate WMI namespaces required for virtual machine interaction"));
		}

		[Fact]
		public void ApplyingASnapshotRunsUpToTheWmiProbe()
		{
			Assert.False(Run(Apply, Join(Local, "IsMostRecentSnapshot=false", "SnapshotName=before-tests")));
			Assert.True(LoggedStart("Error: Error: Unable to locate WMI namespaces required for virtual machine interaction"));
		}

		[Fact]
		public void ValidationChecksHostCredentialsAndNames()
		{
			Host.GetOptions("Other", "Hyper V Options").SetText("DefaultUsername", "admin");
			Assert.False(Validate(Apply, "UseGlobalHost=true", "UseAuthentication=true", "UseGlobalAuthentication=true", "IsMostRecentSnapshot=false"));
			Assert.True(Logged("Invalid Default Hyper V Server: You must provide the name of a Default Hyper V Server to connect to."));
			Assert.True(Logged("Invalid Specific Snapshot: To apply a specific snapshot you must provide the name of a snapshot to restore."));

			Assert.False(Validate(Create, "UseGlobalHost=false", "Hostname=hv01", "UseAuthentication=true", "UseGlobalAuthentication=false", "Username=admin", "IsSaveSnapshotName=true"));
			Assert.True(Logged("Invalid Credentials: To use credentials you must specify a username and a password."));
			Assert.True(Logged("Invalid Save Snapshot Name: You must specify a variable to save the snapshot name into."));
		}

		[Fact]
		public void ExpandedValuesAreCheckedBeforeConnecting()
		{
			Host.Variables["HOST"] = " ";
			Assert.False(Run(CheckState, Join(Local, "Hostname=%HOST%", "IsOutputToVariable=false", "IsFailIfNotFound=true")));
			Assert.True(Logged("Error: The value for Hyper V Server contains an empty value,"));

			Host.Variables["PASSWORD"] = "";
			Host.GetOptions("Other", "Hyper V Options").SetText("DefaultUsername", "%HOST%");
			Host.GetOptions("Other", "Hyper V Options").SetText("DefaultToken", "%PASSWORD%");
			Assert.False(Run(Create, Join(Local, "UseAuthentication=true", "UseGlobalAuthentication=true", "IsSaveSnapshotName=false")));
			Assert.True(Logged("Error: The value provided for username is empty."));
			Assert.True(Logged("Error: The value provided for password is empty."));

			Host.Variables["SNAPSHOT"] = "";
			Assert.False(Run(Apply, Join(Local, "IsMostRecentSnapshot=false", "SnapshotName=%SNAPSHOT%")));
			Assert.True(Logged("Error: The snapshot value provided contains an empty value."));
		}
	}
}
