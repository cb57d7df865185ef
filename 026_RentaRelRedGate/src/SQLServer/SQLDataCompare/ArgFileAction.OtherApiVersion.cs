/*
 * Argument-file action for SQL Data Compare. Validate adds the ArgFile requirement to the base
 * executable-path check. GetCommandLine skips the base command line, so only the argument file is
 * passed.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class ArgFileAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();

            SendValidationErrorOn("ArgFile", PropertyIsNullOrEmpty, "Argument file need to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            commandLine.NameValueSeparator = ":";

            return AddArgumentArgFile(commandLine);
        }
    }
}
