/*
 * Holds the read-only settings of one signature line, such as the suggested signer, the
 * instructions and the display flags, as a signature view of a package. The constructor sets every
 * text field to empty. The image is not stored; each read of ImageData looks it up through the
 * main document part's relationship named by FImageDataID and reads the whole part. Destroy
 * releases the strings before the base view is destroyed.
 */
using System.IO;
using SBOfficeCommon;
using SBUtils;
using SBOfficeXMLCore;
using SBOfficePackage;

namespace SBOffice
{
	public class TElOfficeOpenXMLSignatureLine : TElOfficeOpenXMLSignatureView
	{
		/// <summary>
		/// Error code used when the image stream ends before its reported length is read.
		/// </summary>
		private const int SB_OFFICE_READ_STREAM_FAILED = 733232;

		/// <summary>
		/// These fields have no public setters; code in the same assembly fills them.
		/// </summary>
		internal string FAdditionalSignatureInfo;
		internal string FID;
		internal string FImageDataID;
		internal string FSignatureProviderId;
		internal string FSignatureProviderUrl;
		internal string FSigningInstructions;
		internal string FSuggestedSigner;
		internal string FSuggestedSigner2;
		internal string FSuggestedSignerEmail;
		internal bool FAllowComments;
		internal bool FShowSignDate;
		
		/// <summary>
		/// Returns an empty array, never null, when any link in the chain is missing: no image ID,
		/// a package that is not a TElOfficeOpenXMLDocument, no main part, or a relationship that
		/// is absent, external or has an empty target.
		/// </summary>
		internal byte[] GetImageData()
		{
			byte[] Result = null;
			TElOfficeOpenXMLDocument Document;
			SBOfficePackage.TElOfficePackagePart Part;
			TElOfficeOpenXMLRelationship Relationship;

			SBUtils.__Global.SetLength(ref Result, 0);

			if (FImageDataID == null || FImageDataID.Length == 0)
			{
				return Result;
			}

			if (!(FPackage is TElOfficeOpenXMLDocument))
			{
				return Result;
			}

			Document = FPackage as SBOffice.TElOfficeOpenXMLDocument;

			Part = Document.OfficeDocumentPart;

			if (Part == null)
			{
				return Result;
			}
			
			Relationship = Part.Relationships.GetRelationshipById(FImageDataID);
			if (Relationship == null || Relationship.TargetMode != TargetModeEnum.tmInternal || Relationship.Target == null || Relationship.Target.Length == 0)
			{
				return Result;
			}
									
			// The target is resolved against the main part's folder, as relationship targets are
			// relative to their source part.
			Part = Document.Package.GetPart(
				SBOfficeXMLCore.__Global.ResolveRelativePartURI(
					SBOfficeXMLCore.__Global.GetPartURIPath(Part.URI), 
					SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Relationship.Target)));
			
			if (Part == null)
			{
				return Result;
			}
			
			Stream StreamPart;
			
			StreamPart = Part.GetStream();
			try
			{
				// Reading starts at offset 0 even if the part's stream was left at another
				// position.
				StreamPart.Position = 0;
				SBUtils.__Global.SetLength(ref Result, (int)StreamPart.Length);
				// Reads repeat until the full length is read; an early end of stream raises an error instead
				// of returning partial data.
				int Total = Result == null ? 0 : Result.Length;
				int Done = 0;
				while (Done < Total)
				{
					int Count = StreamPart.Read(Result, Done, Total - Done);
					if (Count <= 0)
					{
						throw new EElOfficeReadError(SB_OFFICE_READ_STREAM_FAILED, "Failed to read data");
					}
					Done += Count;
				}
			}
			finally
			{
				// The part's stream is closed even when the read throws.
				Part.CloseStream();
			}
			
			return Result;
		}

        public TElOfficeOpenXMLSignatureLine(TElOfficeOpenXMLPackage APackage)
            : base(APackage)
        {
            SBUtils.__Global.SetLength(ref FAdditionalSignatureInfo, 0);
            SBUtils.__Global.SetLength(ref FID, 0);
            SBUtils.__Global.SetLength(ref FImageDataID, 0);
            SBUtils.__Global.SetLength(ref FSignatureProviderId, 0);
            SBUtils.__Global.SetLength(ref FSignatureProviderUrl, 0);
            SBUtils.__Global.SetLength(ref FSigningInstructions, 0);
            SBUtils.__Global.SetLength(ref FSuggestedSigner, 0);
            SBUtils.__Global.SetLength(ref FSuggestedSigner2, 0);
            SBUtils.__Global.SetLength(ref FSuggestedSignerEmail, 0);

            // A new line shows the sign date and does not allow comments until the assembly's own
            // code sets otherwise.
            FShowSignDate = true;
            FAllowComments = false;
        }

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FAdditionalSignatureInfo);
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FImageDataID);
			SBUtils.__Global.ReleaseString(ref FSignatureProviderId);
			SBUtils.__Global.ReleaseString(ref FSignatureProviderUrl);
			SBUtils.__Global.ReleaseString(ref FSigningInstructions);
			SBUtils.__Global.ReleaseString(ref FSuggestedSigner);
			SBUtils.__Global.ReleaseString(ref FSuggestedSigner2);
			SBUtils.__Global.ReleaseString(ref FSuggestedSignerEmail);

			base.Destroy();
		}

        public string AdditionalSignatureInfo
        {
            get { return FAdditionalSignatureInfo; }
        }

        public bool AllowComments
        {
            get { return FAllowComments; }
        }

        public string ID
        {
            get { return FID; }
        }

        /// <summary>
        /// Every read rebuilds the array from the package, so callers should keep the result
        /// instead of reading repeatedly.
        /// </summary>
        public byte[] ImageData
        {
            get { return GetImageData(); }
        }

        public string SignatureProviderId
        {
            get { return FSignatureProviderId; }
        }

        public string SignatureProviderUrl
        {
            get { return FSignatureProviderUrl; }
        }

        public bool ShowSignDate
        {
            get { return FShowSignDate; }
        }

        public string SigningInstructions
        {
            get { return FSigningInstructions; }
        }

        public string SuggestedSigner
        {
            get { return FSuggestedSigner; }
        }

        public string SuggestedSigner2
        {
            get { return FSuggestedSigner2; }
        }

        public string SuggestedSignerEmail
        {
            get { return FSuggestedSignerEmail; }
        }
    }
}
