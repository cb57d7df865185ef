/*
 * Holds a process-wide session id in a public static field, which starts as an empty string.
 */
using System;

namespace DataCollection.Helper
{
    public class SessionIdHelper
    {
        public SessionIdHelper() { }
        public static string sessionId = String.Empty;
    }
}
