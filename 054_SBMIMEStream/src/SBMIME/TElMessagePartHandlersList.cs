using System;
using System.Collections.Generic;

namespace SBMIME
{
	/// <summary>
	/// The registered part handler classes; a handler registered later is asked first.
	/// </summary>
	public class TElMessagePartHandlersList
	{
		protected internal List<TElMessagePartHandler.MetaClass> FHandlers = new List<TElMessagePartHandler.MetaClass>();

		public void AddHandler(TElMessagePartHandler.MetaClass Handler)
		{
			lock (FHandlers)
				if (!FHandlers.Contains(Handler))
					FHandlers.Add(Handler);
		}

		public void RemoveHandler(TElMessagePartHandler.MetaClass Handler)
		{
			lock (FHandlers)
				FHandlers.Remove(Handler);
		}

		/// <summary>
		/// The handler class for a part of the content type, or null.
		/// </summary>
		public TElMessagePartHandler.MetaClass FindHandler(string ContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
		{
			lock (FHandlers)
				for (int i = FHandlers.Count - 1; i >= 0; i--)
					if (FHandlers[i].IsSupportedThisContentType(ContentType, ContentTypeField, Header))
						return FHandlers[i];
			return null;
		}
	}
}
