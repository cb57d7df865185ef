/*
 * Exception for certificate storage errors, with the usual constructors: none, a message, a
 * message with an inner exception, and a protected one used during deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace SBCustomCertStorage {
	/* EElCertStorageException */

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElCertStorageException : Exception 
	{
		public EElCertStorageException() : base() 
		{
		}

		public EElCertStorageException( string message ) 
			: base(message)
		{
		}

		public EElCertStorageException( string message, 
			Exception innerException ) : base(message, innerException)
		{
		}

		protected EElCertStorageException( 
			SerializationInfo info, 
			StreamingContext context ) : base( info, context )
		{
		}
	}
}
