using System;
using SBHTTPSCommon;
using SBHTTPSServer;
#if !CLR17
using System.Runtime.CompilerServices;
#endif
using SBSocket;
using SBX509;
using SBSSLCommon;
using SBSSLServer;
using SBUtils;
using SBWebSocketCommon;

namespace SBWebSocketServer
{
	public static class __Global
	{
		internal const string SWrongControl = "Wrong control type. Must be an instance of TElSSLServer.";
	}

	public class TElWebSocketServer : TElWebSocketBase
	{

		protected SBSSLServer.TElSSLServer GetServer()
		{
			if ((FControl as SBSSLServer.TElSSLServer) == null)
				throw new SBWebSocketCommon.EElWebSocketException(SBWebSocketServer.__Global.SWrongControl);
			return FControl as SBSSLServer.TElSSLServer;
		}
		
		protected override void ProcessMsg(SBWebSocketCommon.TElWebSocketMessage Msg)
		{
			if (Mode == 1 && !Msg.Mask)
			{
				DoCloseConnection(false, 1002);
				return;
			}

			SBUtils.__Global.CheckLicenseKey(10);
			if (!SBUtils.__Global.SwSPackageIncluded(12))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

            base.ProcessMsg(Msg);
        }

		protected override void IntDoSend(byte[] Buffer)
		{
			GetServer().SendData(Buffer);
		}
		
		protected override void IntCloseControl(bool Silent)
		{
			GetServer().Close(Silent);
		}
		
		public TElWebSocketServer() : base()
		{
			Mode = 1;
		}

		public TElWebSocketServer(SBSSLCommon.TElSSLClass Control) : base(Control)
		{
			Mode = 1;
		}

		public override SBWebSocketCommon.TElWebSocketBase.MetaClass GetMetaClass()
		{
			return TElWebSocketServer.MetaClass.fInstance;
		}

		public new class MetaClass : SBWebSocketCommon.TElWebSocketBase.MetaClass
		{
			internal static readonly MetaClass fInstance;


			public MetaClass() : base()
			{

			}

			public static MetaClass Instance { get { return fInstance; } }

			public override Type ActualType
            {
				get { return typeof(SBWebSocketServer.TElWebSocketServer); }
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override object @new()
			{
				return new TElWebSocketServer();
			}

			public override object @new(SBSSLCommon.TElSSLClass Control)
			{
				return new TElWebSocketServer(Control);
			}
		}
	}
}
