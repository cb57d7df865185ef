namespace HyperVActions
{
    using System.Management;
    using System.Threading;
    using RentaRel.CustomActionApi;

    /// <summary>
    /// Base of the snapshot actions: finds the service that takes snapshots, calls one of its methods and follows
    /// the job it starts to the end.
    /// </summary>
    public abstract class HyperVSnapshotBase : HyperVBaseAction
    {
        /// <summary>
        /// Calls one snapshot method of the service; affectedSnapshot names the snapshot it acts on. Null means
        /// the call was not made, after an error was sent.
        /// </summary>
        protected delegate ManagementBaseObject SnapshotMethod(ManagementObject virtualSystemService, RentaRelHyperV hyperV, HyperVWMIVersion wmiVersion, out string affectedSnapshot);

        private const int ReturnCompleted = 0;
        private const int ReturnJobStarted = 4096;
        private const int JobStarting = 3;
        private const int JobRunning = 4;
        private const int JobCompleted = 7;

        /// <summary>
        /// Version 1 takes snapshots through Msvm_VirtualSystemManagementService, version 2 through
        /// Msvm_VirtualSystemSnapshotService. Null when the host has none.
        /// </summary>
        protected static ManagementObject GetVirtalSystemSnapshotService(HyperVWMIVersion wmiVersion, ManagementScope scope)
        {
            var className = wmiVersion == HyperVWMIVersion.HyperV1 ? "Msvm_VirtualSystemManagementService" : "Msvm_VirtualSystemSnapshotService";
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM " + className)))
            {
                foreach (ManagementObject service in searcher.Get())
                {
                    return service;
                }
            }

            return null;
        }

        /// <summary>
        /// The name of the machine's most recent snapshot, or null when it has none.
        /// </summary>
        protected static string GetSnapshotName(ManagementObject vm, HyperVWMIVersion wmiVersion)
        {
            return HyperVBaseAction.GetMostRecentSnapshot(vm, wmiVersion)?["ElementName"]?.ToString();
        }

        protected ManagementBaseObject InvokeSnapshotMethod(ManagementObject virtualSystemService, RentaRelHyperV hyperV, HyperVWMIVersion wmiVersion, SnapshotMethod method, out string affectedSnapshot)
        {
            return method(virtualSystemService, hyperV, wmiVersion, out affectedSnapshot);
        }

        /// <summary>
        /// Reads the method's return value; for a job it waits until the job ends. True when the operation
        /// completed.
        /// </summary>
        protected bool ProcessSnapshotResults(ManagementBaseObject result, ManagementScope scope, RentaRelHyperV hyperV, string affectedSnapshot, string operation)
        {
            if (result == null)
            {
                return false;
            }

            var returnValue = (uint)result["ReturnValue"];
            if (returnValue == ReturnJobStarted)
            {
                var job = new ManagementObject(scope, new ManagementPath((string)result["Job"]), null);
                job.Get();
                while ((ushort)job["JobState"] == JobStarting || (ushort)job["JobState"] == JobRunning)
                {
                    if (this.Context.IsStopSignalled)
                    {
                        this.SendMessage(operation + " Snapshot was stopped while its job was running.", MessageType.Error);
                        return false;
                    }

                    Thread.Sleep(500);
                    job.Get();
                }

                if ((ushort)job["JobState"] != JobCompleted)
                {
                    this.SendMessage(operation + " Snapshot failed. " + job["ErrorDescription"], MessageType.Error);
                    return false;
                }
            }
            else if (returnValue != ReturnCompleted)
            {
                this.SendMessage(operation + " Snapshot failed with return value " + returnValue + ".", MessageType.Error);
                return false;
            }

            this.SendMessage(operation + " Snapshot '" + affectedSnapshot + "' of Virtual Machine '" + this.VirtualMachineName + "' completed.", MessageType.Success);
            return true;
        }
    }
}
