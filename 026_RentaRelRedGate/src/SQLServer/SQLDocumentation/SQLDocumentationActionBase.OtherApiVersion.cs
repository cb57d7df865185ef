/*
 * Shared base for SQL Doc actions, giving the tool's display name and the key of its executable
 * path property.
 */
namespace RentaRel.RedGate.SQLServer.SQLDocumentation
{
    class SQLDocumentationActionBase : RedGateActionBase
    {
        protected override string ExecutablePathPropertyName()
        {
            return "SQLDocExecutablePath";
        }

        public override string ExecutableName()
        {
            return "SQL Doc";
        }

    }
}
