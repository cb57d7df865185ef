using SBUtils;
using SBRandom;
using SBConstants;

namespace SBSessionPool
{
	/// <summary>
	///  Procedure type for <see cref="OnSessionCreated">OnSessionCreated</see> event handler
	/// </summary>
	public delegate void TSBSessionCreatedEvent(object Sender, object Server, byte[] SessionID, ref object SessionInfo, ref bool FreeOnRelease);
	
	/// <summary>
	///  Procedure type for <see cref="OnSessionReleased">OnSessionReleased</see> event handler
	/// </summary>
	public delegate void TSBSessionReleasedEvent(object Sender, byte[] SessionID, object SessionInfo);
}
