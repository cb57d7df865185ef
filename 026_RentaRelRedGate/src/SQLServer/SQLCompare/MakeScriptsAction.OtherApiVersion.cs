/*
 * Builds a SQL Compare command line that scripts a single source database to a path. Validation
 * requires the source database, server and script path. The command line adds the script path
 * first, then the source connection switches and an optional case-sensitivity switch.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    public class MakeScriptsAction : SQLCompareActionBase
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
            // The base result is discarded: once the script path is added, this method returns
            // true even if the base call returned false.
            base.GetCommandLine(commandLine);

            if (!AddArgumentMakeScripts(commandLine))
            {
                return false;
            }

            AddArgumentServer1(commandLine);
            AddArgumentDatabase1(commandLine);
            AddArgumentUserName1(commandLine);
            AddArgumentPassword1(commandLine);
            AddArgumentIgnoreSourceCaseSensitivity(commandLine);
            return true;
        }

        private void AddArgumentIgnoreSourceCaseSensitivity(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean("IgnoreSourceCaseSensitivity"))
            {
                commandLine.AddArgument("/IgnoreSourceCaseSensitivity");
            }
        }

    }
}
