/*
 * Parses the text of a WebDAV If header into a list of resources, each carrying lock token and
 * ETag conditions that may be negated. Process walks the string once: an angle-bracketed URL names
 * the resource for the lists after it, and each parenthesised list becomes a new resource holding
 * its conditions, with untagged lists bound to the request path given to the constructor. The
 * header owns every resource it creates and frees them in Destroy.
 */
using System;
using System.Collections;

using SBUtils;
using SBWebDAVCommon;

namespace SBWebDAVServer {
    public class TElWebDAVIfHeader : TSBDisposableBase
    {
    protected internal string FURL;
    protected internal ArrayList FList;
    protected internal void Add(TElWebDAVIfResource Resource)
    {
        FList.Add(Resource);
    }

    protected internal TElWebDAVIfResource GetResourceByIndex(int Idx)
    {
        return FList[Idx] as TElWebDAVIfResource;
    }

    protected internal int GetResourceCount()
    {
        return FList.Count;
    }

    public TElWebDAVIfHeader(string URL)
    {
        // Only the path part of the request URL is kept, the same form used for tagged URLs below.
        FURL = SBWebDAVCommon.__Global.URLExtractPath(URL);
        FList = new ArrayList();
    }

    public override void Destroy()
    {
        object obj;
        for (int i = 0; i <= FList.Count - 1; i++)
    {
        obj = FList[i] as TElWebDAVIfResource;
        SBUtils.__Global.FreeAndNil(ref obj);
    }

        obj = FList;
        SBUtils.__Global.FreeAndNil(ref obj);
        FList = (ArrayList)obj;
        base.Destroy();
    }

    /// <summary>
    /// Returns false at the first unexpected character, empty bracket, misplaced Not, or once 256
    /// resources exist; resources built before a failure stay in the list. Example: "(&lt;tok&gt;
    /// [etag])" gives one resource for the request path with one lock token state and one ETag
    /// state, both positive.
    /// </summary>
    public bool Process(string S)
    {
        bool Result = true;
        TSBWebDAVIfListType ListType = TSBWebDAVIfListType.ltUnknown;
        string List;
        string Tag;
        string URL = "";
        TElWebDAVIfResource Resource = null;
        int i = 0;
        while (i <= (S != null ? S.Length : 0) - 1)
    {
        switch (S[i])
    {
        case '<':
        URL = this.RFC2068BracedChar(S, ref i, '>');
        // After an untagged list has been seen, an empty URL is rejected; otherwise the header
        // counts as tagged from here on.
        if (ListType == TSBWebDAVIfListType.ltNoTagged && URL == "")
    {
        return false;
        }

            ListType = TSBWebDAVIfListType.ltTagged;
        break;
        case '(':
        if (ListType == TSBWebDAVIfListType.ltUnknown)
    {
        ListType = TSBWebDAVIfListType.ltNoTagged;
        }

            List = this.RFC2068BracedChar(S, ref i, ')');
        if (List == "")
    {
        return false;
        }

            if (FList.Count < 256)
    {
        if (URL == "")
    {
        Resource = new TElWebDAVIfResource(FURL);
        }
        else
    {
        Resource = new TElWebDAVIfResource(SBWebDAVCommon.__Global.URLExtractPath(URL));
        }

            FList.Add(Resource);
        }
        else
    {
        return false;
        }

            // Val is the sign for the next condition: Not sets it false, and it returns to true
            // after each token or ETag is recorded.
            bool Val = true;
        int j = 0;
        while (j <= List.Length - 1)
    {
        switch (List[j])
    {
        case '<':
        Tag = this.RFC2068BracedChar(List, ref j, '>');
        if (Tag == "")
    {
        return false;
        }

            Resource.Add(new TElWebDAVIfState(TSBWebDAVIfStateType.stLockToken, Val, Tag));
        Val = true;
        break;
        case '[':
        Tag = this.RFC2068BracedChar(List, ref j, ']');
        if (Tag == "")
    {
        return false;
        }

            Resource.Add(new TElWebDAVIfState(TSBWebDAVIfStateType.stEtag, Val, Tag));
        Val = true;
        break;
        case 'N':
        // Fails unless the characters at position j spell Not, or when a Not is already pending.
        // Otherwise sets negation and skips the remaining two characters.
        if (j + 2 > List.Length - 1 || List[j + 1] != 'o' || List[j + 2] != 't' || Val != Result)
    {
        return false;
        }
        else
    {
        Val = false;
        j += 2;
        }

            break;
        case ' ':
        case '\t':
        break;
        default:
        return false;
    }

        j++;
    }

        break;
        case ' ':
        case '\t':
        break;
        default:
        return false;
    }

        i++;
    }

        List = "";
        Tag = "";
        URL = "";
        return true;
    }

    private int RFC2068Occurs(string S, int Offset, char Ch)
    {
        int i;
        int Result = -1;
        for (i = Offset; i <= (S != null ? S.Length : 0) - 1; i++)
    {
        if (S[i] == Ch)
    {
        Result = i;
        return Result;
        }
    }

        return Result;
    }

    /// <summary>
    /// Starts one past the opening character, skips spaces and tabs, then looks for Ch; if Ch is
    /// absent the result is empty and Offset is unchanged, otherwise Offset lands on Ch so the
    /// caller's increment steps past it.
    /// </summary>
    private string RFC2068BracedChar(string S, ref int Offset, char Ch)
    {
        int i, Idx = Offset + 1;
        string Result = "";
        while (Idx <= (S != null ? S.Length : 0) - 1 && (S[Idx] == ' ' || S[Idx] == '\t'))
    {
        Idx++;
    }

        i = RFC2068Occurs(S, Idx, Ch);
        if (i >= 0)
    {
        Result = SBWebDAVCommon.__Global.Substring(S, Idx, i - 1);
        Offset = i;
        }

        return Result;
    }

    public string URL {get {
        return FURL;
    }
}
    [System.Runtime.CompilerServices.IndexerName("Resources")]
    public TElWebDAVIfResource this[int Index]
    {
    get {
        return this.GetResourceByIndex(Index);
    }
}
    public int Count {get {
        return this.GetResourceCount();
    }
}
}
    
}
