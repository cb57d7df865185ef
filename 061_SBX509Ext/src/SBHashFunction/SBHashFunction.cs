/*
 * Declares the exceptions for hash-function errors: a general error derived from Exception and an
 * unsupported-case error derived from it, so callers can catch the specific case or the whole
 * family. Each only passes its arguments to the base constructors.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using SBStrUtils;
using SBUtils;
using SBConstants;

using SBCryptoProv;

namespace SBHashFunction
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElHashFunctionError : Exception
	{
		public EElHashFunctionError() : base() {}
		public EElHashFunctionError(string message) : base(message) {}
		public EElHashFunctionError(string message, Exception innerException) : base(message, innerException) {}
		/// <summary>
		/// Lets the runtime rebuild the exception from serialized data.
		/// </summary>
		protected EElHashFunctionError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElHashFunctionUnsupportedError : EElHashFunctionError
	{
		public EElHashFunctionUnsupportedError() : base() {}
		public EElHashFunctionUnsupportedError(string message) : base(message) {}
		public EElHashFunctionUnsupportedError(string message, Exception innerException) : base(message, innerException) {}
		protected EElHashFunctionUnsupportedError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
	}
}
