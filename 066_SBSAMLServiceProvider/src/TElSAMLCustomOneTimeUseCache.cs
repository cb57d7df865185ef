using SBUtils;
using SBXMLSAMLCore;

namespace SBSAMLServiceProvider
{
	/// <summary>
	/// Remembers the assertions already consumed, so that one with OneTimeUse is refused the
	/// second time; the application hands its cache in through AssertionsOneTimeUseCache.
	/// </summary>
	public abstract class TElSAMLCustomOneTimeUseCache : TSBDisposableBase
	{
		public abstract bool Find(TElSAMLAssertionElement Assertion);

		public abstract void Add(TElSAMLAssertionElement Assertion);
	}
}
