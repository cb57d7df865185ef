/*
 * Names three contexts: validation, execution and design time.
 */
namespace RentaRel.RedGate
{
    public enum ContextType
    {
        Validation,
        Execution,
        DesignTime
    }
}
