/*
 * Holds CardDAV settings: an on/off switch, a list of address book URLs, a cap on matches, a size
 * cap, a flag for extended MKCOL, and three event handlers. The URL list is created once in the
 * constructor and owned by this object; AddressBookURLs has no setter, so callers edit the list in
 * place rather than replace it. The other properties write their fields without checks.
 */
using SBStringList;
using SBUtils;
using SBWebDAVCommon;

namespace SBWebDAVServer {
    public class TElCardDAVOptions : TSBDisposableBase
    {
    protected internal bool FUseCardDAV;
    protected internal TElStringList FAddressBookURLs;
    protected internal int FNumberOfMatchesLimit;
    protected internal int FMaxResourceSize;
    protected internal bool FAllowExtendedMkCol;
    protected internal TSBWebDAVCheckIfAddressBookEvent FOnCheckIfAddressBook;
    protected internal TSBWebDAVSetAsAddressBookEvent FOnSetAsAddressBook;
    protected internal TSBCheckUIDUniquenessEvent FOnCheckUIDUniqueness;
    /// <summary>
    /// Defaults: CardDAV off, an empty URL list, MaxResourceSize 0, NumberOfMatchesLimit 1000,
    /// extended MKCOL allowed.
    /// </summary>
    public TElCardDAVOptions()
    {
        FUseCardDAV = false;
        FAddressBookURLs = new TElStringList();
        FMaxResourceSize = 0;
        FNumberOfMatchesLimit = 1000;
        FAllowExtendedMkCol = true;
    }

    /// <summary>
    /// Frees the owned URL list before base teardown; the field goes through obj because FreeAndNil
    /// takes a ref object, and the result is cast back into the field.
    /// </summary>
    public override void Destroy()
    {
        object obj = FAddressBookURLs;
        SBUtils.__Global.FreeAndNil(ref obj);
        FAddressBookURLs = (TElStringList)obj;
        base.Destroy();
    }

    public bool UseCardDAV {get {
        return FUseCardDAV;
    }

        set {
        FUseCardDAV = value;
    }
}
    
    public TElStringList AddressBookURLs {get {
        return FAddressBookURLs;
    }
}
    
    public int MaxResourceSize {get {
        return FMaxResourceSize;
    }

        set {
        FMaxResourceSize = value;
    }
}
    
    public int NumberOfMatchesLimit {get {
        return FNumberOfMatchesLimit;
    }

        set {
        FNumberOfMatchesLimit = value;
    }
}
    
    public bool AllowExtendedMkCol {get {
        return FAllowExtendedMkCol;
    }

        set {
        FAllowExtendedMkCol = value;
    }
}
    
    public event TSBWebDAVCheckIfAddressBookEvent OnCheckIfAddressBook 
    {
    add {
        FOnCheckIfAddressBook += value;
    }
    remove {
        FOnCheckIfAddressBook = FOnCheckIfAddressBook - value;
        }
}
    
    public event TSBWebDAVSetAsAddressBookEvent OnSetAsAddressBook 
    {
    add {
        FOnSetAsAddressBook += value;
    }
    remove {
        FOnSetAsAddressBook = FOnSetAsAddressBook - value;
        }
}
    
    public event TSBCheckUIDUniquenessEvent OnCheckUIDUniqueness 
    {
    add {
        FOnCheckUIDUniqueness += value;
    }
    remove {
        FOnCheckUIDUniqueness = FOnCheckUIDUniqueness - value;
        }
}
}
    
}
