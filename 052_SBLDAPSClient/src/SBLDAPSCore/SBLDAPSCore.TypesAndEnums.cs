/*
 * Declares shared LDAP types: static holder classes that each expose one static Value field typed
 * after a protocol element, plus the public enums and the delegate used by the client and by
 * callers such as the certificate storage, which passes moReplace and moAdd. None of these members
 * contains logic.
 */
using System;
using SBUtils;
using SBASN1Tree;
using SBLDAPSClient;
using SBLDAPSCore;

namespace SBLDAPSCore
{
    /// <summary>
    /// A static class cannot be instantiated, so this Value is one process-wide slot shared by
    /// every user.
    /// </summary>
    internal static class TSBLDAPResultCode
    {   
        public static int Value;
    }

    internal static class TSBLDAPOID 
    {   
        public static string Value;
    }
  
    internal static class TSBLDAPString
    {   
        public static string Value;
    }

    internal static class TSBLDAPDN
    {   
        public static string Value;
    }

    internal static class TSBRelativeLDAPDN
    {   
        public static string Value;
    }

    internal static class TSBAttributeDescription
    {   
        public static string Value;
    }

    internal static class TSBAttributeValue
    {   
        public static string Value;
    }

    internal static class TSBAssertionValue
    {   
        public static string Value;
    }

    internal static class TSBMatchingRuleId
    {   
        public static string Value;
    }

    internal static class TSBURI
    {   
        public static string Value;
    }



    internal static class TElLDAPSearchResultDoneMessage
    {   
        public static TElLDAPResultMessage Value;
    }

    internal static class TElLDAPAttribute
    {   
        public static TElLDAPPartialAttribute Value;
    }

    /// <summary>
    /// Values count from zero in declaration order, so moNone is 0 and moReplace is 3.
    /// </summary>
    public enum TSBLDAPModifyOperation
    {   
        moNone,
        moAdd,
        moDelete,
        moReplace
    }

    internal static class TSBLDAPAttributesList
    {   
        public static TElLDAPPartialAttribute[] Value;
    }

    /// <summary>
    /// Scopes run from the base entry alone to the whole subtree; scBase is 0 and so is the default
    /// of an unset field.
    /// </summary>
    public enum TSBLDAPScope
    {   
        scBase,
        scOneLevel,
        scSubTree
    }
}

namespace SBLDAPSClient
{
    public delegate void TSBLDAPCustomSearchFilterEvent(Object Sender, TElLDAPSearchMessage Msg, TElASN1ConstrainedTag FilterTag);

    public enum TSBLDAPSLogicalOperator
    {   
        loAnd,
        loOr
    }

    /// <summary>
    /// Comparison kinds for a search condition; leEqual is 0 and therefore the default value.
    /// </summary>
    public enum TSBLDAPSEquality
    {   
        leEqual,
        leNotEqual,
        leAny,
        leContains,
        leDoesNotContain,
        leLessOrEqual,
        leGreaterOrEqual,
        leApproximately
    }

    public enum TSBLDAPAuthenticationType
    {   
        autSimple,
        autSASL
    }
}
