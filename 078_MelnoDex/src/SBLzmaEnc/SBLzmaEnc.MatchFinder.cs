namespace SBLzmaEnc
{
	/// <summary>The match finder's operations as the encoder calls them (set by the finder chosen).</summary>
	public class IMatchFinder
	{
	}

	/// <summary>The single-threaded match finder's state.</summary>
	public class TElMatchFinder
	{
	}

	/// <summary>The multi-threaded match finder's state.</summary>
	public class TElMatchFinderMt
	{
	}
}
