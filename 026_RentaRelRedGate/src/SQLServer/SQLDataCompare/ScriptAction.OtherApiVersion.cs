/*
 * Compares two script folders. Validate requires Scripts1 and Scripts2, and GetCommandLine adds
 * both folders, the optional script file with its encoding, and /IgnoreParserErrors.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class ScriptAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();

            SendValidationErrorOn("Scripts1", PropertyIsNullOrEmpty, "The left script needs to be specified.");
            SendValidationErrorOn("Scripts2", PropertyIsNullOrEmpty, "The right script needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            // None of these helpers can fail, so the base result is what gets returned.
            bool result = base.GetCommandLine(commandLine);

            AddArgumentScripts1(commandLine);
            AddArgumentScripts2(commandLine);
            AddArgumentScriptFile(commandLine);
            AddArgumentIgnoreParserErrors(commandLine);

            return result;
        }
    }
}
