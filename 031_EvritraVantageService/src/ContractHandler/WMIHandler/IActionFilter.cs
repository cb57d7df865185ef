/*
 * Pair of parameterless hooks, PreAction and PostAction, with no return values.
 */
namespace Evritra.VantageService.ContractHandler.WMIHandler
{
    public interface IActionFilter
    {
        void PreAction();

        void PostAction();
    }
}
