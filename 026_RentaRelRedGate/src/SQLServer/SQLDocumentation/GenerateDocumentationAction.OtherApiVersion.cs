/*
 * Builds the SQL Doc command line for generating database documentation. Each optional setting is
 * expanded and added only when it is non-empty, so unset properties produce no switch. Connection
 * and project values are always wrapped in double quotes, while file type and page are quoted only
 * when they contain spaces. Validation adds nothing beyond the base checks.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDocumentation
{
    class GenerateDocumentationAction : SQLDocumentationActionBase
    {
        public override void Validate()
        {
            base.Validate();
        }

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);
            // The separator is set after the base call, so every switch added here takes
            // name:value form, such as /Server:"db01".
            commandLine.NameValueSeparator = ":";

            var project = ExpandProperty("Project");
            if (!string.IsNullOrEmpty(project))
            {
                commandLine.AddArgument("/Project", project, Quoting.Double);
            }

            var server = ExpandProperty("Server");
            if (!string.IsNullOrEmpty(server))
            {
                commandLine.AddArgument("/Server", server, Quoting.Double);
            }

            var userName = ExpandProperty("UserName");
            if (!string.IsNullOrEmpty(userName))
            {
                commandLine.AddArgument("/UserName", userName, Quoting.Double);
            }

            var password = ExpandProperty("Password");
            if (!string.IsNullOrEmpty(password))
            {
                commandLine.AddArgument("/Password", password, Quoting.Double);
            }

            var database = ExpandProperty("Database");
            if (!string.IsNullOrEmpty(database))
            {
                commandLine.AddArgument("/Database", database, Quoting.Double);
            }

            // AllDbs is a bare flag added when the property reads as true. It is added alongside
            // any /Database value rather than replacing it.
            if (Properties.PropertyAsBoolean("AllDbs"))
            {
                commandLine.AddArgument("/AllDbs");
            }

            var fileType = ExpandProperty("FileType");
            if (!string.IsNullOrEmpty(fileType))
            {
                commandLine.AddArgument("/FileType", fileType,
                    Quoting.QuoteIfContainsSpaces);
            }

            var page = ExpandProperty("Page");
            if (!string.IsNullOrEmpty(page))
            {
                commandLine.AddArgument("/Page", page,
                    Quoting.QuoteIfContainsSpaces);
            }

            return result;
        }
    }
}
