/*
 * Holds a snapshot of a remote port forwarding tunnel's settings, mirrored into an owned
 * TElRemotePortForwardSSHTunnel after the base fields are copied.
 */
using SBSSHCommon;
using SBUtils;

namespace SBSSHForwarding
{
    public class TElSSHRemoteTunnelState : TElSSHTunnelState
    {
        protected internal TElRemotePortForwardSSHTunnel FTunnel;

        protected internal override void Import(TElSSHForwardingTunnel Tunnel)
        {
            base.Import(Tunnel);
            // Unlike the local state, this also copies the forwarded host and
            // UseDefaultBindAddress.
            FTunnel.Host = Tunnel.FForwardedHost;
            FTunnel.Port = Tunnel.FForwardedPort;
            FTunnel.ToHost = Tunnel.FDestHost;
            FTunnel.ToPort = Tunnel.FDestPort;
            FTunnel.UseDefaultBindAddress = Tunnel.UseDefaultBindAddress;
        }

        public TElSSHRemoteTunnelState(TElSSHForwardingTunnel Tunnel) : base(Tunnel)
        {
            // The tunnel copy is created with a null owner and is freed in Destroy.
            FTunnel = new TElRemotePortForwardSSHTunnel(null);
        }

        public override void Destroy()
        {
            object tempFTunnel = FTunnel;
            SBUtils.__Global.FreeAndNil(ref tempFTunnel);
            FTunnel = (TElRemotePortForwardSSHTunnel)tempFTunnel;
            base.Destroy();
        }
    }
}
