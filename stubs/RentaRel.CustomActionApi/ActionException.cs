// Stand-in for the host's plug-in API (RentaRel.CustomActionApi): the error an action raises to fail a step.
using System;
using System.Runtime.Serialization;

namespace RentaRel.CustomActionApi
{
	[Serializable]
	public class ActionException : Exception
	{
		public ActionException()
		{
		}

		public ActionException(string message) : base(message)
		{
		}

		public ActionException(string message, Exception inner) : base(message, inner)
		{
		}

		protected ActionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
