/*
 * Two disposable records: one holds a byte array with its owning manager, a length and a vacancy
 * flag; the other holds a string, bytes and an integer.
 */
namespace SBUtils
{
	internal class TElByteArrayInfo : TSBDisposableBase
	{
		protected internal TElByteArrayManager FOwner;
		protected internal byte[] FArray;
		protected internal int FLength;
		protected internal bool FVacant;
	}

	internal class TElStoredValue : TSBDisposableBase
	{
		protected internal string FVS;
		protected internal byte[] FVA;
		protected internal long FVI;

		protected internal void Assign(TElStoredValue Src)
		{
			FVS = Src.FVS;
			// The string and integer are assigned directly, but the bytes pass through CloneArray.
			FVA = __Global.CloneArray(Src.FVA);
			FVI = Src.FVI;
		}
	}

}
