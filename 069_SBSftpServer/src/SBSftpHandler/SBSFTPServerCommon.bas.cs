
/*
 * Holds the message text used when no server object has been assigned.
 */
namespace SBSftpHandler {
static public class __Global {
  internal const string sServerNotAssigned = "Server was not assigned";
}
}
