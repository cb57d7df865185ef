/*
 * Firmware kinds with fixed numeric values; zero means unknown.
 */
namespace Evritra.VantageService.ContractHandler.UEFIHandler
{
    public enum FirmwareType
    {
        FirmwareTypeUnknown = 0,
        FirmwareTypeBios = 1,
        FirmwareTypeUefi = 2,
        FirmwareTypeMax = 3
    }
}
