/*
 * Describes one WebDAV property by namespace and name plus flags, and routes Read, Write and
 * Remove to event handlers that do the actual storage work. Given a server, the constructor
 * subscribes the server's read, write and remove handlers; otherwise the caller must attach them
 * before use. Live properties also pass through a before-write hook that can change or veto the
 * value, and an after-read hook that can adjust the value read. A missing required handler raises
 * EElWebDAVServerError.
 */
using System;
using SBWebDAVCommon;
using SBXMLCore;
using SBUtils;
using SBStrUtils;

namespace SBWebDAVServer
{

    public class TElWebDAVProperty : TSBDisposableBase
    {

        protected internal string FNamespace;
        protected internal string FName;
        protected internal bool FLive;
        protected internal bool FProtect;
        protected internal bool FAsXML;
        protected internal bool FPrincipalMatch;
        protected internal bool FPrincipal;
        protected internal bool FAddressBook;
        protected internal bool FCalendar;
        protected internal bool FCopy;
        /// <summary>
        /// Not set by the constructor, so it starts false until assigned through Search.
        /// </summary>
        protected internal bool FSearch;
        protected internal string FDescription;
        protected internal string FDescLang;

        protected internal TSBWebDAVPropertyReadValueEvent FOnReadValue;
        protected internal TSBWebDAVPropertyReadExValueEvent FOnReadExValue;
        protected internal TSBWebDAVPropertyAfterReadValueEvent FOnAfterReadValue;
        protected internal TSBWebDAVPropertyBeforeWriteValueEvent FOnBeforeWriteValue;
        protected internal TSBWebDAVPropertyWriteValueEvent FOnWriteValue;
        protected internal TSBWebDAVPropertyRemoveEvent FOnRemove;



        public TElWebDAVProperty(TElWebDAVServer Server, string NS, string Name, bool Live, bool Protect, bool AsXML, bool PrincipalMatch,
            bool Principal, bool AddressBook, bool Calendar, bool Copy) : base()
        {
            FNamespace = NS;
            FName = Name;
            FLive = Live;
            FProtect = Protect;
            FPrincipalMatch = PrincipalMatch;
            FPrincipal = Principal;
            FAddressBook = AddressBook;
            FCalendar = Calendar;
            FAsXML = AsXML;
            FCopy = Copy;
            FDescription = SBStrUtils.__Global.EmptyString;
            // The description language defaults to "en", while Description itself starts empty.
            FDescLang = "en";
            // Without a server no handlers are attached, so Read, Write and Remove throw until
            // suitable handlers are added.
            if (Server !=null) {
                // Read checks OnReadValue before OnReadExValue, so with a server attached, reads
                // go through this handler and never reach OnReadExValue handlers unless it is
                // removed.
                OnReadValue += Server.DoReadProperty;
                OnWriteValue += Server.DoWriteProperty;
                OnRemove += Server.DoRemoveProperty;
            }
        }

