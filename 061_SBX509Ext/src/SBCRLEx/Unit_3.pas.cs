/*
 * Holds an internal message text constant for the SBCRLEx namespace.
 */
using SBConstants;

namespace SBCRLEx
{
    public class __Global
    {
        internal const string SCryptoOrKeyMaterialEmpty = "Cryptographic engine or Key Material are empty";
    }
}
