/*
 * Runs the tool from a project file. Validate adds a required Project check. GetCommandLine adds
 * the project, the filter, the script file with its encoding, and the synchronise flag after the
 * inherited arguments.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    internal class ProjectAction : SQLCompareActionBase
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

            // Returns false only when a given project file does not exist; in that case no further
            // switches are added.
            if (!AddArgumentProject(commandLine))
                return false;

            AddArgumentFilter(commandLine);
            AddArgumentSyncScriptsEncoding(commandLine);
            AddArgumentSynchronise(commandLine);

            return result;
        }
    }
}
