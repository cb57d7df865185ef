/*
 * Holds the internal message strings the public key server passes to OnError, SendStatus or the
 * exceptions it throws.
 */
namespace SBSSHPubKeyServer
{
    public static class __Global
    {
        internal const string SErrorUnsupportedVersion = "Unsupported version";

        internal const string SUnsupportedFeature = "Unsupported feature";

        internal const string SKeyParseError = "Key parse error";

        internal const string SInvalidObjectType = "Invalid object type";
    }
}
