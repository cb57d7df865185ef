using Canlender;
using Microsoft.Win32;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BatteryCalender.Helper
{
    /// <summary>
    /// The calendar clients for this product (consumer or commercial, from the machine info), and
    /// the network check before a login. The endpoints of calendar B can be set under the calendar
    /// key (google_auth_uri, google_token_uri), as for a local server.
    /// </summary>
    public class CustomHelper
    {
        const string OUTLOOK_TYPE = "Outlookの予定表";
        const string GOOGLE_TYPE = "Googleカレンダー";

        static bool IsConsumer() =>
            RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALTETIX_MACHINE_PATH, Constant.CALTETIX_MACHINE_NAME) == "Consumer";

        public static GoogleInfo GetGoogleInfo()
        {
            var info = new GoogleInfo
            {
                clientId = IsConsumer() ? Constant.G_CLIENTID_LES : Constant.G_CLIENTID_PST,
                clientSecret = IsConsumer() ? Constant.G_CLIENTS_SECRECT_LES : Constant.G_CLIENTS_SECRECT_PST
            };
            info.authorizationServerUrl = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALENDER_REG_PATH, "google_auth_uri") ?? info.authorizationServerUrl;
            info.tokenServerUrl = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALENDER_REG_PATH, "google_token_uri") ?? info.tokenServerUrl;
            return info;
        }

        public static OutlookInfo GetOutlookInfo()
        {
            return new OutlookInfo
            {
                clientId = IsConsumer() ? Constant.CLIENTID_LES : Constant.CLIENTID_PST,
                appName = IsConsumer() ? Constant.APPNAME_LES : Constant.APPNAME_PST
            };
        }

        /// <summary>
        /// A network is up and, for a calendar, its sign-in server takes a connection within 3 s.
        /// </summary>
        public static bool IsConnectedToInternet(string type)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            string server = type == GOOGLE_TYPE ? GetGoogleInfo().authorizationServerUrl : type == OUTLOOK_TYPE ? GetOutlookInfo().authority : null;
            if (server == null)
                return true;
            try
            {
                var uri = new Uri(server);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(3000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
