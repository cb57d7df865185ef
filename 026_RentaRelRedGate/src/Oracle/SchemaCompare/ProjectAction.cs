using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.Oracle.SchemaCompare
{
    /// <summary>
    /// Invoke an existing Schema Compare project
    /// </summary>
    /// <remarks>
    /// This will build the command line parameters and arguments that are required to 
    /// invoke an existing Schema Compare project.
    /// </remarks>
    internal class ProjectAction : SchemaCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();
            SendValidationErrorOn("Project", PropertyIsNullOrEmpty, "The project file needs to be specified.");
        }

        /// <summary>
        /// The project switch is mandatory. If it cannot be added, false is returned at once and no
        /// deploy switches follow, even when the base succeeded.
        /// </summary>
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            if (!AddArgumentProject(commandLine))
                return false;

            // The two deploy switches are checked independently, so both can appear on the same
            // command line.
            AddArgumentDeploy(commandLine);
            AddArgumentDeployAllObjects(commandLine);
            return result;
        }

        private void AddArgumentDeployAllObjects(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["Deploy"])
                commandLine.AddArgument("/deploy");
        }

        private void AddArgumentDeploy(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["DeployAllObjects"])
                commandLine.AddArgument("/deployallobjects");
        }
    }
}
