/*
 * Builds a SQL Compare command line that writes a snapshot of one source database. Validation
 * checks the raw source database and server properties. The command line uses the expanded
 * snapshot path, followed by the source connection switches.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    class MakeSnapShotAction : SQLCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();
            if (string.IsNullOrEmpty(Properties["Database1"]))
            {
                SendValidationError("Database1", "The source database needs to be specified.");
            }

            if (string.IsNullOrEmpty(Properties["Server1"]))
            {
                SendValidationError("Server1", "The source server needs to be specified.");
            }
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            if (!AddArgumentMakeSnapShot(commandLine))
            {
                return false;
            }

            AddArgumentServer1(commandLine);
            AddArgumentDatabase1(commandLine);
            AddArgumentUserName1(commandLine);
            AddArgumentPassword1(commandLine);
            return result;
        }

        private bool AddArgumentMakeSnapShot(CommandLineBuilder commandLine)
        {
            // The expanded value is used here. An empty result makes GetCommandLine return false
            // before any server or database switch is added, and Validate does not check this
            // property.
            var makeSnapShot = ExpandProperty("MakeSnapShot");
            if (string.IsNullOrEmpty(makeSnapShot))
            {
                return false;
            }
            commandLine.AddArgument("/MakeSnapShot", makeSnapShot, Quoting.Double);

            return true;
        }
    }
}
