namespace SBXMLSOAPClient
{
	/// <summary>
	/// Identifies the type of the HTTP response.
	/// </summary>
	public enum TSBXMLSOAPResponseType
	{
		/// <summary>
		/// None means no response kind has been set yet.
		/// </summary>
		None,
		Stream,
		XMLDocument,
		SOAPMessage
	}
}
