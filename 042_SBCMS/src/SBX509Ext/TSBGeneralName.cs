/*
 * Lists general-name kinds; members take implicit values from 0, so gnPermanentIdentifier is 9.
 */
using SBUtils;

namespace SBX509Ext {
    public enum TSBGeneralName {
        gnRFC822Name,
        gnDNSName,
        gnDirectoryName,
        gnEdiPartyName,
        gnUniformResourceIdentifier,
        gnIPAddress,
        gnRegisteredID,
        gnOtherName,
        gnUnknown,
        gnPermanentIdentifier
    }
}
