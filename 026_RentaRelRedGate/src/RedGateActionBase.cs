/*
 * Base class for actions that run an external tool. It finds the tool's executable path in a
 * shared options object and checks it, and it offers helpers that turn expanded properties into
 * command-line switches. Options can come from the validation, execution or design-time context,
 * and all three look up the same category and name. Each subclass supplies the property that holds
 * the path and a display name for messages. Validate and the parameterless GetExecutablePath both
 * go through the IPropertyStore overload, so the blank-path and missing-file checks apply in both
 * phases.
 */
using System;
using System.IO;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.RedGate
{
    public abstract class RedGateActionBase : ExecuteProgramAction
    {
        protected RedGateActionBase()
        {
            // Set once here so every derived action inherits it without needing its own
            // constructor.
            DelayStdErr = true;
        }

        /// <summary>
        /// Reads the raw string, not the ExpandProperty value used by the argument helpers, and
        /// treats null and "" alike. Its signature fits Func&lt;string, bool&gt;, so it can be
        /// passed straight to SendValidationErrorOn.
        /// </summary>
        protected bool PropertyIsNullOrEmpty(string propertyName)
        {
            var value = Properties.PropertyAsString[propertyName];

            if (string.IsNullOrEmpty(value))
                return true;

            return false;
        }

        /// <summary>
        /// The predicate gets the property name, not the value, and must look the value up itself.
        /// For example, SendValidationErrorOn("Project", PropertyIsNullOrEmpty, msg) reports msg
        /// against Project only when Project is blank.
        /// </summary>
        protected void SendValidationErrorOn(string propertyName, Func<string, bool> func, string message)
        {
            if (func(propertyName))
                SendValidationError(propertyName, message);
        }

        /// <summary>
        /// Any exception while reading the property is treated as a blank path, so a missing
        /// property and an empty one both give the "is blank" exception. A non-empty value must
        /// also name an existing file, or a second exception quotes the path in brackets.
        /// </summary>
        public string GetExecutablePath(IPropertyStore properties)
        {
            string executablePath;

            try
            {
                executablePath = properties.PropertyAsString[ExecutablePathPropertyName()];
            }
            catch
            {
                executablePath = string.Empty;
            }

            if (string.IsNullOrEmpty(executablePath))
                throw new Exception($"The path specified for {ExecutableName()}: is blank.");

            if (!File.Exists(executablePath))
                throw new Exception(
                    $"The path specified for {ExecutableName()}: [{executablePath}] does not exist.");

            return executablePath;
        }

        protected abstract string ExecutablePathPropertyName();

        /// <summary>
        /// Used at execution time: it reads the path from the execution-context options, throws the
        /// same exceptions as the overload above, and logs the resolved path before returning it.
        /// </summary>
        public override string GetExecutablePath()
        {
            var optionsObject = GetOptionsObject(ContextType.Execution);
            var properties = optionsObject.Properties;

            var executablePath = GetExecutablePath(properties);

            Context.SendLogMessage("Path to Executable: " + executablePath, StatusType.Information);

            return executablePath;
        }

        public abstract string ExecutableName();

        /// <summary>
        /// Each context has its own accessor, but every branch asks for the same "Red Gate Tools"
        /// options. Any other ContextType value throws.
        /// </summary>
        protected IOptionsObject GetOptionsObject(ContextType context)
        {
            switch (context)
            {
                case ContextType.Validation:
                    return ValidateContext.GetOptionsObject("Red Gate Tools", "Red Gate Tools");
                case ContextType.Execution:
                    return Context.GetOptionsObject("Red Gate Tools", "Red Gate Tools");
                case ContextType.DesignTime:
                    return DesignTimeContext.GetOptionsObject("Red Gate Tools", "Red Gate Tools");
                default:
                    throw new ArgumentOutOfRangeException(nameof(context));
            }
        }

        /// <summary>
        /// Any exception from procedure becomes an options validation error whose text comes from
        /// exceptionMessage. The exception is swallowed, so the caller's validation continues.
        /// </summary>
        protected void SendValidationErrorOnException(Action procedure, Func<Exception, string> exceptionMessage)
        {
            try
            {
                procedure();
            }
            catch (Exception exception)
            {
                SendOptionsValidationError(exceptionMessage(exception));
            }
        }

        /// <summary>
        /// Checks only the executable path. Derived actions call this first and then add their own
        /// property checks. An example message is "Executable Path : The path specified for SQL
        /// Doc: is blank."
        /// </summary>
        public override void Validate()
        {
            var properties = GetOptionsObject(ContextType.Validation).Properties;

            SendValidationErrorOnException(() => { GetExecutablePath(properties); },
                exception => string.Format("Executable Path : {0}", exception.Message));
        }

        /// <summary>
        /// Project is optional: a blank value returns true and adds nothing. A non-empty value must
        /// be an existing file; otherwise a message is sent and false is returned, which callers
        /// use to stop building the command line.
        /// </summary>
        protected bool AddArgumentProject(CommandLineBuilder commandLine)
        {
            var project = ExpandProperty("Project");
            if (!string.IsNullOrEmpty(project))
            {
                if (!File.Exists(project))
                {
                    SendMessage(
                        $"The path specified for the Compare Project File: [{project}] does not exist.");
                    return false;
                }

                commandLine.AddArgument("/Project", project, Quoting.Auto);
            }

            return true;
        }

        /// <summary>
        /// /ReportType is added only alongside /Report, so a report type set without a report is
        /// dropped.
        /// </summary>
        protected void AddArgumentReport(CommandLineBuilder commandLine)
        {
            var report = ExpandProperty("Report");
            if (!string.IsNullOrEmpty(report))
            {
                commandLine.AddArgument("/Report", report, Quoting.Auto);

                var reportType = ExpandProperty("ReportType");
                if (!string.IsNullOrEmpty(reportType))
                    commandLine.AddArgument("/ReportType", reportType, Quoting.Legacy);
            }
        }
    }
}
