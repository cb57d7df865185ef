using SBUtils;
using SBDC;

namespace SBDCSec
{
	/// <summary>
	/// Settings of a distributed operation on the starting side: how the remote signature is made
	/// (AsyncSignMethod) and how requests are signed (SecurityParameters).
	/// </summary>
	public class TElDCParameters : TSBDisposableBase
	{
		protected TElDCSecurityParameters FSecurityParameters = new TElDCSecurityParameters();
		protected TSBDCAsyncSignMethod FAsyncSignMethod = TSBDCAsyncSignMethod.asmPKCS1;

		public override void Destroy()
		{
			FSecurityParameters.Dispose();
			base.Destroy();
		}

		public TElDCSecurityParameters SecurityParameters
		{
			get { return FSecurityParameters; }
		}

		public TSBDCAsyncSignMethod AsyncSignMethod
		{
			get { return FAsyncSignMethod; }
			set { FAsyncSignMethod = value; }
		}
	}
}
