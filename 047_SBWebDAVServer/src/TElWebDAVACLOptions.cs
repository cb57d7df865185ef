/*
 * Holds WebDAV ACL settings: an on/off switch, the principal backend, an array of abstract
 * privilege codes, a cap on matching principals, and eight event handlers for reading privileges,
 * owners, descriptions, restrictions and ACLs, setting ACLs, and getting inherited ACL sets. The
 * principal backend is only stored by reference and Destroy does not free it, so whoever assigns
 * it keeps ownership. All setters assign directly without validation.
 */
using SBUtils;
using SBWebDAVCommon;

namespace SBWebDAVServer {
    public class TElWebDAVACLOptions : TSBDisposableBase
    {
    protected internal bool FUseACL;
    protected internal TElWebDAVPrincipalBackend FPrincipalBackend;
    protected internal short[] FAbstractPrivileges;
    protected internal int FMatchingPrincipalsLimit;
    protected internal TSBWebDAVReadPrivilegesEvent FOnReadCurrentUserPrivileges;
    protected internal TSBWebDAVReadSupportedPrivilegesEvent FOnReadSupportedPrivileges;
    protected internal TSBWebDAVReadOwnerEvent FOnReadOwner;
    protected internal TSBWebDAVGetPrivilegeDescriptionEvent FOnGetPrivilegeDescription;
    protected internal TSBWebDAVGetACLRestrictionsEvent FOnGetACLRestrictions;
    protected internal TSBWebDAVGetACLEvent FOnGetACL;
    protected internal TSBWebDAVSetACLEvent FOnSetACL;
    protected internal TSBWebDAVGetURLSetEvent FOnGetInheritedACLSet;
    /// <summary>
    /// Defaults: ACL off, MatchingPrincipalsLimit -1, and a four-entry abstract privilege array
    /// whose first entry is wdpAll and the rest the numeric codes 32, 64 and 4.
    /// </summary>
    public TElWebDAVACLOptions()
    {
        FUseACL = false;
        FMatchingPrincipalsLimit = -1;
        SBUtils.__Global.SetLength(ref FAbstractPrivileges, 4);
        FAbstractPrivileges[0] = __Global.wdpAll;
        FAbstractPrivileges[1] = 32;
        FAbstractPrivileges[2] = 64;
        FAbstractPrivileges[3] = 4;
    }

    public override void Destroy()
    {
        base.Destroy();
    }

    public bool UseACL {get {
        return FUseACL;
    }

        set {
        FUseACL = value;
    }
}
    
    public TElWebDAVPrincipalBackend PrincipalBackend {get {
        return FPrincipalBackend;
    }

        set {
        FPrincipalBackend = value;
    }
}
    
    /// <summary>
    /// The getter and setter pass the array reference itself, so changing an element of a returned
    /// array changes these options, and a null array can be stored.
    /// </summary>
    public short[] AbstractPrivileges {get {
        return FAbstractPrivileges;
    }

        set {
        FAbstractPrivileges = value;
    }
}
    
    public int MatchingPrincipalsLimit {get {
        return FMatchingPrincipalsLimit;
    }

        set {
        FMatchingPrincipalsLimit = value;
    }
}
    
    /// <summary>
    /// Handler slots start null; each add combines a delegate in and each remove subtracts it,
    /// leaving null once the last handler goes.
    /// </summary>
    public event TSBWebDAVReadPrivilegesEvent OnReadCurrentUserPrivileges 
    {
    add {
        FOnReadCurrentUserPrivileges += value;
    }
    remove {
        FOnReadCurrentUserPrivileges = FOnReadCurrentUserPrivileges - value;
        }
}
    
    public event TSBWebDAVReadSupportedPrivilegesEvent OnReadSupportedPrivileges 
    {
    add {
        FOnReadSupportedPrivileges += value;
    }
    remove {
        FOnReadSupportedPrivileges = FOnReadSupportedPrivileges - value;
        }
}
    
    public event TSBWebDAVReadOwnerEvent OnReadOwner 
    {
    add {
        FOnReadOwner += value;
    }
    remove {
        FOnReadOwner = FOnReadOwner - value;
        }
}
    
    public event TSBWebDAVGetPrivilegeDescriptionEvent OnGetPrivilegeDescription 
    {
    add {
        FOnGetPrivilegeDescription += value;
    }
    remove {
        FOnGetPrivilegeDescription = FOnGetPrivilegeDescription - value;
        }
}
    
    public event TSBWebDAVGetACLRestrictionsEvent OnGetACLRestrictions 
    {
    add {
        FOnGetACLRestrictions += value;
    }
    remove {
        FOnGetACLRestrictions = FOnGetACLRestrictions - value;
        }
}
    
    public event TSBWebDAVGetACLEvent OnGetACL 
    {
    add {
        FOnGetACL += value;
    }
    remove {
        FOnGetACL = FOnGetACL - value;
        }
}
    
    public event TSBWebDAVSetACLEvent OnSetACL 
    {
    add {
        FOnSetACL += value;
    }
    remove {
        FOnSetACL = FOnSetACL - value;
        }
}
    
    public event TSBWebDAVGetURLSetEvent OnGetInheritedACLSet 
    {
    add {
        FOnGetInheritedACLSet += value;
    }
    remove {
        FOnGetInheritedACLSet = FOnGetInheritedACLSet - value;
        }
}
}
    
}
