/*
 * Runs the data tool from an argument file alone. Validate first runs the inherited
 * executable-path check. GetCommandLine skips the inherited switches, so /Argfile is the only one
 * added.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class ArgFileAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            // Call the inherited validations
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
