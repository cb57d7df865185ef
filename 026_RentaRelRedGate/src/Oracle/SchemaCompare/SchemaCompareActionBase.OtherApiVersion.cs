/*
 * Shared base for Oracle schema compare actions. It supplies the executable's display name and the
 * key of its path property, and sets colon-separated name/value switches before adding the report
 * argument.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.Oracle.SchemaCompare
{
    class SchemaCompareActionBase : RedGateActionBase
    {
        protected override string ExecutablePathPropertyName()
        {
            return "OracleDataCompareExecutablePath";
        }

        public override string ExecutableName()
        {
            return "Schema Compare for Oracle";
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);
            commandLine.NameValueSeparator = ":";
            AddArgumentReport(commandLine);
            return result;
        }
    }
}
