/*
 * Defines a shutdown-specific HTTPS client exception and a request-parameter class that exposes
 * the stored cookies as a single header-style string. The exception's many constructors only
 * forward their arguments to EElHTTPSClientError and add no state of their own.
 * TElHTTPRequestParams keeps its cookies in the inherited FCookies collection. Reading Cookie
 * joins those entries with "; ", and writing it replaces the collection's contents through its
 * Text property.
 */
namespace SBHTTPSClient
{
    using System;
    using SBUtils;
    using SBTypes;
    using SBHTTPSCommon;
    /// <summary>
    /// The exception that is thrown when there is an error during the shutdown of the HTTPS connection.
    /// </summary>
    public class EElHTTPSConnectionShutdownError : EElHTTPSClientError
    {
        /// <summary>
        /// Each constructor in this class passes its arguments unchanged to the matching
        /// EElHTTPSClientError constructor. A new overload therefore compiles only if the base
        /// class has a constructor with the same parameter list.
        /// </summary>
        public EElHTTPSConnectionShutdownError(string AMessage) : base(AMessage)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }
        
        /// <summary>
        /// In the format overloads, the Param values go to the base constructor together with
        /// AMessageFormat, and the message is built there.
        /// </summary>
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : 
                base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : 
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : 
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : 
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : 
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElHTTPSConnectionShutdownError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : 
                base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
    }

    /// <summary>
    /// This class is intended to provide additional request parameters for the user-defined processing.
    /// </summary>
    public class TElHTTPRequestParams : TElHTTPCustomRequestParams
    {
        /// <include file='SecureBlackboxDocHelp.xml' path='//member[@name="P:SBHTTPSClient.TElHTTPRequestParams.Cookie"]/*'/>
        protected internal string Cookie
		{
			// Nothing is cached, so every read rebuilds the string from the current FCookies
			// entries and reflects any change made to the collection directly.
			get { return GetCookie(); }
			// Writing assigns the whole value to the collection, so it replaces what FCookies held
			// instead of adding a cookie.
			set { SetCookie(value); }
		}

        protected internal string GetCookie()
        {
            int i;
            string result = default(string);
            // An empty collection yields an empty string, not null, so callers can append the
            // result without a null check.
            if (FCookies.Count == 0)
            {
                result = "";
            }
            else {
                // A single entry is returned exactly as stored, with no separator added.
                if (FCookies.Count == 1)
                {
                    result = FCookies.get_Strings(0);
                }
                else 
                {
                    // Two or more entries are joined in list order. For example, entries "a=1" and
                    // "b=2" produce "a=1; b=2".
                    System.Text.StringBuilder s = new System.Text.StringBuilder();
            		int recordAdded = 0;
					for (i = 0; i <= FCookies.Count - 1; i++)
            		{
						// The separator goes before every entry except the first, so the result
						// has no leading or trailing "; ".
						if (recordAdded > 0)
						{
							s.Append("; ");
						}
						s.Append(FCookies.get_Strings(i));
						recordAdded++;
					}
            		if (recordAdded > 0)
            		{
            			result = s.ToString();
            		}
                }
            }
            return result;
        }
    	
        protected internal void SetCookie(string Value)
        {
            // GetCookie later rebuilds its result from whatever entries this assignment leaves in
            // FCookies.
            FCookies.Text = Value;
        }
    }
}
