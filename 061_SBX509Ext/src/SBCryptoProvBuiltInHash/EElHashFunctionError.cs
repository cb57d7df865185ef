/*
 * Exception type for hash function failures that adds no members of its own; each constructor
 * passes its arguments unchanged to System.Exception.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBStrUtils;
using SBUtils;

namespace SBCryptoProvBuiltInHash
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElHashFunctionError : System.Exception
	{
		public EElHashFunctionError() : base() {}
		public EElHashFunctionError(string message) : base(message) {}
		public EElHashFunctionError(string message, System.Exception innerException) : base(message, innerException) {}
		/// <summary>
		/// Serialization constructor, so the exception can be rebuilt from SerializationInfo.
		/// </summary>
		protected EElHashFunctionError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}
}
