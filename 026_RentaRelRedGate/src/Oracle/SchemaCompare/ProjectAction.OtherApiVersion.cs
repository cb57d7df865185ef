/*
 * Builds the command line for an Oracle schema compare run from a project file. The base switches
 * come first, then the project, then the optional deploy switches. Validation requires a project
 * value.
 */
using System;
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.Oracle.SchemaCompare
{
    class ProjectAction : SchemaCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();
            SendValidationErrorOn("Project", String.IsNullOrEmpty, "The project file needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            // A missing project argument makes the method return false even when the base call
            // succeeded, and the deploy switches are then not added.
            if (!AddArgumentProject(commandLine))
            {
                return false;
            }
            AddArgumentDeploy(commandLine);
            AddArgumentDeployAllObjects(commandLine);
            return result;
        }

        private void AddArgumentDeployAllObjects(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean("Deploy"))
            {
                commandLine.AddArgument("/deploy");
            }
        }

        private void AddArgumentDeploy(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean("DeployAllObjects"))
            {
                commandLine.AddArgument("/deployallobjects");
            }
        }
    }
}
