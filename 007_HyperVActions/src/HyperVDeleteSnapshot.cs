/*
 * Removes a virtual machine snapshot over Hyper-V WMI, either the newest snapshot or one chosen by
 * name. Execute runs the shared base checks and then requires a snapshot name unless the newest is
 * targeted. It builds a scope with version detection, finds the VM and gets the snapshot service,
 * returning false at the first null. InvokeDeleteSnapshot is passed as the callback to
 * InvokeSnapshotMethod, which locates the snapshot and calls the version-specific removal method.
 * ProcessSnapshotResults then judges the outcome under the label Delete.
 */
namespace HyperVActions
{
    using System;
    using System.Management;
    using RentaRel.CustomActionApi;

    internal class HyperVDeleteSnapshot : HyperVSnapshotBase
    {
        #region Properties

        private const string Property_IsMostRecentSnapshot = "IsMostRecentSnapshot";

        private const string Property_SnapshotName = "SnapshotName";

        public bool IsMostRecentSnapshot => (bool)this.GetProperty(HyperVDeleteSnapshot.Property_IsMostRecentSnapshot);
        /// <summary>
        /// Expanded on every read, so the name used at run time can differ from the raw text that
        /// Validate checks.
        /// </summary>
        public string SnapshotName => this.ExpandProperty(HyperVDeleteSnapshot.Property_SnapshotName);

        #endregion

        /// <inheritdoc />
        public override bool Execute()
        {
            // First perform standard checks
            if (!base.Execute())
            {
                return false;
            }

            // Check we have more detail.
            if (!this.IsMostRecentSnapshot && string.IsNullOrEmpty(this.SnapshotName))
            {
                this.SendMessage("The snapshot value provided contains an empty value.", MessageType.Error);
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
                // An instance method is passed because the callback reads IsMostRecentSnapshot and
                // SnapshotName. The out name reports which snapshot was actually chosen.
                var result = this.InvokeSnapshotMethod(virtualSystemService, hyperV, wmiVersion, this.InvokeDeleteSnapshot, out var affectedSnapshot);

                return this.ProcessSnapshotResults(result, scope, hyperV, affectedSnapshot, "Delete");
            }
            catch (Exception ex)
            {
                this.SendMessage("Create Snapshot Failed. " + ex.Message, MessageType.Error);
                return false;
            }
        }

        private ManagementBaseObject InvokeDeleteSnapshot(ManagementObject virtualSystemService, RentaRelHyperV hyperV, HyperVWMIVersion wmiVersion, out string affectedSnapshot)
        {
            // Set before any lookup so that the out parameter holds the requested name even when
            // the method returns null early.
            affectedSnapshot = this.SnapshotName;

            ManagementBaseObject result;
            ManagementObject snapshot;
            if (this.IsMostRecentSnapshot)
            {
                snapshot = HyperVBaseAction.GetMostRecentSnapshot(hyperV.VM, wmiVersion);
                if (snapshot == null)
                {
                    this.SendMessage("Unable to get most recent snapshot for Virtual Machine '" + this.VirtualMachineName + "'.", MessageType.Error);
                    return null;
                }

                // With the newest snapshot targeted, its ElementName replaces the requested name
                // for the progress message and the caller.
                affectedSnapshot = snapshot["ElementName"].ToString();
            }
            else
            {
                // Names match case-insensitively, and the first snapshot with the given name is
                // the one deleted.
                snapshot = HyperVBaseAction.GetSpecifiedSnapshot(hyperV.VM, this.SnapshotName);

                if (snapshot == null)
                {
                    this.SendMessage("Unable to find snapshot '" + this.SnapshotName + "' for Virtual Machine '" + this.VirtualMachineName + "'.", MessageType.Error);
                    return null;
                }

                affectedSnapshot = this.SnapshotName;
            }

            this.SendMessage("Attempting to delete snapshot '" + affectedSnapshot + "' from Virtual Machine '" + this.VirtualMachineName + "'...", MessageType.Progress);

            // Version 1 calls RemoveVirtualSystemSnapshot with SnapshotSettingData, and version 2
            // calls DestroySnapshot with AffectedSnapshot. Both take only the snapshot's WMI path,
            // and any other version throws.
            switch (wmiVersion)
            {
                case HyperVWMIVersion.HyperV1:
                    result = virtualSystemService.GetMethodParameters("RemoveVirtualSystemSnapshot");
                    result["SnapshotSettingData"] = snapshot.Path.Path;
                    return virtualSystemService.InvokeMethod("RemoveVirtualSystemSnapshot", result, null);
                case HyperVWMIVersion.HyperV2:
                    result = virtualSystemService.GetMethodParameters("DestroySnapshot");
                    result["AffectedSnapshot"] = snapshot.Path.Path;
                    return virtualSystemService.InvokeMethod("DestroySnapshot", result, null);
                default:
                    throw new ArgumentOutOfRangeException(nameof(wmiVersion));
            }
        }

        /// <inheritdoc />
        public override void Validate()
        {
            base.Validate();

            // Checks the raw property, so an entry that expands to empty passes here and is caught
            // in Execute instead.
            if (!this.IsMostRecentSnapshot && string.IsNullOrEmpty(this.GetString(HyperVDeleteSnapshot.Property_SnapshotName)))
            {
                this.SendValidationError("Specific Snapshot", "To apply a specific snapshot you must provide the name of a snapshot to delete.");
            }
        }
    }
}
