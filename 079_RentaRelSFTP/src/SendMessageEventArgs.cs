using System;
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{

	/// <summary>
	/// Event data associated with a custom action logging a message.
	/// </summary>
	public sealed class SendMessageEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are fixed at construction and cannot be changed by handlers.
		/// </summary>
		public SendMessageEventArgs(string message, MessageType type)
		{
			Message = message;
			Type = type;
		}

		/// <summary>
		/// The text of the message that is being logged.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// The type of the message being logged.
		/// </summary>
		public MessageType Type { get; }
	}
}
