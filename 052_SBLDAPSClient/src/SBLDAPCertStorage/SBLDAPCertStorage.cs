/*
 * Shared pieces for LDAP certificate storage: a message text about an unset LDAPS client, a
 * release helper for attribute arrays that follows global SBUtils flags, and an error type that
 * passes every constructor shape on to ESecureBlackboxError.
 */
using System;
namespace SBLDAPCertStorage 
{
    public class __Global 
    {
        public const System.String SLDAPSClientNotAssigned = "You must set LDAPSClient property first";

        /// <summary>
        /// Releases an attribute array according to global settings; a null array is left alone,
        /// and the attribute objects themselves are not freed here.
        /// </summary>
        internal static void ReleaseArributes(ref SBLDAPSCore.TElLDAPPartialAttribute[] aAttrs)
        {
            if (aAttrs != null)
            {
                // Only when both DisposeArraysOnRelease and UseArrayResize are on is the caller's
                // variable replaced by a zero-length array. Array.Resize to 0 allocates a new
                // empty array, so any other reference to the old array keeps its elements.
                if (SBUtils.__Global.DisposeArraysOnRelease && SBUtils.__Global.UseArrayResize)
                    System.Array.Resize<SBLDAPSCore.TElLDAPPartialAttribute>(ref aAttrs, 0);
                // With NullizeArraysOnRelease on, the caller's variable ends as null even if it
                // was just resized; with all three flags off the array comes back untouched.
                if (SBUtils.__Global.NullizeArraysOnRelease)
                    aAttrs = null;
            }
        }
    }


    /// <summary>
    /// Empty subclass giving the __Global members the name Unit.
    /// </summary>
    public class Unit : SBLDAPCertStorage.__Global 
    {
    }


    /// <summary>
    /// Adds no state or behavior of its own. Each constructor passes its arguments unchanged to the
    /// matching base overload, so the error code, optional supplementary code and format parameters
    /// mean whatever ESecureBlackboxError makes of them.
    /// </summary>
    public class EElLDAPCertStorageError : SBUtils.ESecureBlackboxError 
    {
        public EElLDAPCertStorageError(int AErrorCode, int ASupplErrorCode, System.String AMessageFormat, System.String Param1, System.String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, int ASupplErrorCode, System.String AMessageFormat, int Param1, System.String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, int ASupplErrorCode, System.String AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, int ASupplErrorCode, System.String AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
        public EElLDAPCertStorageError(int AErrorCode, int ASupplErrorCode, System.String AMessageFormat, System.String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, System.String Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, System.String Param1, System.String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, int Param1, System.String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, System.String Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessageFormat, System.String Param1) : base(AErrorCode, AMessageFormat, Param1) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException) { }
        public EElLDAPCertStorageError(int AErrorCode, int ASupplErrorCode, System.String AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) { }
        public EElLDAPCertStorageError(int AErrorCode, System.String AMessage) : base(AErrorCode, AMessage) { }
        public EElLDAPCertStorageError(System.String AMessage) : base(AMessage) { }
    }


}
