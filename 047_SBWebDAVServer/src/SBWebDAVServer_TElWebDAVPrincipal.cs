/*
 * Models WebDAV principals and the interface for storing them. A principal holds its username,
 * display name, URL, address and ETag, plus a list of the group URLs it belongs to and an
 * alternate URI list. Membership is tested and extended by group URL, so a group's URL is what
 * links principals together. The in-memory subclass adds address book and calendar home set lists
 * and frees them before the inherited cleanup runs. The abstract backend declares lookup,
 * enumeration and BeginRead/BeginWrite/Done calls whose base bodies all throw, and builds
 * CollectionExists on top of GetPrincipalCollectionSet.
 */
using System;
using System.ComponentModel;
using SBUtils;
using SBStringList;
using SBWebDAVCommon;
using SBStrUtils;

namespace SBWebDAVServer
{
    /// <summary>
    /// A user or group record; FIsGroup alone decides whether other principals may add this one as
    /// a group they belong to.
    /// </summary>
    public class TElWebDAVPrincipal : TSBDisposableBase
    {
        protected internal string FUsername;
        protected internal string FDisplayName;
        protected internal string FURL;
        /// <summary>
        /// URLs of the groups this principal belongs to, matched by exact string equality in
        /// MemberOf and by IndexOf in AddToGroup.
        /// </summary>
        protected internal TElStringList FGroups;
        protected internal TElStringList FAlternateURISet;
        protected internal bool FIsGroup;
        protected internal string FAddress;
        protected internal string FETag;
        public TElWebDAVPrincipal() : base()
        {
            FAlternateURISet = new TElStringList();
            FGroups = new TElStringList();
            FUsername = SBStrUtils.__Global.EmptyString;
            FDisplayName = SBStrUtils.__Global.EmptyString;
            FAddress = SBStrUtils.__Global.EmptyString;
            FURL = SBStrUtils.__Global.EmptyString;
            FIsGroup = false;
            // Each new principal starts with its own random 20-character ETag, which stays until
            // it is assigned through the ETag property.
            FETag = SBWebDAVCommon.__Global.GenerateRandomStr(20);
        }

        /// <summary>
        /// FreeAndNil takes an object reference, so each list passes through the temporary n and
        /// the result is written back to its field before base.Destroy runs.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FDisplayName);
            SBUtils.__Global.ReleaseString(ref FURL);
            SBUtils.__Global.ReleaseString(ref FUsername);
            SBUtils.__Global.ReleaseString(ref FAddress);
            object n = FAlternateURISet;
            SBUtils.__Global.FreeAndNil(ref n);
            FAlternateURISet = (TElStringList)n;
            n = FGroups;
            SBUtils.__Global.FreeAndNil(ref n);
            FGroups = (TElStringList)n;
            base.Destroy();
        }

