using SBUtils;
using SBX509Ext;

namespace SBCertRetriever
{
	/// <summary>Makes certificate retrievers for the locations it supports; registered with the retriever manager.</summary>
	public abstract class TElCustomCertificateRetrieverFactory : TSBDisposableBase
	{
		public abstract bool SupportsLocation(TSBGeneralName NameType, string URI);

		/// <summary>A new retriever for the validator that asks.</summary>
		public abstract TElCustomCertificateRetriever GetClientInstance(object Validator);
	}
}
