namespace SecureBlackbox.System
{
	/// <summary>
	/// Marks a type as a Pascal subrange; carries nothing.
	/// </summary>
	[global::System.AttributeUsage(global::System.AttributeTargets.All)]
	public class TSubrangeAttribute : global::System.Attribute
	{
	}

	/// <summary>
	/// The bounds of an unsigned Pascal subrange and the type that holds it.
	/// </summary>
	[global::System.AttributeUsage(global::System.AttributeTargets.All)]
	public class TUnsignedSubrangeAttribute : global::System.Attribute
	{
		public TUnsignedSubrangeAttribute(uint Low, uint High, global::System.Type BaseType)
		{
			this.Low = Low;
			this.High = High;
			this.BaseType = BaseType;
		}

		public uint Low { get; }
		public uint High { get; }
		public global::System.Type BaseType { get; }
	}
}
