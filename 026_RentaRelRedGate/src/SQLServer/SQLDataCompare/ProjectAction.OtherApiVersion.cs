/*
 * Runs SQL Data Compare from a project file, which Validate requires.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class ProjectAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();

            SendValidationErrorOn("Project", PropertyIsNullOrEmpty, "The project file needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            bool result = base.GetCommandLine(commandLine);

            // A Project path that is not an existing file returns false even if the base
            // succeeded. Otherwise the base result is returned after the script file, its encoding
            // and /Synchronize are added.
            if (!AddArgumentProject(commandLine))
            {
                return false;
            }

            AddArgumentSyncScriptsEncoding(commandLine);

            AddArgumentSynchronise(commandLine);

            return result;
        }
    }
}
