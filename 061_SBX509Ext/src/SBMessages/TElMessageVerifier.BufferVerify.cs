using System;

namespace SBMessages
{
	public partial class TElMessageVerifier
	{
		/// <summary>Verify over InSize bytes of InBuffer from InStartIndex; the content goes to OutBuffer from OutStartIndex.</summary>
		public int Verify(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			byte[] Out = OutSize > 0 ? new byte[OutSize] : null;
			int Size = OutSize;
			int Result = Verify(SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InSize), ref Out, ref Size);
			if (Result == 0 && Size > 0)
				Array.Copy(Out, 0, OutBuffer, OutStartIndex, Size);
			OutSize = Size;
			return Result;
		}
	}
}
