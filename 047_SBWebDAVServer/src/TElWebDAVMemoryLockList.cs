/*
 * Keeps WebDAV locks in an in-memory list guarded by a shared read/write resource. Callers bracket
 * work with Enter and Done, since Add, Remove, Find, FindAll and the find walk take no lock
 * themselves, while LoadFromStream and SaveToStream lock on their own. Persistence is an XML
 * document with a root element in a fixed namespace, a save-time timestamp and one child per lock.
 * The list owns its locks and frees those still held in Destroy.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;

using SBSharedResource;
using SBUtils;
using SBXMLCore;
using SBWebDAVCommon;

namespace SBWebDAVServer {
    /// <summary>
    /// Cursor for a find walk: the URL being matched and the list position where the next search
    /// starts.
    /// </summary>
    internal class TElWebDAVFindMemoryLockHandle
    {
    public string URL;
    public int LastIndex;
}
    [ToolboxItem(true)]
public class TElWebDAVMemoryLockList : TElWebDAVCustomLockList
    {
    protected internal TElSharedResource FMutex;
    protected internal ArrayList FList;
    protected internal override TElWebDAVLock GetLockByIndex(int Idx)
    {
        return FList[Idx] as TElWebDAVLock;
    }

    protected internal override int GetLockCount()
    {
        return FList.Count;
    }

    public TElWebDAVMemoryLockList()
    {
        FMutex = new TElSharedResource();
        FList = new ArrayList();
    }

    public override void Destroy()
    {
        FMutex.Enabled = false;
        object obj;
        for (int i = 0; i <= FList.Count - 1; i++)
    {
        obj = FList[i] as TElWebDAVLock;
        SBUtils.__Global.FreeAndNil(ref obj);
    }

        obj = FList;
        SBUtils.__Global.FreeAndNil(ref obj);
        FList = (ArrayList)obj;
        obj = FMutex;
        SBUtils.__Global.FreeAndNil(ref obj);
        FMutex = (TElSharedResource)obj;
        base.Destroy();
    }

    /// <summary>
    /// ReadOnly true asks for shared read access, false for exclusive write access; each Enter
    /// needs exactly one matching Done.
    /// </summary>
    public override void Enter(bool ReadOnly)
    {
        if (ReadOnly)
    {
        FMutex.WaitToRead();
        }
        else
    {
        FMutex.WaitToWrite();
        }
    }

    public override void Done()
    {
        FMutex.Done();
    }

    public override void Add(TElWebDAVLock Lock)
    {
        FList.Add(Lock);
    }

    public override void Remove(TElWebDAVLock Lock)
    {
        // ArrayList.Remove drops the first matching entry and does nothing if the lock is absent;
        // the lock itself is not freed here.
        FList.Remove(Lock);
    }

    /// <summary>
    /// Linear search returning the first lock whose Token matches exactly, or null.
    /// </summary>
    public override TElWebDAVLock Find(string Token)
    {
        int i;
        TElWebDAVLock Result = null;
        for (i = 0; i <= FList.Count - 1; i++)
    {
        if ((FList[i] as TElWebDAVLock).Token == Token)
    {
        Result = FList[i] as TElWebDAVLock;
        return Result;
        }
    }

        return Result;
    }

    public override ArrayList FindAll(string URL)
    {
        int i;
        ArrayList Result = new ArrayList();
        for (i = 0; i <= FList.Count - 1; i++)
    {
        if ((FList[i] as TElWebDAVLock).LocksURL(URL))
    {
        Result.Add(FList[i]);
        }
    }

        return Result;
    }

    /// <summary>
    /// Returns the first lock covering URL and makes a handle whose LastIndex is one past it; with
    /// no match, Handle is left as passed and null is returned. Example: matches at positions 2 and
    /// 5 give 2 with LastIndex 3, then FindNext gives 5 with LastIndex 6, then null.
    /// </summary>
    public override TElWebDAVLock FindFirst(ref object Handle, string URL)
    {
        TElWebDAVFindMemoryLockHandle H;
        int i;
        TElWebDAVLock Result = null;
        for (i = 0; i <= FList.Count - 1; i++)
    {
        if ((FList[i] as TElWebDAVLock).LocksURL(URL))
    {
        H = new TElWebDAVFindMemoryLockHandle();
        H.URL = URL;
        H.LastIndex = i + 1;
        Handle = H;
        Result = FList[i] as TElWebDAVLock;
        return Result;
        }
    }

        return Result;
    }

    public override TElWebDAVLock FindNext(object Handle)
    {
        TElWebDAVFindMemoryLockHandle H;
        int i;
        TElWebDAVLock Result = null;
        // Resumes at the stored position, so the walk depends on FList keeping its order between
        // calls.
        for (i = (Handle as TElWebDAVFindMemoryLockHandle).LastIndex; i <= FList.Count - 1; i++)
    {
        if ((FList[i] as TElWebDAVLock).LocksURL((Handle as TElWebDAVFindMemoryLockHandle).URL))
    {
        H = Handle as TElWebDAVFindMemoryLockHandle;
        H.LastIndex = i + 1;
        Result = FList[i] as TElWebDAVLock;
        return Result;
        }
    }

        return Result;
    }

    public override void FindClose(object Handle)
    {
        if (Handle != null)
    {
        TElWebDAVFindMemoryLockHandle H = Handle as TElWebDAVFindMemoryLockHandle;
        object obj = H;
        SBUtils.__Global.FreeAndNil(ref obj);
        H = (TElWebDAVFindMemoryLockHandle)obj;
        }
    }

    public override void LoadFromStream(Stream Stream, bool Clear = false)
    {
        TElXMLDOMDocument Document;
        TElXMLDOMNode Node, LocksNode;
        DateTime Timestamp;
        TElWebDAVLock Lock;
        object obj;
        Document = new TElXMLDOMDocument();
        // The write lock covers the whole load, so Cleanup and Add run inside it.
        this.Enter(false);
        try
    {
        // Cleanup runs under the write lock.
        if (Clear)
    {
        this.Cleanup();
        }

        Document.LoadFromStream(Stream);
        if (Document.DocumentElement.LocalName != "WebDAVBlackbox" 
            || Document.DocumentElement.NamespaceURI != "http://www.secureblackbox.com/")
    {
        throw new EElWebDAVServerError(178178, "Invalid serialized XML structure");
        }

            Node = SBXMLUtils.__Global.FindChildElementByLocalName(Document.DocumentElement, "Timestamp");
        if (Node == null)
    {
        throw new EElWebDAVServerError(178178, "Invalid serialized XML structure");
        }

            try
    {
        Timestamp = SBHTTPSCommon.TElHTTPUtils.HTTPTimeToDateTime((Node as TElXMLDOMElement).TextContent);
    }
    catch (Exception E)
    {
        // If DefaultExceptionHandler returns true the original exception is rethrown; otherwise a
        // bad timestamp is reported as the same structure error as a missing element.
        if (SBUtils.__Global.DefaultExceptionHandler(E))
    {
        throw;
        }

            throw new EElWebDAVServerError(178178, "Invalid serialized XML structure");
    }

            Node = SBXMLUtils.__Global.FindChildElementByLocalName(Document.DocumentElement, "Locks");
        if (Node == null)
    {
        throw new EElWebDAVServerError(178178, "Invalid serialized XML structure");
        }

            LocksNode = Node.FirstChild;
        while (LocksNode != null)
    {
        Lock = TElWebDAVLock.LoadFromXML(LocksNode as TElXMLDOMElement);
        // Locks already expired when the document was saved are skipped; the cutoff is the saved
        // timestamp, not the current time.
        if (Lock.UnlockTime > Timestamp)
    {
        Add(Lock);
        }

            LocksNode = LocksNode.NextSibling;
        }
    }
    finally
    {
        obj = Document;
        SBUtils.__Global.FreeAndNil(ref obj);
        Document = (TElXMLDOMDocument)obj;
        Done();
        }
    }

    public override void SaveToStream(Stream Stream)
    {
        TElXMLDOMDocument Document;
        TElXMLDOMNode Root, Node, TagNode;
        int i;
        object obj;
        Document = new TElXMLDOMDocument();
        // Saving only reads the list, so shared access suffices; Count and the indexer below take
        // no lock of their own.
        this.Enter(true);
        try
    {
        Root = Document.CreateElementNS("http://www.secureblackbox.com/", "WebDAVBlackbox");
        Document.AppendChild(Root);
        Node = Document.CreateElement("Timestamp");
        (Node as TElXMLDOMElement).TextContent = SBHTTPSCommon.TElHTTPUtils.DateTimeToHTTPTime(SBUtils.__Global.UTCNow());
        Document.DocumentElement.AppendChild(Node);
        Node = Document.CreateElement("Locks");
        Node = Document.DocumentElement.AppendChild(Node);
        for (i = 0; i <= this.Count - 1; i++)
    {
        TagNode = Document.CreateElement("Lock");
        (TagNode as TElXMLDOMElement).InnerXML = this[i].ToXML(true, "", true, false);
        Node.AppendChild(TagNode);
        }

            Document.SaveToStream(Stream);
    }
    finally
    {
        obj = Document;
        SBUtils.__Global.FreeAndNil(ref obj);
        Document = (TElXMLDOMDocument)obj;
        Done();
        }
    }

    /// <summary>
    /// Removes locks reporting Unlocked and returns how many went, without taking the mutex and
    /// without freeing them. Matches are gathered first and removed afterwards, because removing
    /// while indexing forward would skip the entry that shifts into the vacated slot.
    /// </summary>
    public int Cleanup()
    {
        ArrayList List = new ArrayList();
        int i, j, Result;
        object obj;
        try
    {
        for (i = 0; i <= FList.Count - 1; i++)
    {
        if ((FList[i] as TElWebDAVLock).Unlocked)
    {
        List.Add(FList[i]);
        }
    }

        Result = List.Count;
        for (j = 0; j <= List.Count - 1; j++)
    {
        FList.Remove(List[j]);
        }
    }
    finally
    {
        obj = List;
        SBUtils.__Global.FreeAndNil(ref obj);
        List = (ArrayList)obj;
        }

        return Result;
    }

    /// <summary>
    /// Hides the base indexer and Count, but both call the same overridden methods, so results
    /// match either way.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Locks")]
    public new TElWebDAVLock this[int Index]
    {
    get {
        return this.GetLockByIndex(Index);
    }
}
    public new int Count {get {
        return this.GetLockCount();
    }
}
}
    
}
