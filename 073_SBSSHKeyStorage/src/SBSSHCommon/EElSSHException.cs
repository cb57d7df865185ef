/*
 * Defines an exception type that adds no state or behaviour of its own, so callers can catch it
 * apart from other exceptions. Each constructor passes its arguments to Exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace SBSSHCommon
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElSSHException : Exception
	{
		public EElSSHException() : base() 
        {
		}

		public EElSSHException(String message) : base(message) 
        {
		}

		public EElSSHException(String message, Exception innerException) : base(message, innerException) 
        {
		}

		/// <summary>
		/// Rebuilds the exception from SerializationInfo. The base class restores the message and
		/// inner exception.
		/// </summary>
		protected EElSSHException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
		}
	}
}
