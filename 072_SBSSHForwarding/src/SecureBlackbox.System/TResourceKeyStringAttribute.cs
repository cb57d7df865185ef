using System;

namespace SecureBlackbox.System
{
	/// <summary>
	/// Marks a constant that is the key of a resource string ("Unit:Name") rather than the text
	/// itself.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TResourceKeyStringAttribute : Attribute
	{
	}
}
