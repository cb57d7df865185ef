using System.ServiceProcess;

namespace CyroRel
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            // One service in this process. ServiceBase.Run blocks until the service stops.
            var servicesToRun = new ServiceBase[]
            {
                new CyroRel()
            };
            ServiceBase.Run(servicesToRun);
        }
    }
}
