/*
 * Alias type whose GetOriginalType returns the nested MetaClass type of TElX509Certificate.
 */
using System;
using SecureBlackbox.System;

namespace SBX509;

public class TElX509CertificateClass : TAliasTypeBase
{
	public TElX509CertificateClass() : base()
	{
	}

	public Type GetOriginalType()
	{
		return typeof(TElX509Certificate.MetaClass);
	}
}
