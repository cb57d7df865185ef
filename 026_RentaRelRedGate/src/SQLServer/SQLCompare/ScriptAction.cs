/*
 * Compares two script folders. Validate requires Scripts1 and Scripts2 after the inherited checks.
 * GetCommandLine adds both folders with trailing backslashes trimmed, then the filter, an optional
 * script file and the parser-errors flag.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    internal class ScriptAction : SQLCompareActionBase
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
            // None of the switches added below can fail, so the inherited result is returned
            // unchanged.
            var result = base.GetCommandLine(commandLine);

            AddArgumentScripts1(commandLine);
            AddArgumentScripts2(commandLine);
            AddArgumentFilter(commandLine);
            AddArgumentScriptFile(commandLine);
            AddArgumentIgnoreParserErrors(commandLine);
            
            return result;
        }
    }
}
