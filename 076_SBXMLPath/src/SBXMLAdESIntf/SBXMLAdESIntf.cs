using System.Runtime.InteropServices;
using SBAlgorithmIdentifier;
using SBASN1;
using SBASN1Tree;
using SBHashFunction;
using SBPKCS7;
using SBPKCS10;
using SBPKCS7Utils;
using SBPublicKeyCrypto;
using SBRDN;
using SBRSA;
using SBTSPCommon;
using SBUtils;
using SBX509;
using SBCustomCertStorage;
using SBX509Ext;
using SBXMLCore;
using SBXMLDefs;
using SBXMLEnc;
using SBXMLSec;
using SBXMLTransform;

#pragma warning disable 1591

namespace SBXMLAdESIntf
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLAdESIntf/SBXMLAdESConsts.cs
		/// <summary>
		/// These identifiers select an optional signed property. They are plain values, not bit
		/// flags.
		/// </summary>
		public const int xipSignerRole = 1;
		public const int xipProductionPlace = 2;
		/// <summary>
		/// TSP values up to 3 combine bits 1 and 2, and 3 means both. The higher values are
		/// separate kinds.
		/// </summary>
		internal const int TSP_SIGNATURE = 1;
		internal const int TSP_REFS_ONLY = 2;
		internal const int TSP_SIG_AND_REFS = 3;
		internal const int TSP_ARCHIVE = 7;
		internal const int TSP_ALL_DATA_OBJ = 8;
		internal const int TSP_I_DATA_OBJ = 16;
#endif
		
	}
	
#if KEPT_OUT_REPEAT // repeat; the copy built is in 077_SBXMLAdES/src/SBXMLAdESIntf
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{}
#endif
	
}

#pragma warning restore 1591
