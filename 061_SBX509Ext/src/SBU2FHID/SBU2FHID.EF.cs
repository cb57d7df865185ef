/*
 * Declares the exception used for U2FHID protocol errors as a subtype of EElU2FHIDError. It adds
 * no state or behaviour: every constructor passes its arguments unchanged to the base constructor
 * with the same parameter list. Callers can therefore catch protocol faults separately from other
 * U2FHID errors while messages are built by the base class in the same way.
 */
using System;

namespace SBU2FHID
{
/// <summary>
/// U2FHID-specific protocol error.
/// </summary>
public class EElU2FHIDProtocolError : EElU2FHIDError
{
	// Constructors
    public EElU2FHIDProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
    : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}

    /// <summary>
    /// The overloads differ only in the count and types of the format parameters; when a
    /// supplementary error code is given, it is always the second argument.
    /// </summary>
    public EElU2FHIDProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
    : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
    : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
	: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}

    public EElU2FHIDProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
	: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}

    /// <summary>
    /// These overloads take no supplementary code and between one and four format parameters, as
    /// ints or strings.
    /// </summary>
    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
    : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
    : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
    : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
    : base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
    : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
    : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
    : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, int Param1)
	: base(AErrorCode, AMessageFormat, Param1)
	{
	}
	
    public EElU2FHIDProtocolError(int AErrorCode, string AMessageFormat, string Param1)
	: base(AErrorCode, AMessageFormat, Param1)
	{
    }

    /// <summary>
    /// AInsertErrorCodeToMessage is passed through untouched; whether the code appears in the text
    /// is decided by the base class.
    /// </summary>
    public EElU2FHIDProtocolError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
    : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
	{
	}

    /// <summary>
    /// Forwards the causing exception to the base class together with the code and message.
    /// </summary>
    public EElU2FHIDProtocolError(int AErrorCode, string AMessage, System.Exception InnerException)
    : base(AErrorCode, AMessage, InnerException)
	{
	}

    public EElU2FHIDProtocolError(int AErrorCode, int ASupplErrorCode, string AMessage)
    : base(AErrorCode, ASupplErrorCode, AMessage)
	{
	}

    public EElU2FHIDProtocolError(int AErrorCode, string AMessage)
    : base(AErrorCode, AMessage)
	{
	}

    /// <summary>
    /// Message-only form: no error code is passed to the base.
    /// </summary>
    public EElU2FHIDProtocolError(string AMessage)
    : base(AMessage)
	{
	} 
}
}
