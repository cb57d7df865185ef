using System;
using System.Management.Automation.Runspaces;

namespace RentaRel.PowershellHost
{
    /// <summary>
    /// One script-runner session: a runspace opened when the controller is made, so a controller taken from the
    /// pool is ready to run scripts.
    /// </summary>
    internal class RunspaceController : IDisposable
    {
        public RunspaceController()
        {
            Runspace = RunspaceFactory.CreateRunspace();
            Runspace.Open();
        }

        public Runspace Runspace { get; }

        public void Dispose()
        {
            Runspace.Dispose();
        }
    }
}
