/*
 * Defines the exception type raised for CAdES signature processing errors. It adds no fields or
 * logic of its own, and every constructor forwards its arguments unchanged to the
 * ESecureBlackboxError constructor with the same parameter list. The overloads differ in whether a
 * supplementary error code is given, in how many message parameters there are, and in whether each
 * parameter is an int or a string. Callers therefore pick an overload by the types of the
 * arguments they pass.
 */
using System;
using SBUtils;
using SBConstants;

namespace SBCAdES
{
/// <summary>
///  Exception class for CAdES Processor component 
/// </summary>
public class EElCAdESSignatureProcessorError : ESecureBlackboxError
{
    /// <summary>
    /// Overloads that take ASupplErrorCode carry a second error code alongside AErrorCode. The
    /// format string and its parameters go to the base class as given, so how they are combined
    /// into the message text is decided there.
    /// </summary>
    public EElCAdESSignatureProcessorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : 
        base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) :
        base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) :
        base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) :
        base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) :
        base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
    
    /// <summary>
    /// The overloads from here on omit the supplementary code and take up to four format
    /// parameters; in this one all four are ints.
    /// </summary>
    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) :
        base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) :
        base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) :
        base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : 
        base(AErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, int Param1, int Param2) :
        base(AErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, int Param1, string Param2) :
        base(AErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, string Param1, int Param2) :
        base(AErrorCode, AMessageFormat, Param1, Param2) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, int Param1) :
        base(AErrorCode, AMessageFormat, Param1) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessageFormat, string Param1) :
        base(AErrorCode, AMessageFormat, Param1) {}

    /// <summary>
    /// Unlike the format overloads, this one takes a finished message plus the
    /// AInsertErrorCodeToMessage flag, which is passed to the base class as given.
    /// </summary>
    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : 
        base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

    /// <summary>
    /// Passes a causing exception to the base constructor together with the code and message.
    /// </summary>
    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessage, System.Exception InnerException) : 
        base(AErrorCode, AMessage, InnerException) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, int ASupplErrorCode, string AMessage) : 
        base(AErrorCode, ASupplErrorCode, AMessage) {}

    public EElCAdESSignatureProcessorError(int AErrorCode, string AMessage) : 
        base(AErrorCode, AMessage) {}

    /// <summary>
    /// Message-only form, in which no error code argument is supplied.
    /// </summary>
    public EElCAdESSignatureProcessorError(string AMessage) : 
        base(AMessage) {}
}
}
