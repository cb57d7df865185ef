using System;
using System.Collections.Generic;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// ec_point_formats (RFC 4492 5.1.2, type 11): 0 uncompressed, 1 and 2 compressed.
	/// </summary>
	public class TElECPointsSSLExtension : TElCustomSSLExtension
	{
		protected internal List<byte> FPoints = new List<byte>();

		protected override int GetExtensionType()
		{
			return 11;
		}

		protected override void SetExtensionType(int Value)
		{
		}

		protected override void SetExtensionData(byte[] Value)
		{
			FPoints.Clear();
			int len = SBUtils.__Global.Length(Value) >= 1 ? Math.Min(Value[0], Value.Length - 1) : 0;
			for (int i = 0; i < len; i++)
				FPoints.Add(Value[1 + i]);
		}

		protected override byte[] GetExtensionData()
		{
			byte[] Result = new byte[1 + FPoints.Count];
			Result[0] = (byte)FPoints.Count;
			FPoints.CopyTo(Result, 1);
			return Result;
		}

		public override void Clear()
		{
			base.Clear();
			FPoints.Clear();
		}

		public void SetPointType(byte Index, bool Enabled)
		{
			FPoints.Remove(Index);
			if (Enabled)
				FPoints.Add(Index);
		}

		public bool GetPointType(byte Index)
		{
			return FPoints.Contains(Index);
		}
	}
}
