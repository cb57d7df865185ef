using System;

namespace SecureBlackbox.System
{
	/// <summary>
	/// The base of the public alias classes that stand for a class reference (TElX509CertificateClass
	/// and the like): a descendant names the class-reference type it aliases through GetOriginalType.
	/// </summary>
	public abstract class TAliasTypeBase
	{
		protected TAliasTypeBase()
		{
		}
	}
}
