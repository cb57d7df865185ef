/*
 * Holds the key storage's error message strings; the incompatible-type text is the same message
 * that Copy throws.
 */
using SBUtils;

namespace SBSSHPKCS11KeyStorage
{
	/// <summary>
	/// Contains string constants.
	/// </summary>
	public static class __Global
	{
		internal const string SIncompatibleKeyType = "Incompatible key object type";
		internal const string SComponentDoesNotSupportSerialization = "Component does not support serialization";
		internal const string SComponentRequiresElevatedPermissions = "The component requires elevated permissions";
	}
}
