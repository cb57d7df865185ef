/*
 * Holds one shared, mutable short value in a static class.
 */
namespace SBSimpleFTPS
{
    internal static class TSBSSLMode
    {
        /// <summary>
        /// Starts at zero; all code in the assembly reads and writes one copy.
        /// </summary>
        public static short Value;
    }
}
