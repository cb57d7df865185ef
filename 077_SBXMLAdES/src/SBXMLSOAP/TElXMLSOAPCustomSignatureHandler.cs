using System;

using SBUtils;
using SBXMLCore;
using SBXMLSOAPCore;

namespace SBXMLSOAP
{
	/// <summary>
	/// Base of the signature handlers that the unit's registry holds: a class tells its name and
	/// which signature elements it can process.
	/// </summary>
	public abstract class TElXMLSOAPCustomSignatureHandler : TSBDisposableBase
	{
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance { get { return fInstance; } }

			public virtual Type ActualType { get { return typeof(TElXMLSOAPCustomSignatureHandler); } }

			public virtual string GetName() { return ""; }

			public virtual bool IsSignatureSupported(TElXMLDOMElement SignatureElement) { return false; }

			public virtual object @new() { throw new EElXMLSOAPSecurityError(729601, SBXMLSOAP.__Global.SSOAPNotImplemented); }
		}

		public virtual MetaClass GetMetaClass() { return MetaClass.Instance; }
	}
}
