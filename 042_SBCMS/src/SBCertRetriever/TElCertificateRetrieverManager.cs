using System.Collections;
using SBUtils;
using SBX509Ext;

namespace SBCertRetriever
{
	/// <summary>The registry of certificate retriever factories.</summary>
	public class TElCertificateRetrieverManager : TSBDisposableBase
	{
		private readonly ArrayList FFactories = new ArrayList();

		public void RegisterCertificateRetrieverFactory(TElCustomCertificateRetrieverFactory Factory)
		{
			lock (FFactories)
				if (!FFactories.Contains(Factory))
					FFactories.Add(Factory);
		}

		/// <summary>A retriever from the first factory that supports the location, or null.</summary>
		public TElCustomCertificateRetriever FindCertificateRetriever(TSBGeneralName NameType, string Location, object Validator)
		{
			lock (FFactories)
				foreach (TElCustomCertificateRetrieverFactory Factory in FFactories)
					if (Factory.SupportsLocation(NameType, Location))
						return Factory.GetClientInstance(Validator);
			return null;
		}
	}
}
