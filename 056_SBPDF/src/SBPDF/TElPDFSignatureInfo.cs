using SBUtils;
using SBStringList;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// An empty signature field of the document: its names, place on its page, field flags and
	/// the seed-value constraints (/SV) a signature put into it has to meet.
	/// </summary>
	public class TElPDFSignatureInfo : TSBDisposableBase
	{
		internal string FFieldName = "";
		internal string FFullFieldName = "";
		internal string FAlternateName = "";
		internal string FMappingName = "";
		internal TElPDFObject FAnnotObject;
		internal int FFieldFlags;
		internal int FPage = -1;
		internal int FOffsetX, FOffsetY, FWidth, FHeight;
		internal bool FInvisible;
		internal int FRequiredConstraints;
		internal string FRequiredFilter = "";
		internal TElStringList FRequiredSubfilters = new TElStringList();
		internal int[] FRequiredDigestAlgorithms;
		internal TElStringList FRequiredReasons = new TElStringList();
		internal short FRequiredLockAction = 255;
		internal TElStringList FRequiredLockFields = new TElStringList();
		internal short FRequiredAllowedChanges;
		internal TElStringList FLegalAttestations = new TElStringList();
		internal bool FAddRevInfo;
		internal bool FTimestampRequired;
		internal string FTSPURL = "";

		public string FieldName { get { return FFieldName; } }
		public string FullFieldName { get { return FFullFieldName; } }
		public string AlternateName { get { return FAlternateName; } }
		public string MappingName { get { return FMappingName; } }
		public int FieldFlags { get { return FFieldFlags; } }
		public int Page { get { return FPage; } }
		public int OffsetX { get { return FOffsetX; } }
		public int OffsetY { get { return FOffsetY; } }
		public int Width { get { return FWidth; } }
		public int Height { get { return FHeight; } }
		public bool Invisible { get { return FInvisible; } }
		public int RequiredConstraints { get { return FRequiredConstraints; } }
		public string RequiredFilter { get { return FRequiredFilter; } }
		public TElStringList RequiredSubfilters { get { return FRequiredSubfilters; } }
		public int[] RequiredDigestAlgorithms { get { return FRequiredDigestAlgorithms; } }
		public TElStringList RequiredReasons { get { return FRequiredReasons; } }
		public short RequiredLockAction { get { return FRequiredLockAction; } }
		public TElStringList RequiredLockFields { get { return FRequiredLockFields; } }
		public short RequiredAllowedChanges { get { return FRequiredAllowedChanges; } }
		public TElStringList LegalAttestations { get { return FLegalAttestations; } }
		public bool AddRevInfo { get { return FAddRevInfo; } }
		public bool TimestampRequired { get { return FTimestampRequired; } }
		public string TSPURL { get { return FTSPURL; } }
	}
}
