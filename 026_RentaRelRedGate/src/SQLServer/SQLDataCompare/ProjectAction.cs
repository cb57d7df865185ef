/*
 * Runs a data comparison from a project file. Validate requires Project after the executable-path
 * check. GetCommandLine adds the project, the script file with its encoding, and the synchronise
 * flag after the inherited switches.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class ProjectAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            // Call the inherited validations
            base.Validate();

            SendValidationErrorOn("Project", PropertyIsNullOrEmpty, "The project file needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            // A missing project file stops command-line building here and returns false.
            if (!AddArgumentProject(commandLine))
                return false;

            AddArgumentSyncScriptsEncoding(commandLine);
            AddArgumentSynchronise(commandLine);

            return result;
        }
    }
}
