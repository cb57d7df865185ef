/*
 * Compares data between two script folders. Validate requires Scripts1 and Scripts2 after the
 * executable-path check. GetCommandLine adds both folders, an optional script file with its
 * encoding, and the parser-errors flag after the inherited switches.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class ScriptAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            // Call the inherited validations
            base.Validate();

            SendValidationErrorOn("Scripts1", PropertyIsNullOrEmpty, "The left script needs to be specified.");
            SendValidationErrorOn("Scripts2", PropertyIsNullOrEmpty, "The right script needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            // None of these additions can fail, so the inherited result is returned unchanged.
            var result = base.GetCommandLine(commandLine);

            AddArgumentScripts1(commandLine);
            AddArgumentScripts2(commandLine);
            AddArgumentScriptFile(commandLine);
            AddArgumentIgnoreParserErrors(commandLine);

            return result;
        }
    }
}
