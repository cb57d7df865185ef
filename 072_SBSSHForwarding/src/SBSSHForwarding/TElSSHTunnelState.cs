/*
 * Holds a copy of a forwarding tunnel's hosts, ports, IPv6 flags and proxy setting, taken by
 * Import, and compares them against a tunnel through Matches. The local and remote subclasses
 * extend Import to fill their own tunnel objects.
 */
using SBUtils;

namespace SBSSHForwarding
{
    public class TElSSHTunnelState : TSBDisposableBase
    {
        protected internal bool FActive;
        protected internal string FForwardedHost;
        protected internal int FForwardedPort;
        protected internal string FDestHost;
        protected internal int FDestPort;
        protected internal bool FDestUseIPv6;
        protected internal bool FForwardedUseIPv6;
        /// <summary>
        /// Starts at 0, and Import does not change it.
        /// </summary>
        protected internal int FBoundPort;
        protected internal bool FUseProxySettingsForForwardedConnections;

        protected internal virtual void Import(TElSSHForwardingTunnel Tunnel)
        {
            FForwardedHost = Tunnel.ForwardedHost;
            FForwardedPort = Tunnel.ForwardedPort;
            FDestHost = Tunnel.DestHost;
            FDestPort = Tunnel.DestPort;
            FDestUseIPv6 = Tunnel.DestUseIPv6;
            FForwardedUseIPv6 = Tunnel.ForwardedUseIPv6;
            FUseProxySettingsForForwardedConnections = Tunnel.UseProxySettingsForForwardedConnections;
        }

        protected internal virtual bool Matches(TElSSHForwardingTunnel Tunnel)
        {
            // Only the hosts and ports are compared. For example, identical forwarded host and
            // port with destination ports 22 and 2222 gives false. The IPv6 and proxy flags do not
            // affect the result.
            return (SBUtils.__Global.CompareStr(FForwardedHost, Tunnel.ForwardedHost) == 0) && 
                (FForwardedPort == Tunnel.ForwardedPort) && (SBUtils.__Global.CompareStr(FDestHost, Tunnel.DestHost) == 0) && 
                (FDestPort == Tunnel.DestPort);
        }

        /// <summary>
        /// The tunnel this state was created for. Import takes its tunnel as a separate argument.
        /// </summary>
        protected internal TElSSHForwardingTunnel FFwdTunnel;

        public TElSSHTunnelState(TElSSHForwardingTunnel Tunnel) : base()
        {
            // The constructor stores the tunnel but does not copy its settings. Import has to be
            // called to fill the fields.
            FFwdTunnel = Tunnel;
            FBoundPort = 0;
            FActive = false;
        }
    }
}
