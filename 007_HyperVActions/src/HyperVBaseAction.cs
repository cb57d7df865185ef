/*
 * Holds the connection and lookup logic shared by the Hyper-V actions. It resolves the host,
 * credentials and VM name from either the shared Hyper V Options or the action's own properties,
 * checks them, and opens a WMI scope on the host. Derived actions call base.Execute first and stop
 * on false. They then call GetManagementScope, which detects the WMI version and builds the scope,
 * and pass that scope and version to GetVmManagementObject and the snapshot helpers. The version
 * value selects the namespace, association classes and method names, and an unknown version raises
 * ArgumentOutOfRangeException.
 */
namespace HyperVActions
{
    using System;
    using System.Management;
    using RentaRel.CustomActionApi;

    public abstract class HyperVBaseAction : StandardAction
    {
        #region Properties

        /// <summary>
        /// The category and name together locate the shared options block that GetOptionString and
        /// GetOptions read the default host, credentials and timeout from.
        /// </summary>
        protected const string Options_Category = "Other";
        protected const string Options_Name = "Hyper V Options";

        // Hyper V Options:
        protected const string Options_Property_DefaultHostname = "DefaultHostname";
        protected const string Options_Property_DefaultUsername = "DefaultUsername";
        protected const string Options_Property_DefaultPassword = "DefaultToken";
        protected const string Options_Property_ConnectionTimeout = "DefaultConnectionTimeout";

        // Action Properties:
        protected const string Property_UseGlobalHost = "UseGlobalHost";
        protected const string Property_UseAuthentication = "UseAuthentication";
        protected const string Property_UseGlobalAuthentication = "UseGlobalAuthentication";
        protected const string Property_Hostname = "Hostname";
        protected const string Property_Username = "Username";
        /// <summary>
        /// The password option and property are both stored under the key Token, and the Password
        /// getter decrypts the stored value before use.
        /// </summary>
        protected const string Property_Password = "Token";
        protected const string Property_VirtualMachineName = "VirtualMachineName";
        protected const string Property_ConnectionTimeout = "ConnectionTimeout";

        protected bool UseGlobalHost => (bool)this.GetProperty(HyperVBaseAction.Property_UseGlobalHost);

        protected bool UseAuthentication => (bool)this.GetProperty(HyperVBaseAction.Property_UseAuthentication);

        protected bool UseGlobalAuthentication => (bool)this.GetProperty(HyperVBaseAction.Property_UseGlobalAuthentication);

        /// <summary>
        /// Reads the host from the shared options when UseGlobalHost is set, otherwise from the
        /// action. Expansion runs only on non-blank text, so null or whitespace is returned
        /// unchanged and rejected later by Execute.
        /// </summary>
        protected string Hostname
        {
            get
            {
                var name = this.UseGlobalHost
                    ? this.GetOptionString(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name, HyperVBaseAction.Options_Property_DefaultHostname)
                    : this.GetString(HyperVBaseAction.Property_Hostname);

                if (!string.IsNullOrWhiteSpace(name))
                {
                    name = this.ExpandExpression(name);
                }

                return name;
            }
        }

        /// <summary>
        /// Username and Password both follow UseGlobalAuthentication, so the two credentials always
        /// come from the same source as a pair.
        /// </summary>
        protected string Username
        {
            get
            {
                var name = this.UseGlobalAuthentication
                    ? this.GetOptionString(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name, HyperVBaseAction.Options_Property_DefaultUsername)
                    : this.GetString(HyperVBaseAction.Property_Username);

                if (!string.IsNullOrWhiteSpace(name))
                {
                    name = this.ExpandExpression(name);
                }

                return name;
            }
        }

        protected string Password
        {
            get
            {
                var name = this.UseGlobalAuthentication
                    ? this.GetOptionString(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name, HyperVBaseAction.Options_Property_DefaultPassword)
                    : this.GetString(HyperVBaseAction.Property_Password);

                if (!string.IsNullOrWhiteSpace(name))
                {
                    // Decryption happens before expansion: the stored text is decrypted first, and
                    // any expression in the decrypted text is then expanded.
                    name = this.Context.DecryptString(name);
                    name = this.ExpandExpression(name);
                }

                return name;
            }
        }

