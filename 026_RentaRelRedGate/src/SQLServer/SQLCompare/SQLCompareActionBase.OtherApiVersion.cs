/*
 * Shared base for SQL Compare actions. It names the executable and its path property, validates
 * the log level and abort-on-warnings choices, adds the switches common to every SQL Compare
 * action, and turns tool exit codes into log messages. The subclasses here call base.Validate and
 * base.GetCommandLine first and then add their own checks and switches, so the shared switches
 * precede the action-specific ones.
 */
using System.Linq;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    public abstract class SQLCompareActionBase : SQLServerActionBase
    {
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);
            // The colon separator is set after the parent call and before every switch added below
            // or by subclasses.
            commandLine.NameValueSeparator = ":";

            AddArgumentAbortOnWarnings(commandLine);
            AddArgumentAssertIdentical(commandLine);
            AddArgumentForce(commandLine);
            AddArgumentLogLevel(commandLine);
            AddArgumentIncludeIdentical(commandLine);
            AddArgumentReport(commandLine);
            AddArgumentReportAllObjectsWithDifferences(commandLine);
            AddArgumentOptions(commandLine);
            AddArgumentOutputWidth(commandLine);
            AddArgumentShowWarnings(commandLine);
            return result;
        }

        protected override string ExecutablePathPropertyName()
        {
            return "SQLCompareExecutablePath";
        }

        public override bool InterpretResult(int resultCode)
        {
            var errorTextAlreadyEmitted = false;
            // The parent overload handles success codes and may already log its own text for a
            // code. The flag it returns stops the default branch from logging a second, generic
            // message.
            if ((InterpretResult(resultCode, out errorTextAlreadyEmitted)))
            {
                return true;
            }
            // Each known failure code logs one specific error. Any other code logs a generic
            // message naming the code, unless the parent already reported it. Every path past the
            // parent check returns false.
            switch (resultCode)
            {
                case 79:
                    Context.SendLogMessage("SQL Compare reported that the databases are not identical. The fail when identical option enables this error.", StatusType.stError);
                    break;
                case 126:
                    Context.SendLogMessage("SQL Compare reported an SQL server error. See the SQL Compare log for more details.", StatusType.stError);
                    break;
                case 130:
                    Context.SendLogMessage("SQL Compare reported the user stopped execution.", StatusType.stError);
                    break;
                case 400:
                    Context.SendLogMessage("SQL Compare reported a bad request error. Two mutually exclusive switches may have been turned on.", StatusType.stError);
                    break;
                case 402:
                    Context.SendLogMessage("SQL Compare reported a not licensed error.", StatusType.stError);
                    break;
                case 499:
                    Context.SendLogMessage("SQL Compare reported activation cancelled by user.", StatusType.stError);
                    break;
                case 500:
                    Context.SendLogMessage("SQL Compare reported an unhandled exception has occurred.", StatusType.stError);
                    break;
                default:
                    if (!errorTextAlreadyEmitted)
                        Context.SendLogMessage($"SQL Compare reported an unknown result code of [{resultCode}].",StatusType.stError);
                    break;
            }
            return false;

        }

        public override void Validate()
        {
            base.Validate();
            // Both checks expand their property and compare it lower-cased, so "Verbose" or "HIGH"
            // pass.
            SendValidationErrorOnInvalidAbortWarnings();
            SendValidationErrorOnInvalidLogLevel();
        }

        private void SendValidationErrorOnInvalidLogLevel()
        {
            var logLevel = ExpandProperty("LogLevel");

            // LogLevel must be one of these four values. The error message lists them joined by
            // commas, as [none,error,warnings,verbose].
            var options = new[] {"none", "error", "warnings", "verbose"};

            if (!options.Contains(logLevel.ToLower()))
            {
                SendValidationError("Log Level", $"The parameter contains an invalid option [{logLevel}]. Valid options are [{string.Join(",", options)}].");
            }
        }

        private void SendValidationErrorOnInvalidAbortWarnings()
        {
            var abortOnWarnings = ExpandProperty("AbortOnWarnings");
            var options = new[] { "none", "medium", "high"};
            if (!options.Contains(abortOnWarnings.ToLower()))
            {
                SendValidationError("Abort On Warnings", $"The parameter contains an invalid option [{abortOnWarnings}]. Valid options are [{string.Join(",", options)}].");
            }
        }

        private void AddArgumentAbortOnWarnings(CommandLineBuilder commandLine)
        {
            var abortOnWarnings = ExpandProperty("AbortOnWarnings");
            // Matching ignores case, but the value is passed on as typed: "High" adds
            // /AbortOnWarnings with "High". "none" and any unlisted value add nothing; Validate
            // reports unlisted values instead.
            switch (abortOnWarnings.ToLower())
            {
                case "none":
                    break;
                case "high":
                case "medium":
                    commandLine.AddArgument("/AbortOnWarnings", abortOnWarnings);
                    break;
            }
        }

        private void AddArgumentAssertIdentical(CommandLineBuilder commandLine)
        {
            
            if (Properties.PropertyAsBoolean("AssertIdentical"))
            {
                commandLine.AddArgument("/AssertIdentical");
            }
        }

        /// <summary>
        /// Shared helper for flag switches: the switch is added with no value only when the named
        /// property reads as true.
        /// </summary>
        private void AddArgumentBoolean(CommandLineBuilder commandLine, string propertyName, string argumentName)
        {
            if (Properties.PropertyAsBoolean(propertyName))
            {
                commandLine.AddArgument(argumentName);
            }
        }

        private void AddArgumentLogLevel(CommandLineBuilder commandLine)
        {
            var logLevel = ExpandProperty("LogLevel");
            // Follows the same pattern as abort-on-warnings: "none" or an unlisted value omits the
            // switch, and the other three values are passed with their original casing.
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
            // The width is fixed at 140 and added for every SQL Compare action, independent of any
            // property.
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
        /// This is protected so the project and script actions can add it. The switch is skipped
        /// when the expanded filter is null or empty.
        /// </summary>
        protected void AddArgumentFilter(CommandLineBuilder commandLine)
        {
            var filter = ExpandProperty("Filter");
            if (!string.IsNullOrEmpty(filter))
            {
                commandLine.AddArgument("/Filter", filter);
            }
        }

        public override string ExecutableName()
        {
            return "SQL Compare";
        }
    }
}
