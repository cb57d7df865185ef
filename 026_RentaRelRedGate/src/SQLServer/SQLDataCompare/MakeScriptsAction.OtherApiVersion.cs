/*
 * Makes scripts from a source database. Validate requires Database1, Server1 and MakeScripts on
 * top of the executable-path check. GetCommandLine adds the shared data-compare arguments, then
 * the script folder, server, database and credentials.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal class MakeScriptsAction : SQLDataCompareActionBase
    {
        public override void Validate()
        {
            base.Validate();

            SendValidationErrorOn("Database1", PropertyIsNullOrEmpty, "The source database needs to be specified.");
            SendValidationErrorOn("Server1", PropertyIsNullOrEmpty, "The source server needs to be specified.");
            SendValidationErrorOn("MakeScripts", PropertyIsNullOrEmpty, "The script path needs to be specified.");
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            // The base result is not used. False comes only when the script folder does not exist,
            // and in that case no server or database arguments follow.
            base.GetCommandLine(commandLine);

            if (!AddArgumentMakeScripts(commandLine))
            {
                return false;
            }

            AddArgumentServer1(commandLine);
            AddArgumentDatabase1(commandLine);
            AddArgumentUserName1(commandLine);
            AddArgumentPassword1(commandLine);

            return true;
        }
    }
}