        /// <summary>
        /// This follows UseGlobalAuthentication rather than UseGlobalHost. It reads an integer from
        /// the options or casts the action property to int. CreateConnectionOptions applies it only
        /// when it is greater than zero.
        /// </summary>
        public double ConnectionTimeoutInSeconds
        {
            get
            {
                return this.UseGlobalAuthentication
                    ? this.GetOptions(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name).get_PropertyAsInteger(HyperVBaseAction.Options_Property_ConnectionTimeout)
                    : (int)this.GetProperty(HyperVBaseAction.Property_ConnectionTimeout);
            }
        }

        /// <summary>
        /// There is no shared-option fallback here: the VM name always comes from the action's own
        /// property, expanded when non-blank.
        /// </summary>
        protected string VirtualMachineName
        {
            get
            {
                var name = this.GetString(HyperVBaseAction.Property_VirtualMachineName);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    name = this.ExpandExpression(name);
                }

                return name;
            }
        }

        #endregion

        /// <inheritdoc />
        public override bool Execute()
        {
            // Checks run on the resolved, expanded values in the order host, credentials, VM name,
            // and return false at the first group that fails.
            if (string.IsNullOrWhiteSpace(this.Hostname))
            {
                this.SendMessage("The value for Hyper V Server contains an empty value,", MessageType.Error);
                return false;
            }

            if (this.UseAuthentication)
            {
                // Username must contain non-whitespace text, but Password only has to be
                // non-empty, so a password of spaces passes. When both are missing, both errors
                // are reported before returning false.
                if (string.IsNullOrWhiteSpace(this.Username) || string.IsNullOrEmpty(this.Password))
                {
                    if (string.IsNullOrWhiteSpace(this.Username))
                    {
                        this.SendMessage("The value provided for username is empty.", MessageType.Error);
                    }

                    if (string.IsNullOrEmpty(this.Password))
                    {
                        this.SendMessage("The value provided for password is empty.", MessageType.Error);
                    }

                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(this.VirtualMachineName))
            {
                this.SendMessage("The value for Virtual Machine Name contains an empty value.", MessageType.Error);
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override void Validate()
        {
            // Validation works on the raw, unexpanded settings and reports problems through
            // SendValidationError instead of returning a result.
            if (this.UseGlobalHost)
            {
                if (string.IsNullOrWhiteSpace(this.GetOptionString(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name, HyperVBaseAction.Options_Property_DefaultHostname)))
                {
                    this.SendValidationError("Default Hyper V Server", "You must provide the name of a Default Hyper V Server to connect to.");
                }
            }
            else
            {
                // we are not using the default host so check we have one set
                if (string.IsNullOrWhiteSpace(this.GetString(HyperVBaseAction.Property_Hostname)))
                {
                    this.SendValidationError("Hyper V Server", "You must provide the name of a Hyper V Server to connect to.");
                }
            }

            if (this.UseAuthentication)
            {
                if (this.UseGlobalAuthentication)
                {
                    var username = this.GetOptionString(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name, HyperVBaseAction.Options_Property_DefaultUsername);
                    var password = this.GetOptionString(HyperVBaseAction.Options_Category, HyperVBaseAction.Options_Name, HyperVBaseAction.Options_Property_DefaultPassword);
                    if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
                    {
                        this.SendValidationError("Credentials", "You use default credentials you must specify a username and password in the Hyper V Options.");
                        return;
                    }
                }
                else
                {
                    var username = this.GetString(HyperVBaseAction.Property_Username);
                    var password = this.GetString(HyperVBaseAction.Property_Password);
                    if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
                    {
                        this.SendValidationError("Credentials", "To use credentials you must specify a username and a password.");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the namespace path from the host and the version. For example, host HV01 with
        /// HyperV2 gives \\HV01\root\virtualization\v2, and with HyperV1 gives
        /// \\HV01\root\virtualization.
        /// </summary>
        protected ManagementScope GetVirtualizationScope(string host, bool isLocalMachine, HyperVWMIVersion version, ConnectionOptions connectionOptions)
        {
            string namespaceString;

            switch (version)
            {
                case HyperVWMIVersion.HyperV1:
                    namespaceString = "\\\\" + host + "\\root\\virtualization";
                    break;
                case HyperVWMIVersion.HyperV2:
                    namespaceString = "\\\\" + host + "\\root\\virtualization\\v2";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(version));
            }

            // connectionOptions could be null, the ManagementScope constructor treats it as an instance of ConnectionOptions with
            // authenication set to defaults
            if (isLocalMachine || !this.UseAuthentication)
            {
                // Local connections and unauthenticated ones get a scope without options, so any
                // options built by the caller are dropped here.
                return new ManagementScope(namespaceString);
            }

            return new ManagementScope(namespaceString, connectionOptions);
        }

        /// <summary>
        /// Only the literal localhost and this machine's own name count as local, compared without
        /// regard to case. Any other form of the host, such as an IP address, takes the remote path
        /// with connection options.
        /// </summary>
        protected bool IsLocalMachine()
        {
            if (string.Compare(this.Hostname, "localhost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            if (string.Compare(this.Hostname, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A lookup exception is reported and leaves vm null, so the not-found message is sent as
        /// well. Callers receive null in either case and stop.
        /// </summary>
        protected RentaRelHyperV GetVmManagementObject(ManagementScope scope, HyperVWMIVersion wmiVersion)
        {
            ManagementObject vm = null;
            try
            {
                vm = Utility.GetTargetComputer(this.VirtualMachineName, scope);
            }
            catch (Exception ex)
            {
                var machineFoundError = "Could not find Virtual Machine " + this.VirtualMachineName + " on Hyper V Server " + this.Hostname + ". Error: " + ex.Message;
                this.SendMessage(machineFoundError, MessageType.Error);
            }

            if (vm == null)
            {
                var notFoundMessage = "Could not find Virtual Machine: " + this.VirtualMachineName + " on Hyper V Server: " + this.Hostname + ".";
                this.SendMessage(notFoundMessage, MessageType.Error);
                return null;
            }

            var hyperV = new RentaRelHyperV();
            // The wrapper is initialised with the version, and later code reads both hyperV.VM and
            // hyperV.WMIVersion from it.
            hyperV.InitialiseVM(vm, wmiVersion);
            return hyperV;
        }

        /// <summary>
        /// Gets the human friendly name of the state machine.
        /// </summary>
        /// <param name="machineStateId">State machine identifier.</param>
        /// <returns>The name associated with the machine state identifier.</returns>
        protected static string GetMachineState(int machineStateId)
        {
            // Used with EnabledState values read from Msvm_ComputerSystem. For example, 32768
            // gives Paused, and an unlisted value such as 5 gives Unknown (State Id: 5).
            switch (machineStateId)
            {
                case 2:
                    return "Running";
                case 3:
                    return "Stopped";
                case 4:
                    return "Shutting Down";
                case 6:
                    return "Running Offline";
                case 7:
                    return "In Test";
                case 8:
                    return "Deferred";
                case 9:
                    return "Quiesce";
                case 10:
                    return "Starting";
                case 32768:
                    return "Paused";
                case 32769:
                    return "Suspended";
                default:
                    return $"Unknown (State Id: {machineStateId})";
            }
        }

        /// <summary>
        /// Extracts the most recent snapshot associated with the Virtual Machine here the management object was retrieved from.
        /// </summary>
        /// <param name="vm">The ManagementObject representing the Virtual Machine.</param>
        /// <param name="wmiVersion">The version of Hyper V specific WMI the management object was obtained from.</param>
        /// <returns>The ManagementObject representing the most recent snapshot associated with the Virtual Machine.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the Hyper V WMI version is unknown and associations cannot be resolved.</exception>
        protected static ManagementObject GetMostRecentSnapshot(ManagementObject vm, HyperVWMIVersion wmiVersion)
        {
            ManagementObject snapshot = null;
            ManagementObjectCollection data;
            // Version 1 follows Msvm_PreviousSettingData and version 2 follows
            // Msvm_MostCurrentSnapshotInBranch. In each, the VM takes the ManagedElement or
            // Antecedent role and the returned setting data takes the SettingData or Dependent
            // role.
            switch (wmiVersion)
            {
                case HyperVWMIVersion.HyperV1:
                    data = vm.GetRelated("Msvm_VirtualSystemsettingData", "Msvm_PreviousSettingData", null, null, "SettingData", "ManagedElement", false, null);
                    break;

                case HyperVWMIVersion.HyperV2:
                    data = vm.GetRelated("Msvm_VirtualSystemsettingData", "Msvm_MostCurrentSnapshotInBranch", null, null, "Dependent", "Antecedent", false, null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(wmiVersion));
            }

            // The loop keeps the last object enumerated. With several results the final one is
            // returned, and with none the method returns null.
            foreach (var settingsData in data)
            {
                snapshot = (ManagementObject)settingsData;
            }

            return snapshot;
        }

        protected static ManagementObject GetSpecifiedSnapshot(ManagementObject vm, string snapshotName)
        {
            ManagementObject snapshot = null;
            // Fetches every related setting data object without an association filter and compares
            // names by lowercasing both sides. The first match is returned, or null when nothing
            // matches.
            var data = vm.GetRelated("Msvm_VirtualSystemsettingData");
            foreach (var o in data)
            {
                var settingsData = (ManagementObject)o;

                if (string.Equals(snapshotName.ToLower(), settingsData["ElementName"].ToString().ToLower()))
                {
                    snapshot = settingsData;
                    break;
                }
            }

            return snapshot;
        }

        protected bool CheckWMIVersion(Result<HyperVWMIVersion> wmiVersion)
        {
            string messageBase;
            // The message depends on both the detected value and whether detection succeeded. For
            // None with Success true, it ends with a period and, outside admin mode, adds a hint
            // to run elevated. With Success false, the error text is appended after a colon.
            switch (wmiVersion.Value)
            {
                case HyperVWMIVersion.None:
                    messageBase = "Error: Unable to locate WMI namespaces required for virtual machine interaction";
                    if (wmiVersion.Success)
                    {
                        messageBase += ".";
                        if (!Utility.InAdminMode())
                        {
                            messageBase += " Try running SelneLio in administration mode.";
                        }
                    }
                    else
                    {
                        messageBase += ": " + wmiVersion.ErrorMessage;
                    }

                    this.SendMessage(messageBase, MessageType.Error);
                    return false;
                case HyperVWMIVersion.HyperV1:
                    this.SendMessage("Using Hyper V - WMI Version 1", MessageType.Progress);
                    break;
                case HyperVWMIVersion.HyperV2:
                    this.SendMessage("Using Hyper V - WMI Version 2", MessageType.Progress);
                    break;
                default:
                    messageBase = "Error: Unknown WMI version detected please report this to support.";
                    messageBase = wmiVersion.Success ? messageBase + "." : messageBase + ": " + wmiVersion.ErrorMessage;
                    this.SendMessage(messageBase, MessageType.Error);
                    return false;
            }

            return true;
        }

        protected ConnectionOptions CreateConnectionOptions()
        {
            // Only build connection options if a username is given, else returning null uses the default options
            if (string.IsNullOrEmpty(this.Username))
            {
                return null;
            }

            var options = new ConnectionOptions();

            // A timeout of 30, for example, becomes a 30 second TimeSpan. Zero or a negative value
            // leaves the ConnectionOptions default in place.
            if (this.ConnectionTimeoutInSeconds > 0)
            {
                options.Timeout = TimeSpan.FromSeconds(this.ConnectionTimeoutInSeconds);
            }

            // Privileges, packet-privacy authentication and impersonation are set on every options
            // object built here, whether or not explicit credentials follow.
            options.EnablePrivileges = true;
            options.Authentication = AuthenticationLevel.PacketPrivacy;
            options.Impersonation = ImpersonationLevel.Impersonate;

            // Credentials are copied only when UseAuthentication is set. A username without it
            // still yields options that carry the timeout and security levels.
            if (this.UseAuthentication)
            {
                options.Username = this.Username;
                options.Password = this.Password;
            }

            return options;
        }

        /// <summary>
        /// Order matters here. Local detection decides whether options are built, and the same
        /// options serve both version detection and the scope. If the version check fails,
        /// wmiVersion remains None and null is returned.
        /// </summary>
        protected ManagementScope GetManagementScope(out HyperVWMIVersion wmiVersion)
        {
            wmiVersion = HyperVWMIVersion.None;
            var isLocalMachine = this.IsLocalMachine();

            if (isLocalMachine)
            {
                this.SendMessage("Host is local machine.");
                if (this.UseAuthentication)
                {
                    // The credentials stay in the settings but are not passed on, because the
                    // options below are null for a local host.
                    this.SendMessage("Ignoring credentials as local WMI connections must use the security context of the logged on user.", MessageType.Warning);
                }
            }

            var connectionOptions = isLocalMachine
                ? null
                : this.CreateConnectionOptions();

            // Version detection runs against the host before any scope exists, using the same
            // connection options as the scope will.
            var wmiResult = Utility.GetVirtualizationWMIVersion(this.Hostname, connectionOptions);
            if (!this.CheckWMIVersion(wmiResult))
            {
                return null;
            }

            wmiVersion = wmiResult.Value;
            var scope = this.GetVirtualizationScope(this.Hostname, isLocalMachine, wmiVersion, connectionOptions);
            if (scope == null)
            {
                this.SendMessage("Error: Failed to get management scope.", MessageType.Error);
            }

            return scope;
        }
    }
}
