/*
 * Builds a SQL Compare command line from a saved project. After the shared switches it adds the
 * project, then optional filter, sync script encoding and synchronise switches, and it returns
 * false only when the project argument cannot be added.
 */
using System;
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    class ProjectAction : SQLCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();
            SendValidationErrorOn("Project", String.IsNullOrEmpty, "The project file needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            if (!AddArgumentProject(commandLine))
            {
                return false;
            }
            AddArgumentFilter(commandLine);
            AddArgumentSyncScriptsEncoding(commandLine);
            AddArgumentSynchronise(commandLine);
            return result;
        }
    }
}
