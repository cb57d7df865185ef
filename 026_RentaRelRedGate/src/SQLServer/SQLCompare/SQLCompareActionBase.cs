/*
 * Abstract base that builds the switches common to every SQL Compare action, checks two enumerated
 * properties and turns the tool's exit code into log messages. GetCommandLine lets the parent add
 * its arguments first, then appends the SQL Compare switches. Validate and the argument builders
 * read the same AbortOnWarnings and LogLevel properties. The builders silently skip values outside
 * their fixed lists, so Validate is the only place such values are reported. InterpretResult first
 * asks the parent overload, and only logs its own messages when the parent does not accept the
 * code as success.
 */
using System;
using System.Linq;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    /// <summary>
    /// Base class for all SQL Compare tasks, e.g. compare, deploy, snapshot, create diagram
    /// </summary>
    /// <remarks>
    /// This isn't intended to be used as is; it provides shared properties and functionality for all SQL Compare related tasks 
    /// </remarks>
    public abstract class SQLCompareActionBase : SQLServerActionBase
    {
        /// <summary>
        /// Returns the parent's result unchanged; none of the switches appended here can turn it to
        /// false.
        /// </summary>
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);
            // Switches added below take the name:value form, for example /LogLevel:verbose.
            commandLine.NameValueSeparator = ":";
            AddArgumentAbortOnWarnings(commandLine);
            AddArgumentAssertIdentical(commandLine);
            AddArgumentForce(commandLine);
            AddArgumentLogLevel(commandLine);
            AddArgumentIncludeIdentical(commandLine);
            AddArgumentReport(commandLine);
            AddArgumentReportAllObjectsWithDifferences(commandLine);
            AddArgumentOptions(commandLine);
            // Width is fixed at 140 whatever the properties say.
            AddArgumentOutputWidth(commandLine);
            AddArgumentShowWarnings(commandLine);
            return result;
        }

        protected override string ExecutablePathPropertyName()
        {
            return "SQLCompareExecutablePath";
        }

        /// <summary>
        /// Returns true only when the parent overload accepts the code; every other path logs at
        /// most one error and returns false.
        /// </summary>
        public override bool InterpretResult(int resultCode)
        {
            var handled = false;
            // The parent overload sets handled, and that value decides whether an unlisted code
            // still needs a message.
            if (InterpretResult(resultCode, out handled)) return true;

            switch (resultCode)
            {
                case 79:
                    Context.SendLogMessage("SQL Compare reported that the databases are not identical. The fail when identical option enables this error.", StatusType.Error);
                    break;
                case 126:
                    Context.SendLogMessage("SQL Compare reported an SQL server error. See the SQL Compare log for more details.", StatusType.Error);
                    break;
                case 130:
                    Context.SendLogMessage("SQL Compare reported the user stopped execution.", StatusType.Error);
                    break;
                case 400:
                    Context.SendLogMessage("SQL Compare reported a bad request error. Two mutually exclusive switches may have been turned on.", StatusType.Error);
                    break;
                case 402:
                    Context.SendLogMessage("SQL Compare reported a not licensed error.", StatusType.Error);
                    break;
                case 499:
                    Context.SendLogMessage("SQL Compare reported activation cancelled by user.", StatusType.Error);
                    break;
                case 500:
                    Context.SendLogMessage("SQL Compare reported an unhandled exception has occurred.", StatusType.Error);
                    break;

                // If the parent overload already handled the code, nothing more is logged;
                // otherwise a code such as 3 is logged as unknown with its value.
                default:
                    if (!handled)
                        Context.SendLogMessage($"SQL Compare reported an unknown result code of [{resultCode}].", StatusType.Error);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Both checks run even if the first one fails, so one validation pass can report two
        /// errors.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            SendValidationErrorOnInvalidAbortWarnings();
            SendValidationErrorOnInvalidLogLevel();
        }

        private void SendValidationErrorOnInvalidLogLevel()
        {
            // Matching is case-insensitive because of ToLower, so "Verbose" passes; the error
            // message echoes the value as the user entered it.
            var logLevel = ExpandProperty("LogLevel");
            var validLogLevels = new[] { "none", "error", "warnings", "verbose" };
            if (!validLogLevels.Contains(logLevel.ToLower()))
                SendValidationError("Log Level", $"The parameter contains an invalid option [{logLevel}]. Valid options are [{string.Join(",", validLogLevels)}].");
        }

        private void SendValidationErrorOnInvalidAbortWarnings()
        {
            var abortOnWarnings = ExpandProperty("AbortOnWarnings");
            var validAbortLevels = new[] { "none", "medium", "high" };
            if (!validAbortLevels.Contains(abortOnWarnings.ToLower()))
                SendValidationError("Abort On Warnings", $"The parameter contains an invalid option [{abortOnWarnings}]. Valid options are [{string.Join(",", validAbortLevels)}].");
        }

        /// <summary>
        /// "none" adds nothing. "medium" or "high" in any case adds the switch with the user's own
        /// casing, so "High" gives /AbortOnWarnings:High. Any other value adds nothing here and is
        /// left for Validate to report.
        /// </summary>
        private void AddArgumentAbortOnWarnings(CommandLineBuilder commandLine)
        {
            var abortWarnings = ExpandProperty("AbortOnWarnings");
            switch (abortWarnings.ToLower())
            {
                case "none":
                    break;
                case "medium":
                case "high":
                    commandLine.AddArgument("/AbortOnWarnings", abortWarnings);
                    break;
            }
        }

        private void AddArgumentAssertIdentical(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["AssertIdentical"])
                commandLine.AddArgument("/AssertIdentical");
        }

        /// <summary>
        /// Adds the bare switch only when the named property reads as true; a false value leaves
        /// the command line unchanged.
        /// </summary>
        private void AddArgumentBoolean(CommandLineBuilder commandLine, string propertyName, string argumentName)
        {
            if (Properties.PropertyAsBoolean[propertyName])
                commandLine.AddArgument(argumentName);
        }

        /// <summary>
        /// Follows the same rules as AddArgumentAbortOnWarnings: "none" and unknown values add
        /// nothing, and "Error", "Warnings" and "Verbose" are passed on with their original casing.
        /// </summary>
        private void AddArgumentLogLevel(CommandLineBuilder commandLine)
        {
            var logLevel = ExpandProperty("LogLevel");
            switch (logLevel.ToLower())
            {
                case "none":
                    break;
                case "error":
                case "warnings":
                case "verbose":
                    commandLine.AddArgument("/LogLevel", logLevel);
                    break;
            }
        }

        private void AddArgumentOutputWidth(CommandLineBuilder commandLine)
        {
            commandLine.AddArgument("/OutputWidth", "140");
        }

        private void AddArgumentReportAllObjectsWithDifferences(CommandLineBuilder commandLine)
        {
            AddArgumentBoolean(commandLine, "ReportAllObjectsWithDifferences", "/ReportAllObjectsWithDifferences");
        }

        private void AddArgumentShowWarnings(CommandLineBuilder commandLine)
        {
            AddArgumentBoolean(commandLine, "ShowWarnings", "/ShowWarnings");
        }

        /// <summary>
        /// Protected so derived actions can opt in; a null or empty Filter property adds no switch.
        /// </summary>
        protected void AddArgumentFilter(CommandLineBuilder commandLine)
        {
            var value = ExpandProperty("Filter");
            if (!string.IsNullOrEmpty(value))
                commandLine.AddArgument("/Filter", value);
        }

        public override string ExecutableName()
        {
            return "SQL Compare";
        }
    }
}
