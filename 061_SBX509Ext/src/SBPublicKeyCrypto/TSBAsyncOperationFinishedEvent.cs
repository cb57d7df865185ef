namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Fired when a background key operation (generation, signing) ends.
	/// </summary>
	public delegate void TSBAsyncOperationFinishedEvent(object Sender, bool Success);
}
