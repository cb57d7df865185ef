/*
 * Writes scripts from a source server and database into an existing folder. Validate adds checks
 * for the source database, server and script path after the inherited checks. GetCommandLine
 * appends the script folder, the source connection switches and the optional case-sensitivity flag
 * after the inherited arguments.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLCompare
{
    public class MakeScriptsAction : SQLCompareActionBase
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
            // Whatever this call returns, the method returns false only when the MakeScripts
            // folder does not exist, and true otherwise.
            base.GetCommandLine(commandLine);

            if (!AddArgumentMakeScripts(commandLine))
                return false;

            AddArgumentServer1(commandLine);
            AddArgumentDatabase1(commandLine);
            AddArgumentUserName1(commandLine);
            AddArgumentPassword1(commandLine);
            AddArgumentIgnoreSourceCaseSensitivity(commandLine);

            return true;
        }

        /// <summary>
        /// Adds the bare flag only when IgnoreSourceCaseSensitivity is true.
        /// </summary>
        void AddArgumentIgnoreSourceCaseSensitivity(CommandLineBuilder commandLine)
        {
            if (Properties.PropertyAsBoolean["IgnoreSourceCaseSensitivity"])
                commandLine.AddArgument("/IgnoreSourceCaseSensitivity");
        }
    }
}
