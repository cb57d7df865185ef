/*
 * An internal exception with no members of its own; it only passes message, inner exception or
 * serialization data to the Exception constructors.
 */
using System;
using System.Runtime.Serialization;


namespace SBASN1
{
	internal class EASN1StreamEnd : Exception
	{
		public EASN1StreamEnd() : base() { }
		public EASN1StreamEnd(string message) : base(message) { }
		public EASN1StreamEnd(string message, Exception innerException) : base(message, innerException) { }

		protected EASN1StreamEnd(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
