/*
 * Base for SQL Data Compare actions. GetCommandLine lays down the arguments these actions share,
 * and subclasses append their own after calling it. The executable is located through the
 * SQLDataCompareExecutablePath property. The optional helpers here each read one property and
 * return true only when they added its argument, so an empty property and a rejected one both give
 * false.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal abstract class SQLDataCompareActionBase : SQLServerActionBase
    {
        protected SQLDataCompareActionBase()
        {
        }

        /// <summary>
        /// The ":" separator is set after the base call and before the three arguments added here,
        /// and it stays set for the subclass arguments that follow. The base result is passed
        /// through unchanged, whatever these three add.
        /// </summary>
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            bool result = base.GetCommandLine(commandLine);

            commandLine.NameValueSeparator = ":";

            AddArgumentForce(commandLine);
            AddArgumentIncludeIdentical(commandLine);
            AddArgumentOptions(commandLine);

            return result;
        }

        protected bool AddArgumentComparisonKeys(CommandLineBuilder commandLine)
        {
            string comparisonKeys = ExpandProperty("ComparisonKeys");

            if (string.IsNullOrEmpty(comparisonKeys))
            {
                return false;
            }

            commandLine.AddArgument("/ComparisonKeys", comparisonKeys, Quoting.quoteAlways);
            return true;
        }

        protected bool AddArgumentExcludeColumns(CommandLineBuilder commandLine)
        {
            string excludeColumns = ExpandProperty("ExcludeColumns");

            if (string.IsNullOrEmpty(excludeColumns))
            {
                return false;
            }

            commandLine.AddArgument("/ExcludeColumns", excludeColumns, Quoting.quoteAlways);
            return true;
        }

        protected bool AddArgumentIncludeColumns(CommandLineBuilder commandLine)
        {
            string includeColumns = ExpandProperty("IncludeColumns");

            if (string.IsNullOrEmpty(includeColumns))
            {
                return false;
            }

            commandLine.AddArgument("/IncludeColumns", includeColumns, Quoting.quoteAlways);
            return true;
        }

        protected bool AddArgumentExport(CommandLineBuilder commandLine)
        {
            string exportPath = ExpandProperty("Export");

            if (string.IsNullOrEmpty(exportPath))
            {
                return false;
            }

            // Unlike the other helpers here, this path must be an existing directory. A missing
            // directory sends an error message and adds nothing.
            if (!System.IO.Directory.Exists(exportPath))
            {
                SendMessage(string.Format("The path specified for the Export path: [{0}] does not exist.", exportPath),
                            MessageType.mtError);

                return false;
            }

            commandLine.AddArgument("/Export", exportPath, Quoting.quoteAlways);
            return true;
        }

        protected bool AddArgumentOutputProject(CommandLineBuilder commandLine)
        {
            string outputProject = ExpandProperty("OutputProject");

            if (string.IsNullOrEmpty(outputProject))
            {
                return false;
            }

            commandLine.AddArgument("/OutputProject", outputProject, Quoting.quoteAlways);
            return true;
        }

        /// <summary>
        /// This is the key that GetExecutablePath reads from the "Red Gate Tools" options to find
        /// the executable.
        /// </summary>
        protected override string ExecutablePathPropertyName()
        {
            return "SQLDataCompareExecutablePath";
        }

        /// <summary>
        /// Display name used in the executable-path errors and in every exit-code message of
        /// InterpretResult.
        /// </summary>
        public override string ExecutableName()
        {
            return "SQL Data Compare";
        }
    }
}
