/*
 * Defines the lock store contract: bracketed access through Enter and Done, add and remove, lookup
 * by token or by URL, a handle-based find walk, and stream persistence. Every method here is an
 * inert default, where lookups return null or an empty list, Count is 0, and both stream methods
 * throw, so a working store has to override them.
 */
using System;
using System.Collections;
using System.IO;

using SBUtils;
using SBWebDAVCommon;

namespace SBWebDAVServer {
    public class TElWebDAVCustomLockList : TSBDisposableBase
    {
    protected internal virtual TElWebDAVLock GetLockByIndex(int Idx)
    {
        return null;
    }

    protected internal virtual int GetLockCount()
    {
        return 0;
    }

    public TElWebDAVCustomLockList()
    {
    }

    public override void Destroy()
    {
        base.Destroy();
    }

    public virtual void Enter(bool ReadOnly)
    {
    }

    public virtual void Done()
    {
    }

    public virtual void Add(TElWebDAVLock Lock)
    {
    }

    public virtual void Remove(TElWebDAVLock Lock)
    {
    }

    public virtual TElWebDAVLock Find(string Token)
    {
        return null;
    }

    public virtual ArrayList FindAll(string URL)
    {
        return new ArrayList();
    }

    /// <summary>
    /// Walk protocol: FindFirst fills Handle, FindNext continues from it, and FindClose releases
    /// it.
    /// </summary>
    public virtual TElWebDAVLock FindFirst(ref object Handle, string URL)
    {
        return null;
    }

    public virtual TElWebDAVLock FindNext(object Handle)
    {
        return null;
    }

    public virtual void FindClose(object Handle)
    {
    }

    public virtual void LoadFromStream(Stream Stream, bool Clear = false)
    {
        throw new EElWebDAVServerError("Not implemented");
    }

    public virtual void SaveToStream(Stream Stream)
    {
        throw new EElWebDAVServerError("Not implemented");
    }

    [System.Runtime.CompilerServices.IndexerName("Locks")]
    public TElWebDAVLock this[int Index]
    {
    get {
        return this.GetLockByIndex(Index);
    }
}
    public int Count {get {
        return this.GetLockCount();
    }
}
}
    
}
