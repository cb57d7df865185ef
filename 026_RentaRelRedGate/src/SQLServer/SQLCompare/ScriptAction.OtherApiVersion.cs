/*
 * Builds a SQL Compare command line that compares two script folders. Validation requires both
 * sides. The command line adds them after the shared switches, together with optional filter,
 * output script and parser-error switches.
 */
using System;
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    class ScriptAction : SQLCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();

            SendValidationErrorOn("Scripts1", String.IsNullOrEmpty, "The left script needs to be specified.");
            SendValidationErrorOn("Scripts2", String.IsNullOrEmpty, "The right script needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            // Nothing in this method changes the result, so the base result is returned as is.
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
