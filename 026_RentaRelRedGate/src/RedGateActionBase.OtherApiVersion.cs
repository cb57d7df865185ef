/*
 * Base for actions that run a Red Gate command-line tool. It finds the tool through the "Red Gate
 * Tools" options object, checks that the configured executable exists, and turns action properties
 * into /Project and /Report arguments. GetExecutablePath(IPropertyStore) is the single check
 * behind two paths. Validate runs it on the validation context's options and reports a failure as
 * an options validation error. The parameterless GetExecutablePath runs it on the execution
 * context's options and lets the exception escape.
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
            DelayStdErr = true;
        }

        protected bool PropertyIsNullOrEmpty(string propertyName)
        {
            return string.IsNullOrEmpty(Properties[propertyName]);
        }

        /// <summary>
        /// The predicate is given the property name, not its value, so PropertyIsNullOrEmpty fits
        /// here. The error is filed under that name only when the predicate returns true.
        /// </summary>
        protected void SendValidationErrorOn(string propertyName, Func<string, bool> func, string message)
        {
            if (func(propertyName))
            {
                SendValidationError(propertyName, message);
            }
        }

        /// <summary>
        /// Any exception from the property lookup counts as a blank path, so a failed lookup and an
        /// empty value both throw the "is blank" exception. A path that is not an existing file,
        /// including a folder path, throws the other exception.
        /// </summary>
        public string GetExecutablePath(IPropertyStore properties)
        {
            string path;
            try
            {
                path = properties[ExecutablePathPropertyName()];
            }
            catch
            {
                path = string.Empty;
            }
            
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception(string.Format("The path specified for {0}: is blank.", ExecutableName()));
            }

            if (!File.Exists(path))
            {
                throw new Exception(string.Format("The path specified for {0}: [{1}] does not exist.",
                                                  ExecutableName(), path));
            }

            return path;
        }

        public override string GetExecutablePath()
        {
            var options = GetOptionsObject(ContextType.Execution);

            var executablePath = GetExecutablePath(options.Properties);
            
            Context.SendLogMessage("Path to Executable: " + executablePath, StatusType.stInformation);
            
            return executablePath;
        }

        /// <summary>
        /// All three contexts are asked with the same pair of names. Any other enum value throws
        /// ArgumentOutOfRangeException.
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
                    throw new ArgumentOutOfRangeException("context");
            }
        }

        /// <summary>
        /// Any exception becomes one options validation error, with text built by exceptionMessage,
        /// and does not propagate.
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

        public override void Validate()
        {
            IOptionsObject options = GetOptionsObject(ContextType.Validation);

            IPropertyStore properties = options.Properties;

            SendValidationErrorOnException(() => GetExecutablePath(properties), exception => string.Format("Executable Path : {0}", exception.Message));
        }

        /// <summary>
        /// Returns false only when Project is set but is not an existing file, after sending an
        /// error message. An empty Project adds nothing and still returns true.
        /// </summary>
        protected bool AddArgumentProject(CommandLineBuilder commandLine)
        {
            string projectFile = ExpandProperty("Project");

            if (!string.IsNullOrEmpty(projectFile))
            {
                if (!File.Exists(projectFile))
                {
                    SendMessage(string.Format("The path specified for the Compare Project File: [{0}] does not exist.", projectFile), MessageType.mtError);
                    return false;
                }

                commandLine.AddArgument("/Project", projectFile, Quoting.quoteAlways);
            }

            return true;
        }

        protected void AddArgumentReport(CommandLineBuilder commandLine)
        {
            string reportFile = ExpandProperty("Report");

            if (!string.IsNullOrEmpty(reportFile))
            {
                commandLine.AddArgument("/Report", reportFile, Quoting.quoteAlways);

                // ReportType is read only after /Report has been added, so a report type without a
                // report file is dropped. The report path is not checked on disk.
                string reportType = ExpandProperty("ReportType");

                if (!string.IsNullOrEmpty(reportType))
                {
                    commandLine.AddArgument("/ReportType", reportType, Quoting.quoteIfNecessary);
                }
            }
        }
    }
}
