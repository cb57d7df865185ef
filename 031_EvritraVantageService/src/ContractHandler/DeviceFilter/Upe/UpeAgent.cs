using Evritra.VantageService.ContractHandler.DeviceFilter.Upe.Model;
using System.Threading.Tasks;

namespace Evritra.VantageService.ContractHandler.DeviceFilter.Upe
{
    /// <summary>
    /// Keeps the essential of the last device registration; its tags feed the config filters.
    /// </summary>
    internal class UpeAgent : IUpeAgent
    {
        public static UpeAgent Instance { get; } = new UpeAgent();

        private UpeEssential _essential;

        private UpeAgent()
        {
        }

        public string[] Tags => _essential?.Tags;

        public Task<UpeEssential> HandleRegisterDeviceRequest(UpeEssential upeEssential)
        {
            _essential = upeEssential;
            return Task.FromResult(_essential);
        }

        public Task<UpeEssential> HandleGetUpeEssentialRequest()
        {
            return Task.FromResult(_essential);
        }
    }
}
