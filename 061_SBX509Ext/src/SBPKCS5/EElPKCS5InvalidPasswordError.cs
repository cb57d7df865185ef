/*
 * Exception type for an invalid password in the PKCS#5 code, with the standard constructor set
 * passing through to EElPKCS5Error.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SBPKCS5
{    
    /// <summary>
    /// EElPKCS5InvalidPasswordError exception.
    /// </summary>
    public partial class EElPKCS5InvalidPasswordError : EElPKCS5Error
    {
        public EElPKCS5InvalidPasswordError() : 
            base()
        { }
      
        
        public EElPKCS5InvalidPasswordError(string message) : 
            base(message)
        {}
        
        
        public EElPKCS5InvalidPasswordError(string message, 
            Exception innerException) : 
            base(message, innerException)
        {}
      
        
        /// <summary>
        /// Serialization constructor, used when the exception is rebuilt from serialized data.
        /// </summary>
        protected EElPKCS5InvalidPasswordError(SerializationInfo info, 
            StreamingContext context) : base(info, context)
        {}    
    }
}
