namespace SBUtils
{
	/// <summary>
	/// Owner of pooled byte arrays (TElByteArrayInfo.FOwner).
	/// </summary>
	public partial class TElByteArrayManager : TSBDisposableBase
	{
	}
}
