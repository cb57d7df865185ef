/*
 * Declares the exception types raised by the U2F HID routines, plus a Unit class that re-exposes
 * their shared constants and functions. EElU2FHIDError extends ESecureBlackboxError, and every
 * constructor passes its arguments to a base constructor of the same shape, so the message and
 * codes are handled in the base class. EElU2FHIDTransactionAbortedError extends EElU2FHIDError
 * with the same constructor set. A handler catching EElU2FHIDError therefore also receives aborted
 * transactions, while a handler catching the derived type sees only those.
 */
using System;
using SBUtils;

namespace SBU2FHID
{
	/// <summary>
	/// Adds no members of its own; because it inherits __Global, the U2F HID constants and static
	/// functions declared there can also be reached through the name Unit.
	/// </summary>
	public class Unit : __Global
	{
		
	}
	

	/// <summary>
	/// Raised by U2FHIDSendCmd and the command helpers when a local or protocol check fails, each
	/// time paired with one of the SB_U2FHID_ERROR_* codes and the matching SU2FHID* text.
	/// </summary>
	public class EElU2FHIDError : ESecureBlackboxError
	{
		/// <summary>
		/// Overloads taking AMessageFormat plus parameters pass them on unchanged; they differ only
		/// in how many parameters there are and whether each one is a string or an Int32.
		/// </summary>
		public EElU2FHIDError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, Int32 Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, Int32 Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		/// <summary>
		/// Overloads without ASupplErrorCode carry only the primary code; every EElU2FHIDError
		/// raised in this namespace uses the two-argument code-and-message form further down.
		/// </summary>
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3, Int32 Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, string Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, string Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, Int32 Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		/// <summary>
		/// The flag is forwarded as is, for the base constructor to act on.
		/// </summary>
		public EElU2FHIDError (Int32 AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
			
		}
		
		/// <summary>
		/// Forwards the causing exception to the base constructor together with the code and the
		/// message.
		/// </summary>
		public EElU2FHIDError (Int32 AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
			
		}
		
		public EElU2FHIDError (Int32 AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
			
		}
		
		/// <summary>
		/// Message-only form; no error code is passed to the base.
		/// </summary>
		public EElU2FHIDError (string AMessage) : base(AMessage)
		{
			
		}
	}

	/// <summary>
	/// Thrown by U2FHIDSendCmd with SB_U2FHID_ERROR_TRANSACTION_ABORTED when the reply frame on the
	/// channel carries the SYNC command byte instead of the command that was sent. Because it
	/// derives from EElU2FHIDError, callers can single this case out or treat it like any other U2F
	/// HID failure.
	/// </summary>
	public class EElU2FHIDTransactionAbortedError : EElU2FHIDError
	{
		/// <summary>
		/// Same constructor set as EElU2FHIDError, each one forwarding unchanged, so any form
		/// usable for the base error can build this one too.
		/// </summary>
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, Int32 Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, Int32 Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3, Int32 Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, string Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, Int32 Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, string Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, Int32 Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, Int32 ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (Int32 AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
			
		}
		
		public EElU2FHIDTransactionAbortedError (string AMessage) : base(AMessage)
		{
			
		}
	}

}
