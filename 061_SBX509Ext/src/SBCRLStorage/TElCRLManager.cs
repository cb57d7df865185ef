using System.Collections;
using SBUtils;
using SBX509Ext;

namespace SBCRLStorage
{
	/// <summary>The registry of CRL retriever factories that validators consult.</summary>
	public class TElCRLManager : TSBDisposableBase
	{
		private readonly ArrayList FFactories = new ArrayList();

		public void RegisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
		{
			lock (FFactories)
				if (!FFactories.Contains(Factory))
					FFactories.Add(Factory);
		}

		public void UnregisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
		{
			lock (FFactories)
				FFactories.Remove(Factory);
		}

		/// <summary>A retriever from the first factory that supports the location, or null.</summary>
		public TElCustomCRLRetriever FindCRLRetriever(TSBGeneralName NameType, string Location, object Validator)
		{
			lock (FFactories)
				foreach (TElCustomCRLRetrieverFactory Factory in FFactories)
					if (Factory.Supports(NameType, Location))
						return Factory.GetRetrieverInstance(Validator);
			return null;
		}
	}
}
