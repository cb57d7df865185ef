/*
 * Exception subclass of SBUtils.ESecureBlackboxError that adds no fields or logic of its own. Each
 * constructor passes its arguments unchanged to the base constructor with the same parameter list,
 * so message formatting and error-code handling stay entirely in the base class. Having a distinct
 * type lets callers catch these errors separately from other ESecureBlackboxError exceptions.
 */
using System;
using SBDynStruct;
using SBPKCS11Common;

namespace SBPKCS11Base
{
	public class EElPKCS11ModuleError : SBUtils.ESecureBlackboxError
	{
		/// <summary>
		/// The overloads that take ASupplErrorCode pass a second error code along with AErrorCode;
		/// the others pass only AErrorCode.
		/// </summary>
		public EElPKCS11ModuleError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
		}
		
		/// <summary>
		/// The overloads without ASupplErrorCode pair a format string with up to four string or int
		/// arguments, in the order and types given in each signature.
		/// </summary>
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {
		}
		
		/// <summary>
		/// AInsertErrorCodeToMessage is forwarded as is; what happens to AErrorCode in the message
		/// is decided by the base class.
		/// </summary>
		public EElPKCS11ModuleError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
		}
		
		/// <summary>
		/// Use this overload when wrapping another exception; the caught exception is forwarded to
		/// the base constructor.
		/// </summary>
		public EElPKCS11ModuleError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
		}
		
		public EElPKCS11ModuleError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {
		}
		
		/// <summary>
		/// Message-only overload, with no error code argument.
		/// </summary>
		public EElPKCS11ModuleError(string AMessage) : base(AMessage) {
		}
	}
}
