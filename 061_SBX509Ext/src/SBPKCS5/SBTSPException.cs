/*
 * Defines the PKCS#5 exception types: EElPKCS5Error with the usual message, inner-exception and
 * serialization constructors, and EElPKCS5UnsupportedError derived from it.
 */
using System;


namespace SBPKCS5
{
    public partial class EElPKCS5Error : Exception
    {
        public EElPKCS5Error() 						: base() { }
        public EElPKCS5Error(string message)       : base(message) { }
        public EElPKCS5Error(string message, Exception innerException)     : base(message, innerException) { }
        protected EElPKCS5Error(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)     : base(info, context) { }
    }

    /// <summary>
    /// Because this type derives from EElPKCS5Error, a handler catching the base type also catches
    /// this error.
    /// </summary>
    public class EElPKCS5UnsupportedError : EElPKCS5Error
    {
        public EElPKCS5UnsupportedError() 						: base() { }
        public EElPKCS5UnsupportedError(string message)       : base(message) { }
        public EElPKCS5UnsupportedError(string message, Exception innerException)     : base(message, innerException) { }
        protected EElPKCS5UnsupportedError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)     : base(info, context) { }
    }
}
