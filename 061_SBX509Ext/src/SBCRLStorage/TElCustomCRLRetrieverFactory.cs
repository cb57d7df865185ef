using SBUtils;
using SBX509Ext;

namespace SBCRLStorage
{
	/// <summary>Makes retrievers for the locations it supports; registered with the CRL manager.</summary>
	public abstract class TElCustomCRLRetrieverFactory : TSBDisposableBase
	{
		public abstract bool Supports(TSBGeneralName NameType, string Location);

		/// <summary>A new retriever for the validator that asks.</summary>
		public abstract TElCustomCRLRetriever GetRetrieverInstance(object Validator);
	}
}
