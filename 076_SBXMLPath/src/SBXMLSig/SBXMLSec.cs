using SBUtils;
using SBXMLDefs;
using SBXMLCore;

using SBPGPKeys;

using SBX509;

using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace SBXMLSig
{
	// Global routines

    [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public partial class __Global
    {
        public __Global()
        {
        }

#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLSig/SecureBlackbox.XMLDSIG.cs
        /// <summary>
        /// HMAC output lengths in bits. 160 appears twice, at the second and last positions, so
        /// callers must index the array and not search it by value.
        /// </summary>
        internal static readonly int[] HMACOutputLengthes = new int[]
		{
			128, 160, 224, 256, 384, 512, 160
		};
#endif
    }

#if KEPT_OUT_REPEAT // repeat; the copy built is in 077_SBXMLAdES/src/SBXMLSig
    [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class Unit : __Global
    {
        public Unit()
        {
        }
    }
#endif
} // namespace
