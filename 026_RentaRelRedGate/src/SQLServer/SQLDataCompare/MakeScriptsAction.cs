/*
 * Writes scripts from a source server and database into an existing folder. Validate requires
 * Database1, Server1 and MakeScripts after the inherited path check. GetCommandLine adds the
 * folder and the source connection switches after the inherited /Force, /Include and /Options
 * switches.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class MakeScriptsAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            // Call the inherited validations
            base.Validate();

            SendValidationErrorOn("Database1", PropertyIsNullOrEmpty, "The source database needs to be specified.");
            SendValidationErrorOn("Server1", PropertyIsNullOrEmpty, "The source server needs to be specified.");
            SendValidationErrorOn("MakeScripts", PropertyIsNullOrEmpty, "The script path needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            // The inherited result does not decide the outcome here: the method returns false only
            // for a missing MakeScripts folder.
            base.GetCommandLine(commandLine);

            if (!AddArgumentMakeScripts(commandLine))
                return false;

            AddArgumentServer1(commandLine);
            AddArgumentDatabase1(commandLine);
            AddArgumentUserName1(commandLine);
            AddArgumentPassword1(commandLine);

            return true;
        }
    }
}
