namespace SBUtils
{
	public delegate void TNotifyEvent(object Sender);
}
