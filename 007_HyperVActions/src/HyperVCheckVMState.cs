/*
 * Reports the current state of a named virtual machine and can store that state's text in a
 * variable. Execute runs the base checks, opens a WMI scope and queries every Msvm_ComputerSystem
 * object on the host. It hands the results to GetVmDetails, which finds the VM by name and reports
 * its state. IsFailIfNotFound decides whether a missing VM fails the action or only produces a
 * warning.
 */
namespace HyperVActions
{
    using System;
    using System.Management;
    using RentaRel.CustomActionApi;

    public class HyperVCheckVMState : HyperVBaseAction
    {
        #region Properties

        private const string Property_IsOutputToVariable = "IsOutputToVariable";
        private const string Property_OutputVariable = "OutputVariable";

        private bool IsOutputToVariable => (bool)this.GetProperty(HyperVCheckVMState.Property_IsOutputToVariable);

        private string OutputVariable => this.GetString(HyperVCheckVMState.Property_OutputVariable);

        #endregion

        #region Properties

        private const string Property_IsFailIfNotFound = "IsFailIfNotFound";

        private bool IsFailIfNotFound => (bool)this.GetProperty(HyperVCheckVMState.Property_IsFailIfNotFound);

        #endregion

        /// <inheritdoc />
        public override bool Execute()
        {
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

                // The query lists all computer systems and the name match is done in code, so the
                // VM name never appears in the query text.
                var query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem");
                var searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection vms;
                try
                {
                    // Query errors are reported under the VM's name and end the action with false,
                    // before any matching is tried.
                    vms = searcher.Get();
                }
                catch (Exception ex)
                {
                    this.SendMessage("Failed to find Virtual Machine '" + this.VirtualMachineName + "' Error: " + ex.Message, MessageType.Error);
                    return false;
                }

                return this.GetVmDetails(vms);
            }
            catch (Exception ex)
            {
                this.SendMessage("Check VM State Failed. " + ex.Message, MessageType.Error);
                return false;
            }
        }

        /// <inheritdoc />
        public override void Validate()
        {
            base.Validate();

            // Only the raw variable name is checked. If the name is empty at run time,
            // SaveStateToVariable sends a warning instead of failing.
            if (this.IsOutputToVariable && string.IsNullOrEmpty(this.GetString(HyperVCheckVMState.Property_OutputVariable)))
            {
                this.SendValidationError("Output State To Variable", "You must specify the name of the variable to save the state into.");
            }
        }

        private bool GetVmDetails(ManagementObjectCollection vmCollection)
        {
            var vmFound = false;
            // Names are compared case-insensitively. A VM whose name matches but whose
            // EnabledState is missing or not an integer is skipped, and the search continues.
            foreach (ManagementObject vm in vmCollection)
            {
                if (vm["ElementName"] != null &&
                    string.Equals(this.VirtualMachineName.ToLower(), vm["ElementName"].ToString().ToLower()))
                {
                    if (vm["ElementName"] != null &&
                        vm["EnabledState"] != null &&
                        int.TryParse(vm["EnabledState"].ToString(), out var stateInt))
                    {
                        var message = string.Format("Virtual Machine {0} is currently {1}.", vm["ElementName"], GetMachineState(stateInt));
                        // The state is saved before the message is sent, and the loop stops at the
                        // first matching VM that yields a parsable state.
                        this.SaveStateToVariable(stateInt);
                        this.SendMessage(message, MessageType.Message);
                        vmFound = true;
                        break;
                    }
                }
            }

            if (vmFound)
            {
                // we found it so return true
                return true;
            }

            // A missing VM fails the action only when IsFailIfNotFound is set. Otherwise a warning
            // is sent and the action still returns true.
            if (this.IsFailIfNotFound)
            {
                var errorMessage = "Could not find Virtual Machine: " + this.VirtualMachineName + " on Hyper V Server: " + this.Hostname + ".";
                this.SendMessage(errorMessage, MessageType.Error);
                return false;
            }

            this.SendMessage("Unable to find Virtual Machine '" + this.VirtualMachineName + "' on host '" + this.Hostname + "'.", MessageType.Warning);
            return true;
        }

        private void SaveStateToVariable(int machineState)
        {
            if (!this.IsOutputToVariable)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.OutputVariable))
            {
                // Stores the state's text from GetMachineState, not the number. For example,
                // EnabledState 3 is saved as Stopped.
                this.Context.SetVariable(this.OutputVariable, GetMachineState(machineState));
                this.SendMessage("Saved the state of virtual machine '" + this.VirtualMachineName + "' into variable '" + this.OutputVariable + "'.", MessageType.Progress);
            }
            else
            {
                this.SendMessage("No variable has been specified for the output of the Virtual Machine state.", MessageType.Warning);
            }
        }
    }
}
