/*
 * Points the shared base class at the SQLDocExecutablePath option and names the tool SQL Doc in
 * messages.
 */
namespace RentaRel.RedGate.SQLServer.SQLDocumentation
{
    internal class SQLDocumentationActionBase : RedGateActionBase
    {
        protected override string ExecutablePathPropertyName() => "SQLDocExecutablePath";

        public override string ExecutableName() => "SQL Doc";
    }
}
