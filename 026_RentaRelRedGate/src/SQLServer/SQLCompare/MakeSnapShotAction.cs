/*
 * Saves a snapshot of a source database. Validate requires Database1 and Server1 after the
 * inherited checks, and GetCommandLine adds the snapshot path and the source connection switches
 * after the inherited arguments.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    internal class MakeSnapShotAction : SQLCompareActionBase
    {
        public override void Validate()
        {
            // Call the inherited validations
            base.Validate();

            if (string.IsNullOrEmpty(Properties.PropertyAsString["Database1"]))
                SendValidationError("Database1", $"The source database needs to be specified.");
            if (string.IsNullOrEmpty(Properties.PropertyAsString["Server1"]))
                SendValidationError("Server1", $"The source server needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            // Validate does not check MakeSnapShot, so a blank value shows up here as false and no
            // source switches are added. Otherwise the inherited result is returned.
            if (!AddArgumentMakeSnapShot(commandLine))
                return false;

            AddArgumentServer1(commandLine);
            AddArgumentDatabase1(commandLine);
            AddArgumentUserName1(commandLine);
            AddArgumentPassword1(commandLine);

            return result;
        }

        /// <summary>
        /// Unlike the MakeScripts helper, this makes no existence check; the expanded path is
        /// passed as given.
        /// </summary>
        bool AddArgumentMakeSnapShot(CommandLineBuilder commandLine)
        {
            var makeSnapShot = ExpandProperty("MakeSnapShot");

            if (string.IsNullOrEmpty(makeSnapShot)) return false;

            commandLine.AddArgument("/MakeSnapShot", makeSnapShot, Quoting.Auto);
            return true;
        }
    }
}
