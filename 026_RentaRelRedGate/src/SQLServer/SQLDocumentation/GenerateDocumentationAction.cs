/*
 * Builds the documentation tool's command line from optional properties: project, server,
 * credentials, database, an all-databases flag, file type and page. Validate performs only the
 * inherited executable-path check, so none of these is required. Each string property is expanded,
 * and its switch is added only when the value is non-empty, in the order written, with ':' as the
 * separator.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDocumentation
{
    internal class GenerateDocumentationAction : SQLDocumentationActionBase
    {
        public override void Validate() => base.Validate();

        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            commandLine.NameValueSeparator = ":";

            var project = ExpandProperty("Project");
            if (!string.IsNullOrEmpty(project))
                commandLine.AddArgument("/Project", project, Quoting.Auto);

            var server = ExpandProperty("Server");
            if (!string.IsNullOrEmpty(server))
                commandLine.AddArgument("/Server", server, Quoting.Auto);

            var userName = ExpandProperty("UserName");
            if (!string.IsNullOrEmpty(userName))
                commandLine.AddArgument("/UserName", userName, Quoting.Auto);

            var password = ExpandProperty("Password");
            if (!string.IsNullOrEmpty(password))
                commandLine.AddArgument("/Password", password, Quoting.Auto);

            var database = ExpandProperty("Database");
            if (!string.IsNullOrEmpty(database))
                commandLine.AddArgument("/Database", database, Quoting.Auto);

            // Read as a boolean rather than expanded; true adds a bare /AllDbs switch.
            var allDbs = Properties.PropertyAsBoolean["AllDbs"];
            if (allDbs)
                commandLine.AddArgument("/AllDbs");

            // FileType and Page use Quoting.Legacy, as ReportType does in the base class; the
            // other values use Quoting.Auto.
            var fileType = ExpandProperty("FileType");
            if (!string.IsNullOrEmpty(fileType))
                commandLine.AddArgument("/FileType", fileType, Quoting.Legacy);

            var page = ExpandProperty("Page");
            if (!string.IsNullOrEmpty(page))
                commandLine.AddArgument("/Page", page, Quoting.Legacy);

            return result;
        }
    }
}
