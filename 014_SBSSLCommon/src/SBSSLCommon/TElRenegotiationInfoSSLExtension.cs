using System;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// renegotiation_info (RFC 5746, type 0xFF01): the verify data of the previous handshake,
	/// empty on the first one.
	/// </summary>
	public class TElRenegotiationInfoSSLExtension : TElCustomSSLExtension
	{
		protected internal byte[] FInfo = SBUtils.__Global.EmptyArray();

		protected override int GetExtensionType()
		{
			return 0xFF01;
		}

		protected override void SetExtensionType(int Value)
		{
		}

		protected override void SetExtensionData(byte[] Value)
		{
			int len = SBUtils.__Global.Length(Value);
			FInfo = len > 0 ? SBUtils.__Global.CloneArray(Value, 1, Math.Min(Value[0], len - 1)) : SBUtils.__Global.EmptyArray();
		}

		protected override byte[] GetExtensionData()
		{
			byte[] Result = new byte[SBUtils.__Global.Length(FInfo) + 1];
			Result[0] = (byte)SBUtils.__Global.Length(FInfo);
			SBUtils.__Global.SBMove(FInfo, 0, Result, 1, Result.Length - 1);
			return Result;
		}

		public override void Clear()
		{
			base.Clear();
			FInfo = SBUtils.__Global.EmptyArray();
		}

		public byte[] Info
		{
			get { return SBUtils.__Global.CloneArray(FInfo); }
			set { FInfo = SBUtils.__Global.CloneArray(value); }
		}
	}
}
