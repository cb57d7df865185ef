/*
 * Holds one internal message constant reporting that no server was assigned.
 */
using SBUtils;

namespace SBSSHPubKeyHandler
{
    public static class __Global
    {
        internal const string sServerNotAssigned = "Server was not assigned";
    }
}
