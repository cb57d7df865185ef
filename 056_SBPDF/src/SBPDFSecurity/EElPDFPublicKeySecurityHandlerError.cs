/*
 * Defines the exception type for the public-key security handler, adding no state: every
 * constructor passes its arguments unchanged to the EElPDFSecurityHandlerError constructor of the
 * same shape. The overloads differ by whether a supplementary code comes second, by how many
 * format arguments follow, and by whether each is Int32 or String. Other forms take an inner
 * exception, a flag for putting the code into the message, or a message alone. RemoveRecipient in
 * TElPDFPublicKeyRecipientGroup throws this type, and EElPDFPublicKeySecurityHandlerPKCS7Error
 * derives from it.
 */
using System;
using SBPDF;

namespace SBPDFSecurity {
	/// <summary>
	///  This is the base exception class for all exceptions that are class-specific.
	/// </summary>
	public class EElPDFPublicKeySecurityHandlerError : EElPDFSecurityHandlerError { 
	    /// <summary>
	    /// Overloads that start with two Int32 values treat the second one as the supplementary
	    /// code.
	    /// </summary>
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3, Int32 Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, String Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, String Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	    }
	    
	    /// <summary>
	    /// RemoveRecipient reaches this overload with code 720899, the format "Index out of bounds
	    /// ({0})" and the rejected index.
	    /// </summary>
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, Int32 Param1) : base(AErrorCode, AMessageFormat, Param1) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, AMessageFormat, Param1) {
	    }
	    
	    /// <summary>
	    /// The Boolean is passed on as is, so a call whose third argument is an int picks the Int32
	    /// overload above instead.
	    /// </summary>
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessage, Boolean AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
	    }
	    
	    /// <summary>
	    /// Keeps the causing exception as the inner exception, so the original failure stays
	    /// attached.
	    /// </summary>
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
	    }
	    
	    /// <summary>
	    /// Argument order chooses the meaning: (int, int, string) lands here with a supplementary
	    /// code, but (int, string, int) lands on the format-plus-argument overload.
	    /// </summary>
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
	    }
	    
	    public EElPDFPublicKeySecurityHandlerError(Int32 AErrorCode, String AMessage) : base(AErrorCode, AMessage) {
	    }
	    
	    /// <summary>
	    /// Message-only form, used by both EElPDFPublicKeySecurityHandlerPKCS7Error constructors,
	    /// one of which formats the text first.
	    /// </summary>
	    public EElPDFPublicKeySecurityHandlerError(String AMessage) : base(AMessage) {
	    }
	}
}
