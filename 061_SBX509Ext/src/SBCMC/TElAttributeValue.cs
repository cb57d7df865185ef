namespace SBCMC
{
	/// <summary>
	/// One value of a tagged attribute, kept as its complete DER encoding.
	/// </summary>
	public class TElAttributeValue
	{
		private byte[] FValue;

		public TElAttributeValue()
		{
			FValue = SBUtils.__Global.EmptyArray();
		}

		public TElAttributeValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		public byte[] Value
		{
			get { return FValue; }
			set { FValue = SBUtils.__Global.CloneArray(value); }
		}
	}
}
