/*
 * Adds an SSH tunnel type to the designer toolbox that only forwards its parameterless and owner
 * constructors to TElCustomSSHTunnel.
 */
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace SBSSHCommon
{
	#region TElAuthenticationAgentSSHTunnel
	[ToolboxItem(true)]
	public class TElAuthenticationAgentSSHTunnel : TElCustomSSHTunnel
	{
		public TElAuthenticationAgentSSHTunnel():base()
		{
		}
		public TElAuthenticationAgentSSHTunnel(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}
	}
	#endregion
}
