/*
 * Handles the "VantageService.CertHash" contract. For "Get-Config" it runs the cert hash lookup on
 * the thread pool and returns its JSON as the payload. The payload is null when the lookup has not
 * finished within 3.5 s or has faulted. Any other command returns null.
 */
using Evritra.VantageService.Utilities.Contract;
using System.Threading.Tasks;

namespace Evritra.VantageService.ContractHandler.Certhash
{
    internal static class CerthashResponder
    {
        public const string Contract = "VantageService.CertHash";
        public const string GetCommand = "Get-Config";
        public static Response HandleContract(string command, string payload)
        {
            if (command == GetCommand)
            {
                var task = Task.Run(() =>
                {
                    var config = new CerthashConfig();

                    return config.GetCertHash()?.ToJson();
                });
                var timeout = Task.Delay(3500);
                // The lookup task keeps running after a timeout, so its download may still fill
                // the shared caches.
                Task.WaitAny(timeout, task);
                return new Response
                {
                    Payload = task.Status == TaskStatus.RanToCompletion ? task.Result : null
                };
            }
            return null;
        }
    }
}
