/*
 * Exception type for invalid PKCS#5 parameters; its constructors pass everything to EElPKCS5Error.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using SBUtils;
using SBPKCS5;
using SBConstants;
using SBHMAC;
using SBRandom;
using SBPKCS7;

namespace SBPKCS5
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class EElPKCS5InvalidParameterError : EElPKCS5Error
{
    public EElPKCS5InvalidParameterError() : base()
    {
    }

    public EElPKCS5InvalidParameterError(String message) : base(message)
    {
    }

    public EElPKCS5InvalidParameterError(String message, System.Exception innerException) : base(message, innerException)
    {
    }

	/// <summary>
	/// Serialization constructor that lets the exception be rebuilt from SerializationInfo.
	/// </summary>
	protected EElPKCS5InvalidParameterError(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}

} /* namespace SBPKCS5 */
