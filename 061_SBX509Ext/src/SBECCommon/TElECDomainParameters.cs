namespace SBECCommon
{
	/// <summary>
	/// The domain parameters of an elliptic curve key, named by the curve's OID.
	/// </summary>
	public class TElECDomainParameters : SBUtils.TSBDisposableBase
	{
		protected internal byte[] FCurveOID;

		/// <summary>
		/// Forgets the curve.
		/// </summary>
		public void Reset()
		{
			FCurveOID = SBUtils.__Global.EmptyArray();
		}

		public byte[] CurveOID { get { return FCurveOID; } set { FCurveOID = SBUtils.__Global.CloneArray(value); } }
	}
}
