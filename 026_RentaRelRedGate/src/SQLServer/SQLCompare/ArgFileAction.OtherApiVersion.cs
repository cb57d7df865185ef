/*
 * Builds a command line from an argument file alone. Validate requires only the ArgFile property,
 * and GetCommandLine sets ":" as the separator and returns what AddArgumentArgFile returns.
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
