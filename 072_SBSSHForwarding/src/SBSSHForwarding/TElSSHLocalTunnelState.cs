/*
 * Holds a snapshot of a local port forwarding tunnel's settings, copied into an owned
 * TElLocalPortForwardSSHTunnel, plus a field for its listening thread.
 */
using SBSSHCommon;
using SBUtils;

namespace SBSSHForwarding
{
    public class TElSSHLocalTunnelState : TElSSHTunnelState
    {
        protected internal TElLocalPortForwardSSHTunnel FTunnel;
        protected internal TElSSHLPFListeningThread FThread;

        protected internal override void Import(TElSSHForwardingTunnel Tunnel)
        {
            base.Import(Tunnel);
            // The values come from the tunnel's fields: the forwarded port becomes Port, and the
            // destination host and port become ToHost and ToPort.
            FTunnel.Port = Tunnel.FForwardedPort;
            FTunnel.ToHost = Tunnel.FDestHost;
            FTunnel.ToPort = Tunnel.FDestPort;
        }

        public TElSSHLocalTunnelState(TElSSHForwardingTunnel Tunnel) : base(Tunnel)
        {
            FTunnel = new TElLocalPortForwardSSHTunnel(null);
        }

        public override void Destroy()
        {
            object tempFTunnel = FTunnel;
            // Frees the owned tunnel copy first, then runs the base cleanup.
            SBUtils.__Global.FreeAndNil(ref tempFTunnel);
            FTunnel = (TElLocalPortForwardSSHTunnel)tempFTunnel;
            base.Destroy();
        }
    }
}
