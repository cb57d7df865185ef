/*
 * Base class for the data-comparison actions. It supplies the executable-path property and display
 * name that RedGateActionBase needs, and it adds the switches common to every data action.
 * GetCommandLine sets ':' as the name/value separator, then adds /Force, /Include Identical and
 * /Options when they are set, so derived actions append their own switches after these. The
 * protected helpers for comparison keys, columns, export folder and output project each return
 * false when their property is blank, so a caller can tell whether the switch was added.
 */
using System.IO;
using RentaRel.CustomActionApi;

namespace RentaRel.RedGate.SQLServer.SQLDataCompare
{
    internal abstract class SQLDataCompareActionBase : SQLServerActionBase
    {
        public override bool GetCommandLine(CommandLineBuilder commandLine)
        {
            var result = base.GetCommandLine(commandLine);

            // Set after the inherited call and before any switch is added here, so both these
            // switches and the derived action's switches use ':'.
            commandLine.NameValueSeparator = ":";

            AddArgumentForce(commandLine);
            AddArgumentIncludeIdentical(commandLine);
            AddArgumentOptions(commandLine);

            return result;
        }

        protected bool AddArgumentComparisonKeys(CommandLineBuilder commandLine)
        {
            var comparisonKeys = ExpandProperty("ComparisonKeys");
            if (string.IsNullOrEmpty(comparisonKeys)) return false;

            commandLine.AddArgument("/ComparisonKeys", comparisonKeys, Quoting.Auto);
            return true;
        }

        protected bool AddArgumentExcludeColumns(CommandLineBuilder commandLine)
        {
            var comparisonKeys = ExpandProperty("ExcludeColumns");
            if (string.IsNullOrEmpty(comparisonKeys)) return false;

            commandLine.AddArgument("/ExcludeColumns", comparisonKeys, Quoting.Auto);
            return true;
        }

        protected bool AddArgumentIncludeColumns(CommandLineBuilder commandLine)
        {
            var comparisonKeys = ExpandProperty("IncludeColumns");
            if (string.IsNullOrEmpty(comparisonKeys)) return false;

            commandLine.AddArgument("/IncludeColumns", comparisonKeys, Quoting.Auto);
            return true;
        }

        /// <summary>
        /// Export must be an existing directory. A missing one sends a message naming the path and
        /// returns false, the same result as a blank value.
        /// </summary>
        protected bool AddArgumentExport(CommandLineBuilder commandLine)
        {
            var export = ExpandProperty("Export");
            if (string.IsNullOrEmpty(export)) return false;

            if (!Directory.Exists(export))
            {
                SendMessage(
                    $"The path specified for the Export path: [{export}] does not exist.");
                return false;
            }

            commandLine.AddArgument("/Export", export, Quoting.Auto);
            return true;
        }

        protected bool AddArgumentOutputProject(CommandLineBuilder commandLine)
        {
            var outputProject = ExpandProperty("OutputProject");
            if (string.IsNullOrEmpty(outputProject)) return false;

            commandLine.AddArgument("/OutputProject", outputProject, Quoting.Auto);
            return true;
        }

        /// <summary>
        /// RedGateActionBase.GetExecutablePath reads this property from the shared "Red Gate Tools"
        /// options to find the executable.
        /// </summary>
        protected override string ExecutablePathPropertyName() => "SQLDataCompareExecutablePath";

        public override string ExecutableName() => "SQL Data Compare";
    }
}