        public override void  Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FNamespace);
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FDescription);
            SBUtils.__Global.ReleaseString(ref FDescLang);
            base.Destroy();
        }

        public bool Write(string URL, string Value)
        {
            // Starts true, so a write proceeds unless the before-write hook sets it to false.
            bool result = true;

            string val  = Value;
            // The before-write hook runs only for live properties; it receives the value by
            // reference, so it can rewrite what OnWriteValue will store.
            if (FLive && FOnBeforeWriteValue != null)
                FOnBeforeWriteValue(this, URL, FNamespace, FName, ref val, ref result);

            // A veto skips the write and returns false without raising an error.
            if (result)
            {
                // Write value
                if (FOnWriteValue != null)
                    FOnWriteValue(this, URL, FNamespace, FName, val, ref result);
                else
                    throw new EElWebDAVServerError("Not all WebDAV property handlers set");
            }
            return result;
        }



        public bool Read(string URL, ref string Value)
        {
            // Convenience overload that passes no XML element and no extra parameter.
            return Read(URL, ref Value, null, null);
        }
        
        public bool Read(string URL, ref string Value,TElXMLDOMElement Element, object Param)
        {
            // Starts false, so a handler that never sets result makes the read report failure.
            bool result = default(bool);

            // Only one handler kind runs: OnReadValue wins when both are set, and only
            // OnReadExValue receives Param.
            if (FOnReadValue != null)
                FOnReadValue(this, URL, FNamespace, FName, ref Value, Element, ref result);
            else
                if (FOnReadExValue != null)
                    FOnReadExValue(this, URL, FNamespace, FName, ref Value, Element, Param, ref result);
                else
                    throw new EElWebDAVServerError("Not all WebDAV property handlers set [" + FNamespace + ":" + FName + "]");
                
            // The after-read hook runs only for live properties, after the read handler returns
            // and whatever its result; it can rewrite Value but not the returned result.
            if (FLive)
                if (FOnAfterReadValue != null)
                    FOnAfterReadValue(this, URL, FNamespace, FName, ref Value, Element);
            return result;
        }

        public bool Remove(string URL)
        {
            bool result = default(bool);

            // Remove also requires a handler; result starts false, so the handler must set it to
            // report success.
            if (FOnRemove != null)
                FOnRemove(this, URL, FNamespace, FName, ref result);
            else
                throw new EElWebDAVServerError("Not all WebDAV property handlers set");

            return result;

        }

        public string NS { get { return FNamespace; }}

        public string Name { get { return FName; } }

        public bool Live { get { return FLive; } }

        public bool Protect { get { return FProtect; } }

        public bool AsXML { get { return FAsXML; } }

        public bool PrincipalMatch { get { return FPrincipalMatch; } }

        public bool Principal { get { return FPrincipal; } }

        public bool AddressBook { get { return FAddressBook; } }

        public bool Calendar { get { return FCalendar; } }

        public bool Copy { get { return FCopy; } }

        public bool Search
        {
            get { return FSearch; }
            set { FSearch = value; }
        }


        public string Description
        {
            get { return FDescription; }
            set { FDescription = value; }
        }

        public string DescLang
        {
            get { return FDescLang; }
            set { FDescLang = value; }
        }

        public event TSBWebDAVPropertyReadValueEvent OnReadValue
        {
            // Delegate.Combine chains handlers so several can subscribe; with ref arguments, each
            // handler sees the value and result left by the previous one, and the last one decides
            // the outcome.
            add { FOnReadValue = (TSBWebDAVPropertyReadValueEvent)(Delegate.Combine(FOnReadValue, value)); }
            remove { FOnReadValue = (TSBWebDAVPropertyReadValueEvent)(Delegate.Remove(FOnReadValue, value)); }
        }

        public event TSBWebDAVPropertyReadExValueEvent OnReadExValue
        {
            add { FOnReadExValue = (TSBWebDAVPropertyReadExValueEvent)Delegate.Combine(FOnReadExValue, value); }
            remove { FOnReadExValue = (TSBWebDAVPropertyReadExValueEvent)Delegate.Remove(FOnReadExValue, value); }
        }

        public event TSBWebDAVPropertyWriteValueEvent OnWriteValue
        {
            add { FOnWriteValue = (TSBWebDAVPropertyWriteValueEvent)Delegate.Combine(FOnWriteValue, value); }
            remove { FOnWriteValue = (TSBWebDAVPropertyWriteValueEvent)Delegate.Remove(FOnWriteValue, value); }
        }

        public event  TSBWebDAVPropertyAfterReadValueEvent OnAfterReadValue 
        {
            add { FOnAfterReadValue = (TSBWebDAVPropertyAfterReadValueEvent)Delegate.Combine(FOnAfterReadValue, value); }
            remove { FOnAfterReadValue = (TSBWebDAVPropertyAfterReadValueEvent)Delegate.Remove(FOnAfterReadValue, value); ; }
        }

        public event TSBWebDAVPropertyBeforeWriteValueEvent OnBeforeWriteValue
        {
            add { FOnBeforeWriteValue = (TSBWebDAVPropertyBeforeWriteValueEvent)Delegate.Combine(FOnBeforeWriteValue, value); }
            remove { FOnBeforeWriteValue = (TSBWebDAVPropertyBeforeWriteValueEvent)Delegate.Remove(FOnBeforeWriteValue, value); ; }
        }

        public event TSBWebDAVPropertyRemoveEvent OnRemove
        {
            add { FOnRemove = (TSBWebDAVPropertyRemoveEvent)Delegate.Combine(FOnRemove, value); }
            remove { FOnRemove = (TSBWebDAVPropertyRemoveEvent)Delegate.Remove(FOnRemove, value); }
        }
    }
}
