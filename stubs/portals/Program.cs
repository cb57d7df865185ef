// Stand-in for the government portals that solvetra drives (social insurance, e-signature, letters to public
// bodies): serves their pages on 127.0.0.1 until Enter is pressed.
using System;

namespace PortalStandIn {
    public static class Program {
        public static void Main(string[] args) {
            if (args.Length != 3) {
                Console.Error.WriteLine("usage: PortalStandIn.exe <port> <login> <password>");
                return;
            }
            using (PortalServer server = new PortalServer(int.Parse(args[0]), new Account { Login = args[1], Password = args[2] })) {
                server.Received += Console.WriteLine;
                Console.WriteLine("Portals at " + server.BaseUrl + " (Enter stops)");
                if (Console.ReadLine() == null) {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }
    }
}
