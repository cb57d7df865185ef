using System;
using SBUtils;

namespace SBTarEntities
{
	/// <summary>
	/// A fixed layout of byte fields read from and written to a header buffer; a field shorter
	/// than its width is padded with zeros when saved.
	/// </summary>
	public abstract class TElTarHeaderBlock : TSBDisposableBase
	{
		protected byte[][] FFields;

		protected abstract int[] Widths { get; }

		protected TElTarHeaderBlock()
		{
			FFields = new byte[Widths.Length][];
			for (int i = 0; i < FFields.Length; i++)
				FFields[i] = new byte[Widths[i]];
		}

		protected byte[] GetField(int Index)
		{
			return FFields[Index];
		}

		protected void SetField(int Index, byte[] Value)
		{
			byte[] F = new byte[Widths[Index]];
			if (Value != null)
				Array.Copy(Value, F, Math.Min(Value.Length, F.Length));
			FFields[Index] = F;
		}

		/// <summary>Reads the fields from the start of Buffer; missing bytes read as zeros.</summary>
		public void LoadFromBuffer(byte[] Buffer)
		{
			LoadFromBuffer(Buffer, 0);
		}

		public void LoadFromBuffer(byte[] Buffer, int Offset)
		{
			int P = Offset;
			for (int i = 0; i < FFields.Length; i++)
			{
				byte[] F = new byte[Widths[i]];
				if (Buffer != null && P < Buffer.Length)
					Array.Copy(Buffer, P, F, 0, Math.Min(F.Length, Buffer.Length - P));
				FFields[i] = F;
				P += Widths[i];
			}
		}

		public byte[] SaveToBuffer()
		{
			int L = 0;
			foreach (int W in Widths)
				L += W;
			byte[] Result = new byte[L];
			int P = 0;
			for (int i = 0; i < FFields.Length; i++)
			{
				Array.Copy(FFields[i], 0, Result, P, Widths[i]);
				P += Widths[i];
			}
			return Result;
		}

		protected void AssignFields(TElTarHeaderBlock Source)
		{
			for (int i = 0; i < FFields.Length; i++)
				FFields[i] = (byte[])Source.FFields[i].Clone();
		}
	}
}
