using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.Oracle.SchemaCompare
{
    /// <summary>
    /// Base class for all Schema Compare for Oracle tasks
    /// </summary>
    /// <remarks>
    /// This isn't intended to be used as is; it provides shared properties and functionality for all Schema Compare related tasks 
    /// </remarks>
    internal class SchemaCompareActionBase : RedGateActionBase
    {
        protected override string ExecutablePathPropertyName()
        {
            return "OracleDataCompareExecutablePath";
        }

        public override string ExecutableName()
        {
            return "Schema Compare for Oracle";
        }

        /// <summary>
        /// Every Oracle Schema Compare task gets the colon separator and the report switch, which
        /// are added after whatever the base class contributes.
        /// </summary>
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);
            commandLine.NameValueSeparator = ":";
            AddArgumentReport(commandLine);
            return result;
        }
    }
}
