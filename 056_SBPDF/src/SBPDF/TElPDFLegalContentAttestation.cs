using SBUtils;

namespace SBPDF
{
	/// <summary>
	/// The legal content attestation (/Legal) written with a certification signature: counts of
	/// the content kinds that could change how the document looks (-1 leaves a count out) and the
	/// author's Attestation text. Include adds the dictionary at all.
	/// </summary>
	public class TElPDFLegalContentAttestation : TSBDisposableBase
	{
		internal bool FInclude;
		internal string FAttestation = "";
		internal int FJavascriptActions = -1;
		internal int FLaunchActions = -1;
		internal int FURIActions = -1;
		internal int FMovieActions = -1;
		internal int FSoundActions = -1;
		internal int FHideAnnotationActions = -1;
		internal int FGoToRemoteActions = -1;
		internal int FAlternateImages = -1;
		internal int FExternalStreams = -1;
		internal int FTrueTypeFonts = -1;
		internal int FExternalRefXObjects = -1;
		internal int FExternalOPIDicts = -1;
		internal int FNonEmbeddedFonts = -1;
		internal int FDevDepGSOP = -1;
		internal int FDevDepGSHT = -1;
		internal int FDevDepGSTR = -1;
		internal int FDevDepGSUCR = -1;
		internal int FDevDepGSBG = -1;
		internal int FDevDepGSFL = -1;
		internal int FAnnotations = -1;
		internal bool FOptionalContent;

		public bool Include { get { return FInclude; } set { FInclude = value; } }
		public string Attestation { get { return FAttestation; } set { FAttestation = value; } }
		public int JavascriptActions { get { return FJavascriptActions; } set { FJavascriptActions = value; } }
		public int LaunchActions { get { return FLaunchActions; } set { FLaunchActions = value; } }
		public int URIActions { get { return FURIActions; } set { FURIActions = value; } }
		public int MovieActions { get { return FMovieActions; } set { FMovieActions = value; } }
		public int SoundActions { get { return FSoundActions; } set { FSoundActions = value; } }
		public int HideAnnotationActions { get { return FHideAnnotationActions; } set { FHideAnnotationActions = value; } }
		public int GoToRemoteActions { get { return FGoToRemoteActions; } set { FGoToRemoteActions = value; } }
		public int AlternateImages { get { return FAlternateImages; } set { FAlternateImages = value; } }
		public int ExternalStreams { get { return FExternalStreams; } set { FExternalStreams = value; } }
		public int TrueTypeFonts { get { return FTrueTypeFonts; } set { FTrueTypeFonts = value; } }
		public int ExternalRefXObjects { get { return FExternalRefXObjects; } set { FExternalRefXObjects = value; } }
		public int ExternalOPIDicts { get { return FExternalOPIDicts; } set { FExternalOPIDicts = value; } }
		public int NonEmbeddedFonts { get { return FNonEmbeddedFonts; } set { FNonEmbeddedFonts = value; } }
		public int DevDepGSOP { get { return FDevDepGSOP; } set { FDevDepGSOP = value; } }
		public int DevDepGSHT { get { return FDevDepGSHT; } set { FDevDepGSHT = value; } }
		public int DevDepGSTR { get { return FDevDepGSTR; } set { FDevDepGSTR = value; } }
		public int DevDepGSUCR { get { return FDevDepGSUCR; } set { FDevDepGSUCR = value; } }
		public int DevDepGSBG { get { return FDevDepGSBG; } set { FDevDepGSBG = value; } }
		public int DevDepGSFL { get { return FDevDepGSFL; } set { FDevDepGSFL = value; } }
		public int Annotations { get { return FAnnotations; } set { FAnnotations = value; } }
		public bool OptionalContent { get { return FOptionalContent; } set { FOptionalContent = value; } }
	}
}
