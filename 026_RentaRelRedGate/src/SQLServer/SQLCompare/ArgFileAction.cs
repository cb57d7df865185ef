/*
 * Runs the tool from an argument file alone. Validation requires ArgFile, and the command line
 * contains only /Argfile with ':' as the separator; it fails if the file is blank or missing.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    internal class ArgFileAction : SQLCompareActionBase
    {
        public override void Validate()
        {
            SendValidationErrorOn("ArgFile", PropertyIsNullOrEmpty, "Argument file need to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            commandLine.NameValueSeparator = ":";

            return AddArgumentArgFile(commandLine);
        }
    }
}
