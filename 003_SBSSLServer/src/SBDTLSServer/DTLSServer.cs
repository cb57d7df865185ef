/*
 * A DTLS server built on the TLS server: both constructors switch the base into DTLS mode, set the
 * version mask and remove cipher suites that cannot run over datagrams. The cookie is 32 fresh
 * random bytes unless Options bit 2 is set, and then it is empty; the factory sets that bit for
 * clients it flags as OpenSSL. The factory calls the handshake-sequence and receive-handler
 * overrides when it hands a buffered ClientHello to a new instance. The retransmission timer is
 * reported as needed in every case.
 */
using System;
using SBUtils;
using SBHashFunction;
using SBSharedResource;
using SBSSLServer;

namespace SBDTLSServer
{
	[System.ComponentModel.ToolboxItem(true)]
		public class TElDTLSServer : TElSSLServer
	{
		protected override byte[] GenerateCookie()
		{
			byte[] result =	null;

			if ((Options & 2) == 0)
			{
				SBUtils.__Global.SetLength(ref result, 32);
				SBRandom.__Global.SBRndGenerate(result, 0, result != null ? result.Length : 0);
			}
			else
				result = SBUtils.__Global.EmptyArray();
			return result;
		}

		protected internal override void DTLSIncHandshakeMessageSeq()
		{
			base.DTLSIncHandshakeMessageSeq();
		}

		protected internal override void SetOnReceive(SBSSLCommon.TSBReceiveEvent Handler)
		{
			base.SetOnReceive(Handler);
		}
		
		protected internal override SBSSLCommon.TSBReceiveEvent GetOnReceive()
		{
			return base.GetOnReceive();
		}
		
		/// <summary>
		/// Returns true whatever UseRetransmissionTimer or any other setting holds.
		/// </summary>
		protected internal override bool RetransmissionTimerNeeded()
		{
			return true;
		}



	    public TElDTLSServer(System.ComponentModel.Component Owner) : base(Owner)
	    {
	        FUseDTLS = true;
	        FVersions = 28;
	        DisableNonDTLSCipherSuites();

	    }

        public TElDTLSServer()

	    {
	        FUseDTLS = true;
	        FVersions = 28;
	        DisableNonDTLSCipherSuites();
        }


       


        /// <summary>
        /// Backed by FDTLSUseVerificationRequests. The factory turns it off on the instances it
        /// creates, because it has already run the cookie exchange for them.
        /// </summary>
        protected internal override bool UseClientVerification{get{return FDTLSUseVerificationRequests;}set{FDTLSUseVerificationRequests = value;}}
        public override int DatagramSize{get{return FDatagramSize;} set{ SetDatagramSize(value); }}
        public override int MaxDataSize{get{ return  base.GetMaxDataSize(); }}
        public override bool SplitLongData{get{return FSplitLongData;}set{FSplitLongData = value;}}
        public override bool UseRetransmissionTimer{get{return FUseRetransmissionTimer;}set{FUseRetransmissionTimer = value;}}
        public override int TimerValue{get{return FTimerValue;}set{ SetTimerValue(value); }}
        public override bool AutoAdjustTimerValue{get{return FAutoAdjustTimerValue;}set{FAutoAdjustTimerValue = value;}}

        public override SBSSLCommon.TElSSLClass.MetaClass GetMetaClass()
        { 
             return MetaClass.fInstance;
        }

        public new class MetaClass : TElSSLServer.MetaClass
        {		 
		    internal static readonly TElDTLSServer.MetaClass fInstance;

		    public MetaClass()
		    {}

            public static TElDTLSServer.MetaClass Instance
		    {
			    get { return fInstance; }
		    }

            public override Type ActualType
		    {
			    get { return typeof(TElDTLSServer); }
		    }

		    static MetaClass()
		    {
			    fInstance = new TElDTLSServer.MetaClass();
		    }

		    public object  @new(System.ComponentModel.Component Owner)
		    {
			    return new TElDTLSServer(Owner);
         	}

            public override object @new()
            {
                return new TElDTLSServer();
            }

        }


    }
}
