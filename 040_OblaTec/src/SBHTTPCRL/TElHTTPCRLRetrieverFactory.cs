using SBCRLStorage;
using SBX509Ext;

namespace SBHTTPCRL
{
	public class TElHTTPCRLRetrieverFactory : TElCustomCRLRetrieverFactory
	{
		public override bool Supports(TSBGeneralName NameType, string Location)
		{
			return new TElHTTPCRLRetriever().Supports(NameType, Location);
		}

		public override TElCustomCRLRetriever GetRetrieverInstance(object Validator)
		{
			return new TElHTTPCRLRetriever();
		}
	}
}
