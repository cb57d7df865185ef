/*
 * Holds the settings and handler slots that govern CalDAV handling: an on/off switch, a size cap,
 * a date window, caps on recurrence expansion and attendees, and five event handlers. Each
 * property reads or writes its backing field directly with no checks, so a minimum date later than
 * the maximum, or negative caps, are kept exactly as given. The constructor fills in defaults, and
 * the protected internal fields let code in the same assembly read values and invoke handlers
 * without going through the properties.
 */
using System;

using SBUtils;
using SBWebDAVCommon;

namespace SBWebDAVServer {
    public class TElCalDAVOptions : TSBDisposableBase
    {
    protected internal bool FUseCalDAV;
    protected internal int FMaxResourceSize;
    protected internal DateTime FMinDateTime;
    protected internal DateTime FMaxDateTime;
    protected internal int FMaxRecurrenceInstances;
    protected internal int FMaxAttendeesPerInstance;
    protected internal TSBWebDAVCheckIfCalendarEvent FOnCheckIfCalendar;
    protected internal TSBWebDAVSetAsCalendarEvent FOnSetAsCalendar;
    protected internal TSBCheckUIDUniquenessEvent FOnCheckUIDUniqueness;
    protected internal TSBWebDAVExpandCalendarEvent FOnExpandCalendar;
    protected internal TSBWebDAVCalculateFreeBusyEvent FOnCalculateFreeBusy;
    /// <summary>
    /// Defaults: CalDAV off, MaxResourceSize 0, at most 100 recurrence instances and 50 attendees
    /// per instance, and a date window from 1 January 1950 to 1 January 2050, both at midnight.
    /// </summary>
    public TElCalDAVOptions()
    {
        FUseCalDAV = false;
        FMaxResourceSize = 0;
        FMaxRecurrenceInstances = 100;
        FMaxAttendeesPerInstance = 50;
        FMinDateTime = SBUtils.__Global.SBEncodeDateTime(1950, 1, 1, 0, 0, 0, 0);
        FMaxDateTime = SBUtils.__Global.SBEncodeDateTime(2050, 1, 1, 0, 0, 0, 0);
    }

    /// <summary>
    /// Holds no disposable members, so teardown only defers to the base class.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
    }

    public bool UseCalDAV {get {
        return FUseCalDAV;
    }

        set {
        FUseCalDAV = value;
    }
}
    
    public int MaxResourceSize {get {
        return FMaxResourceSize;
    }

        set {
        FMaxResourceSize = value;
    }
}
    
    public DateTime MinDateTime {get {
        return FMinDateTime;
    }

        set {
        FMinDateTime = value;
    }
}
    
    public DateTime MaxDateTime {get {
        return FMaxDateTime;
    }

        set {
        FMaxDateTime = value;
    }
}
    
    public int MaxRecurrenceInstances {get {
        return FMaxRecurrenceInstances;
    }

        set {
        FMaxRecurrenceInstances = value;
    }
}
    
    public int MaxAttendeesPerInstance {get {
        return FMaxAttendeesPerInstance;
    }

        set {
        FMaxAttendeesPerInstance = value;
    }
}
    
    /// <summary>
    /// Each accessor combines or subtracts delegates on the backing field; removing a handler never
    /// added leaves the field as it was, and removing the last one leaves it null, so anything
    /// invoking it must check for null first.
    /// </summary>
    public event TSBWebDAVSetAsCalendarEvent OnSetAsCalendar 
    {
    add {
        FOnSetAsCalendar += value;
    }
    remove {
        FOnSetAsCalendar = FOnSetAsCalendar - value;
        }
}
    
    public event TSBWebDAVCheckIfCalendarEvent OnCheckIfCalendar 
    {
    add {
        FOnCheckIfCalendar += value;
    }
    remove {
        FOnCheckIfCalendar = FOnCheckIfCalendar - value;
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
    
    public event TSBWebDAVExpandCalendarEvent OnExpandCalendar 
    {
    add {
        FOnExpandCalendar += value;
    }
    remove {
        FOnExpandCalendar = FOnExpandCalendar - value;
        }
}
    
    public event TSBWebDAVCalculateFreeBusyEvent OnCalculateFreeBusy 
    {
    add {
        FOnCalculateFreeBusy += value;
    }
    remove {
        FOnCalculateFreeBusy = FOnCalculateFreeBusy - value;
        }
}
}
    
}
