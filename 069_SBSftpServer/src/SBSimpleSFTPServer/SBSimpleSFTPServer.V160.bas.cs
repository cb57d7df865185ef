/*
 * Declares a callback that lets a handler supply the server object by reference.
 */
using System;
using SBSSHCommon;
using SBUtils;

using Unit = System.Boolean;

namespace SBSimpleSFTPServer {
public delegate void TSBSimpleSFTPServerGetServerObjectEvent(Object Sender, ref SBSftpServer.TElSFTPServer Server);

}
