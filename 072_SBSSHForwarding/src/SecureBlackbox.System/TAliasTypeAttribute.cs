using System;

namespace SecureBlackbox.System
{
	/// <summary>
	/// Marks a value whose Pascal type is an alias of another (a class reference returned as
	/// the common base, for example).
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class TAliasTypeAttribute : Attribute
	{
		public TAliasTypeAttribute(Type AliasedType)
		{
			this.AliasedType = AliasedType;
		}

		public Type AliasedType { get; private set; }
	}
}
