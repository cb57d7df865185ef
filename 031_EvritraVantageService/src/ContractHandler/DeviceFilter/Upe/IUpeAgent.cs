/*
 * Internal contract exposing tags and two asynchronous requests, device registration and fetching
 * essentials, each yielding an UpeEssential.
 */
using Evritra.VantageService.ContractHandler.DeviceFilter.Upe.Model;
using System.Threading.Tasks;

namespace Evritra.VantageService.ContractHandler.DeviceFilter.Upe
{
    internal interface IUpeAgent
    {
        string[] Tags { get; }

        Task<UpeEssential> HandleRegisterDeviceRequest(UpeEssential upeEssential);

        Task<UpeEssential> HandleGetUpeEssentialRequest();
    }
}
