using System;
using System.Collections.Generic;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// supported_groups (RFC 4492 5.1.1, RFC 7919, type 10): the named curves (and finite-field
	/// groups) offered, by their TLS numbers, in the order of preference set.
	/// </summary>
	public class TElECCurvesSSLExtension : TElCustomSSLExtension
	{
		protected internal List<int> FCurves = new List<int>();

		protected override int GetExtensionType()
		{
			return 10;
		}

		protected override void SetExtensionType(int Value)
		{
		}

		protected override void SetExtensionData(byte[] Value)
		{
			FCurves.Clear();
			int len = SBUtils.__Global.Length(Value) >= 2 ? Math.Min((Value[0] << 8) | Value[1], Value.Length - 2) : 0;
			for (int i = 0; i + 1 < len; i += 2)
				FCurves.Add((Value[2 + i] << 8) | Value[3 + i]);
		}

		protected override byte[] GetExtensionData()
		{
			byte[] Result = new byte[2 + FCurves.Count * 2];
			Result[0] = (byte)((FCurves.Count * 2) >> 8);
			Result[1] = (byte)(FCurves.Count * 2);
			for (int i = 0; i < FCurves.Count; i++)
			{
				Result[2 + i * 2] = (byte)(FCurves[i] >> 8);
				Result[3 + i * 2] = (byte)FCurves[i];
			}
			return Result;
		}

		public override void Clear()
		{
			base.Clear();
			FCurves.Clear();
		}

		/// <summary>
		/// Adds (to the end) or removes the curve with TLS number Index.
		/// </summary>
		public void SetCurves(int Index, bool Enabled)
		{
			FCurves.Remove(Index);
			if (Enabled)
				FCurves.Add(Index);
		}

		public bool IsCurveEnabled(int Index)
		{
			return FCurves.Contains(Index);
		}

		public int CurveCount
		{
			get { return FCurves.Count; }
		}

		public int get_Curves(int Index)
		{
			return FCurves[Index];
		}
	}
}