        /// <summary>
        /// Linear scan of Groups comparing each entry to URL; an empty Groups list gives false.
        /// </summary>
        public bool MemberOf(string URL)
        {
            for (int i = 0; i < FGroups.Count; i++)
            {
                if (SBStrUtils.__Global.StringEquals(FGroups.get_Strings(i), URL))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Records membership by storing the group's URL in this principal's Groups. Example: for a
        /// group at "/p/team" not yet listed, it adds "/p/team" and returns true; a second call, or
        /// a principal whose IsGroup is false, returns false and changes nothing.
        /// </summary>
        public bool AddToGroup(TElWebDAVPrincipal Principal)
        {
            bool added = Principal.IsGroup && Groups.IndexOf(Principal.URL) < 0;
            if (added)
                Groups.Add(Principal.URL);
            return added;
        }

        public string Username
        {
            get
            {
                return FUsername;
            }

            set
            {
                FUsername = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return FDisplayName;
            }

            set
            {
                FDisplayName = value;
            }
        }

        public string URL
        {
            get
            {
                return FURL;
            }

            set
            {
                FURL = value;
            }
        }

        /// <summary>
        /// Read-only reference to the owned list; callers change its contents in place, and it is
        /// freed in Destroy.
        /// </summary>
        public TElStringList AlternateURISet
        {
            get
            {
                return FAlternateURISet;
            }
        }

        public TElStringList Groups
        {
            get
            {
                return FGroups;
            }
        }

        public bool IsGroup
        {
            get
            {
                return FIsGroup;
            }

            set
            {
                FIsGroup = value;
            }
        }

        public string Address
        {
            get
            {
                return FAddress;
            }

            set
            {
                FAddress = value;
            }
        }

        public string ETag
        {
            get
            {
                return FETag;
            }

            set
            {
                FETag = value;
            }
        }
    }
    
    /// <summary>
    /// Principal that also keeps its own address book and calendar home set lists.
    /// </summary>
    public class TElWebDAVInMemoryPrincipal : TElWebDAVPrincipal
    {
        protected internal TElStringList FAddressBookHomeSet;
        protected internal TElStringList FCalendarHomeSet;
        public TElWebDAVInMemoryPrincipal() : base()
        {
            FAddressBookHomeSet = new TElStringList();
            FCalendarHomeSet = new TElStringList();
        }

        /// <summary>
        /// Frees the two lists this subclass owns first, then lets base.Destroy release the
        /// inherited strings and lists.
        /// </summary>
        public override void Destroy()
        {
            object n = FCalendarHomeSet;
            SBUtils.__Global.FreeAndNil(ref n);
            FCalendarHomeSet = (TElStringList)n;
            n = FAddressBookHomeSet;
            SBUtils.__Global.FreeAndNil(ref n);
            FAddressBookHomeSet = (TElStringList)n;
            base.Destroy();
        }

        public TElStringList AddressBookHomeSet
        {
            get
            {
                return FAddressBookHomeSet;
            }
        }

        public TElStringList CalendarHomeSet
        {
            get
            {
                return FCalendarHomeSet;
            }
        }
    }
    
    /// <summary>
    /// Storage interface for principals; each virtual member throws EElWebDAVServerError in this
    /// base class, so a concrete backend must override any member that gets called.
    /// </summary>
    public abstract class TElWebDAVPrincipalBackend : TSBDisposableBase
    {
        public TElWebDAVPrincipalBackend() : base()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Base version throws; BeginRead, BeginWrite and Done have to be overridden together with
        /// the lookup members.
        /// </summary>
        public virtual void BeginRead()
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual void BeginWrite()
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual void Done()
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual long AddPrincipal(TElWebDAVPrincipal Principal)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool RemovePrincipal(TElWebDAVPrincipal Principal)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool RemovePrincipal(string URL)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool PrincipalExists(string URL)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual TElWebDAVPrincipal FindPrincipalByURL(string URL)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual TElWebDAVPrincipal FindPrincipalByName(string Name)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool GetGroupMemberSet(string URL, TElStringList List)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool GetGroupMembership(string URL, TElStringList List)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool GetPrincipalCollectionSet(string URL, TElStringList List)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool GetPrincipalAddressBookHomeSet(string URL, TElStringList List)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool GetPrincipalCalendarHomeSet(string URL, TElStringList List)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        public virtual bool EnumPrincipals(string URL, TElStringList List)
        {
            throw new EElWebDAVServerError("Not implemented");
        }

        /// <summary>
        /// Asks the backend for its principal collection set with an empty URL and reports whether
        /// URL is an exact match in it. It returns false when that call returns false or the set is
        /// empty, and it throws if GetPrincipalCollectionSet is not overridden.
        /// </summary>
        public bool CollectionExists(string URL)
        {
            TElStringList collections = new TElStringList();
            try
            {
                if (!GetPrincipalCollectionSet(SBStrUtils.__Global.EmptyString, collections))
                    return false;
                for (int i = 0; i < collections.Count; i++)
                {
                    if (SBStrUtils.__Global.StringEquals(URL, collections.get_Strings(i)))
                        return true;
                }
            }
            finally
            {
                // The temporary list is freed on every path, including the early returns and any
                // exception.
                object list = collections;
                SBUtils.__Global.FreeAndNil(ref list);
                collections = (TElStringList)list;
            }

            return false;
        }

        public virtual MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        /// <summary>
        /// Single shared descriptor of the backend type, created in the static constructor and
        /// returned by GetMetaClass.
        /// </summary>
        public class MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public virtual Type ActualType
            {
                get
                {
                    return typeof(TElWebDAVPrincipalBackend);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// The descriptor cannot create an instance of the abstract type and always throws
            /// here.
            /// </summary>
            public virtual object @new()
            {
                throw new Exception("abstract method");
            }
        }
    }
}
