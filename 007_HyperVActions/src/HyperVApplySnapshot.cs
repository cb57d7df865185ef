/*
 * Restores a virtual machine to a snapshot over Hyper-V WMI, using either the newest snapshot or
 * one chosen by name. Execute first runs the shared base checks. It then builds a management scope
 * and detects the WMI version, finds the VM and gets the snapshot service, returning false at the
 * first step that yields null. The apply step is passed as a delegate to InvokeSnapshotMethod,
 * which calls back into InvokeApplySnapshot to locate the snapshot and invoke the version-specific
 * WMI method. ProcessSnapshotResults then turns the returned parameters into the action's outcome
 * under the label Apply.
 */
namespace HyperVActions
{
    using System;
    using System.Management;
    using RentaRel.CustomActionApi;

    internal class HyperVApplySnapshot : HyperVSnapshotBase
    {
        #region Properties

        private const string Property_IsMostRecentSnapshot = "IsMostRecentSnapshot";

        private const string Property_SnapshotName = "SnapshotName";

        /// <summary>
        /// The raw property value is cast directly, so it must hold a bool. When true, SnapshotName
        /// is ignored and the newest snapshot is targeted.
        /// </summary>
        public bool IsMostRecentSnapshot => (bool)this.GetProperty(HyperVApplySnapshot.Property_IsMostRecentSnapshot);

        /// <summary>
        /// Expanded on every read, so an expression in the property is resolved at run time, while
        /// Validate only sees the unexpanded text.
        /// </summary>
        public string SnapshotName => this.ExpandProperty(HyperVApplySnapshot.Property_SnapshotName);

        #endregion

        /// <inheritdoc />
        public override bool Execute()
        {
            if (!base.Execute())
            {
                return false;
            }

            // This checks the expanded name, not the raw property that Validate checks. A property
            // holding an expression that expands to empty therefore passes Validate but stops
            // here.
            if (!this.IsMostRecentSnapshot && string.IsNullOrEmpty(this.SnapshotName))
            {
                this.SendMessage("The snapshot value provided contains an empty value.", MessageType.Error);
                return false;
            }

            try
            {
                this.SendMessage("Determining HyperV version...", MessageType.Progress);

                // The scope lookup sets wmiVersion, and it is carried into every later step so
                // each step picks matching WMI class and method names.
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
                // affectedSnapshot comes back as the name actually chosen. With
                // IsMostRecentSnapshot set, it is the newest snapshot's ElementName rather than
                // the possibly empty SnapshotName.
                var result = this.InvokeSnapshotMethod(virtualSystemService, hyperV, wmiVersion, this.InvokeApplySnapshot, out var affectedSnapshot);

                return this.ProcessSnapshotResults(result, scope, hyperV, affectedSnapshot, "Apply");
            }
            catch (Exception ex)
            {
                this.SendMessage("Create Snapshot Failed. " + ex.Message, MessageType.Error);
                return false;
            }
        }

        /// <inheritdoc />
        public override void Validate()
        {
            base.Validate();

            if (!this.IsMostRecentSnapshot && string.IsNullOrEmpty(this.GetString(HyperVApplySnapshot.Property_SnapshotName)))
            {
                this.SendValidationError("Specific Snapshot", "To apply a specific snapshot you must provide the name of a snapshot to restore.");
            }
        }

        private ManagementBaseObject InvokeApplySnapshot(ManagementObject virtualSystemService, RentaRelHyperV hyperV, HyperVWMIVersion wmiVersion, out string affectedSnapshot)
        {
            // Set before any lookup so that the out parameter holds the requested name even when
            // the method returns null early.
            affectedSnapshot = this.SnapshotName;
            ManagementObject snapshot;
            if (this.IsMostRecentSnapshot)
            {
                snapshot = HyperVBaseAction.GetMostRecentSnapshot(hyperV.VM, wmiVersion);
                if (snapshot == null)
                {
                    this.SendMessage("Unable to get most recent snapshot for Virtual Machine '" + this.VirtualMachineName + "'.", MessageType.Error);
                    return null;
                }

                // The newest snapshot's ElementName is reported back to the caller and shown in
                // the progress message below.
                affectedSnapshot = snapshot["ElementName"].ToString();
            }
            else
            {
                // Names match case-insensitively, and the first snapshot with that name is used.
                snapshot = HyperVBaseAction.GetSpecifiedSnapshot(hyperV.VM, this.SnapshotName);

                if (snapshot == null)
                {
                    this.SendMessage("Unable to find snapshot '" + this.SnapshotName + "' for Virtual Machine '" + this.VirtualMachineName + "'.", MessageType.Error);
                    return null;
                }

                affectedSnapshot = this.SnapshotName;
            }

            this.SendMessage("Attempting to apply snapshot '" + affectedSnapshot + "' to Virtual Machine '" + this.VirtualMachineName + "'...", MessageType.Progress);

            ManagementBaseObject result;
            // Version 1 needs both the snapshot path and the VM path, while version 2 needs only
            // the snapshot path. Both pass WMI object paths as strings and return the method's
            // out-parameter object to InvokeSnapshotMethod. Any other version throws.
            switch (wmiVersion)
            {
                case HyperVWMIVersion.HyperV1:
                    result = virtualSystemService.GetMethodParameters("ApplyVirtualSystemSnapshot");
                    result["SnapshotSettingData"] = snapshot.Path.Path;
                    result["ComputerSystem"] = hyperV.VM.Path.Path;
                    return virtualSystemService.InvokeMethod("ApplyVirtualSystemSnapshot", result, null);
                case HyperVWMIVersion.HyperV2:
                    result = virtualSystemService.GetMethodParameters("ApplySnapshot");
                    result["Snapshot"] = snapshot.Path.Path;
                    return virtualSystemService.InvokeMethod("ApplySnapshot", result, null);
                default:
                    throw new ArgumentOutOfRangeException(nameof(wmiVersion));
            }
        }
    }
}
