/*
 * Takes a new snapshot of a virtual machine over Hyper-V WMI and can save the new snapshot's name
 * into a variable. Execute follows the same chain as the other snapshot actions: base checks,
 * management scope with version detection, VM lookup and the snapshot service. It then calls
 * InvokeSnapshotMethod with InvokeCreateSnapshot as the callback, and ProcessSnapshotResults under
 * the label Create. The create call itself supplies no name, so the name is looked up from the VM
 * after a successful result.
 */
namespace HyperVActions
{
    using System;
    using System.Management;
    using RentaRel.CustomActionApi;

    /// <summary>
    /// A SelneLio action that can create a snapshot on HyperVM.
    /// </summary>
    internal class HyperVCreateSnapshot : HyperVSnapshotBase
    {
        #region Properties

        private const string Property_IsSaveSnapshotName = "IsSaveSnapshotName";

        private const string Property_OutputVariable = "OutputVariable";

        public bool IsSaveSnapshotName => (bool)this.GetProperty(HyperVCreateSnapshot.Property_IsSaveSnapshotName);

        public string OutputVariable => this.GetString(HyperVCreateSnapshot.Property_OutputVariable);

        #endregion

        /// <inheritdoc />
        public override bool Execute()
        {
            // First perform standard checks
            if (!base.Execute())
            {
                return false;
            }

            try
            {
                this.SendMessage("Determining HyperV version...", MessageType.Progress);

                var scope = this.GetManagementScope(out var wmiVersion);
                if (scope == null)
                {
                    return false;
                }

                var hyperV = this.GetVmManagementObject(scope, wmiVersion);

                if (hyperV == null)
                {
                    return false;
                }

                var virtualSystemService = HyperVSnapshotBase.GetVirtalSystemSnapshotService(wmiVersion, scope);
                if (virtualSystemService == null)
                {
                    this.SendMessage("Error: Virtual System Management Service object not found.", MessageType.Error);
                    return false;
                }

                this.SendMessage("Attempting to create a snapshot of Virtual Machine " + this.VirtualMachineName + "...", MessageType.Progress);
                // A static method group is passed as the callback, since creating a snapshot needs
                // no snapshot name or other instance state.
                var result = this.InvokeSnapshotMethod(virtualSystemService, hyperV, wmiVersion, HyperVCreateSnapshot.InvokeCreateSnapshot, out var affectedSnapshot);

                if (this.ProcessSnapshotResults(result, scope, hyperV, affectedSnapshot, "Create"))
                {
                    // InvokeCreateSnapshot sets an empty name, so after success the name is read
                    // from the VM, using the version stored on the wrapper.
                    if (string.IsNullOrEmpty(affectedSnapshot))
                    {
                        affectedSnapshot = HyperVSnapshotBase.GetSnapshotName(hyperV.VM, hyperV.WMIVersion);
                    }

                    if (this.IsSaveSnapshotName)
                    {
                        // The variable is written only after a successful create, so a failed
                        // create leaves it untouched.
                        this.Context.SetVariable(this.OutputVariable, affectedSnapshot);
                        this.SendMessage("Saved name of new snapshot '" + affectedSnapshot + "' into variable '" + this.OutputVariable + "'.", MessageType.Progress);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                this.SendMessage("Create Snapshot Failed. " + ex.Message, MessageType.Error);
                return false;
            }
        }

        private static ManagementBaseObject InvokeCreateSnapshot(ManagementObject virtualSystemService, RentaRelHyperV hyperV, HyperVWMIVersion wmiVersion, out string affectedSnapshot)
        {
            affectedSnapshot = string.Empty;
            ManagementBaseObject result;
            // Version 1 passes only the VM path, as SourceSystem. Version 2 passes it as
            // AffectedSystem together with SnapShotType 2 and empty SnapShotSettings. Any other
            // version throws.
            switch (wmiVersion)
            {
                case HyperVWMIVersion.HyperV1:
                    result = virtualSystemService.GetMethodParameters("CreateVirtualSystemSnapshot");
                    result["SourceSystem"] = hyperV.VM.Path.Path;
                    return virtualSystemService.InvokeMethod("CreateVirtualSystemSnapshot", result, null);

                case HyperVWMIVersion.HyperV2:
                    result = virtualSystemService.GetMethodParameters("CreateSnapshot");
                    result["AffectedSystem"] = hyperV.VM.Path.Path;
                    result["SnapShotType"] = 2;
                    result["SnapShotSettings"] = string.Empty;
                    return virtualSystemService.InvokeMethod("CreateSnapshot", result, null);
                default:
                    throw new ArgumentOutOfRangeException(nameof(wmiVersion));
            }
        }

        /// <inheritdoc />
        public override void Validate()
        {
            base.Validate();

            // The raw variable name is required only when saving the snapshot name is turned on.
            if (this.IsSaveSnapshotName && string.IsNullOrEmpty(this.GetString(HyperVCreateSnapshot.Property_OutputVariable)))
            {
                this.SendValidationError("Save Snapshot Name", "You must specify a variable to save the snapshot name into.");
            }
        }
    }
}
