/*
 * Declares a two-value mode enum for subsystem handlers and a termination delegate whose ref bool
 * lets a listener set Terminate.
 */
using SBUtils;
using SBSSHKeyStorage;
using SBSSHUtils;
using SBStringList;
using System;

namespace SBSSHHandlers
{
    public enum TSBSSHSubsystemHandlerType
    {
        shtSynchronous,
        shtAsynchronous
    }

    public delegate void TSBSSHSubsystemHandlerTerminateRequest(System.Object Sender, ref bool Terminate);
}
