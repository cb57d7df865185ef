/*
 * An EElPKCS5Error subtype whose four constructors pass their arguments straight to the base; the
 * protected one is used for deserialization.
 */
namespace SBPKCS5 {
using SBUtils;
using System;

public partial class EElPKCS5InternalError : EElPKCS5Error {
    public EElPKCS5InternalError():base() {
    }
    public EElPKCS5InternalError(string message):base(message) {
    }
    public EElPKCS5InternalError(string message, Exception innerException):base(message, innerException) {
    }
    protected EElPKCS5InternalError(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context):base(info, context) {
    }
}
}
