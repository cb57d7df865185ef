using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    [ComImport, Guid("352FFBA8-0973-437C-A61F-F64CAFD81DF9"), InterfaceType((short)1)]
    public interface IUIAutomationCondition
    {
    }
}
