/*
 * Defines the exception type raised by the SSH key storage code. It adds no state or behaviour of
 * its own, and each constructor passes its arguments unchanged to the matching
 * ESecureBlackboxError constructor. The overloads differ only in the mix of error code,
 * supplementary code, message or format string, and int or string parameters they accept, so a
 * caller picks the one whose argument types fit its message.
 */
using System;
using SBUtils;
using SBSharedResource;
namespace SBSSHKeyStorage
{
	/// <summary>
	/// Deriving from ESecureBlackboxError means a handler that catches the base type also catches
	/// these storage errors.
	/// </summary>
	public class EElSSHKeyStorageError : ESecureBlackboxError
	{
		/// <summary>
		/// Overloads taking ASupplErrorCode carry a second code alongside AErrorCode; any use of
		/// AMessageFormat with the parameters is left to the base constructor.
		/// </summary>
		public EElSSHKeyStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		/// <summary>
		/// From here the overloads take no supplementary code, only AErrorCode, the format string
		/// and one to four parameters.
		/// </summary>
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, int Param1) : 
			base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		/// <summary>
		/// Takes a finished message rather than a format; the flag is passed through unchanged to
		/// the base constructor.
		/// </summary>
		public EElSSHKeyStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : 
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		
		/// <summary>
		/// Keeps InnerException as the cause by handing it to the base constructor.
		/// </summary>
		public EElSSHKeyStorageError(int AErrorCode, string AMessage, Exception InnerException) : 
			base(AErrorCode, AMessage, InnerException)
		{
		}
		public EElSSHKeyStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) : 
			base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		
		public EElSSHKeyStorageError(int AErrorCode, string AMessage) : 
			base(AErrorCode, AMessage)
		{
		}
		/// <summary>
		/// Message-only form, with no error code supplied here.
		/// </summary>
		public EElSSHKeyStorageError(string AMessage) : 
			base(AMessage)
		{
		}
		
	}
}
