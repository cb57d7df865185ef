namespace SBPDF {
	/// <summary>
	/// Raised before a signature is applied, with the signature object being processed.
	/// </summary>
	public delegate void TSBPDFBeforeSignEvent(System.Object Sender, TElPDFSignature Signature);
}

namespace SBPDF
{
	using System;
	using System.Collections;
	using SBUtils;
	using SBStringList;
	using SBPDFCore;

	/// <summary>
	/// A signature of the document: one already in the file, or one added by AddSignature and
	/// made when the document is closed. It carries the signer's details, its kind (approval or
	/// certification), the field locks, the appearance (WidgetProps) and the security handler that
	/// computes and checks the signature value over its byte ranges.
	/// </summary>
	public class TElPDFSignature : TSBDisposableBase
	{
		internal TElPDFDocument FOwner;
		internal TElPDFSignatureWidgetProps FWidgetProps;
		internal TElPDFSecurityHandler FHandler;
		internal int FSignatureType = TSBPDFSignatureType.spApprovalSignature;
		internal string FAuthorName = "", FReason = "", FLocation = "", FContactInfo = "";
		internal DateTime FSigningTime = DateTime.UtcNow;
		internal bool FInvisible;
		internal int FPage;
		internal short FLockAction = 255;
		internal TElStringList FLockFields = new TElStringList();
		internal short FLockAllowedChanges;
		internal short FAllowedChanges;
		internal byte[] FCustomData;
		internal TPDFStringEncoding FCustomDataEncoding = TPDFStringEncoding.seHex;
		internal int FOptions;
		internal bool FCalculated;
		internal TElPDFObject FObject;
		internal string FSignatureName = "";
		internal string FFullSignatureName = "";
		internal bool FEmptyField;
		internal bool FPreserveFieldInfo;
		internal TElPDFObject FExplicitElement;
		internal bool FExplicitElementSignature;
		internal int FExtraSpace = 1024;
		internal int FMDPHashAlgorithm = __Global.dmSHA1;
		internal bool FUseHexEncoding = true;
		internal TElPDFArray FByteRangeObj;
		internal TElPDFString FContentsObj;
		internal ArrayList FByteRanges = new ArrayList();
		internal ArrayList FSigRefEntries = new ArrayList();

		public TElPDFSignature(TElPDFDocument Owner) : base()
		{
			FOwner = Owner;
			FWidgetProps = new TElPDFSignatureWidgetProps(this);
		}

		public override void Destroy()
		{
			object o = FWidgetProps;
			SBUtils.__Global.FreeAndNil(ref o);
			foreach (TElPDFSigRefEntry e in FSigRefEntries)
				e.Dispose();
			FSigRefEntries.Clear();
			base.Destroy();
		}

		public TElPDFSigRefEntry AddEntry()
		{
			TElPDFSigRefEntry Result = new TElPDFSigRefEntry();
			FSigRefEntries.Add(Result);
			return Result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElPDFSigRefEntry get_SigRefEntries(int Index)
		{
			return (TElPDFSigRefEntry)FSigRefEntries[Index];
		}

		/// <summary>
		/// A signed part of the file: Length bytes from Offset.
		/// </summary>
		public void AddByteRange(int Offset, int Length)
		{
			FByteRanges.Add(new int[] { Offset, Length });
		}

		public void ClearByteRanges()
		{
			FByteRanges.Clear();
		}

		public int get_ByteRangeOffsets(int Index) { return ((int[])FByteRanges[Index])[0]; }

		public int get_ByteRangeLengths(int Index) { return ((int[])FByteRanges[Index])[1]; }

		/// <summary>
		/// The hash of the signed byte ranges of the document's data, computed by the handler.
		/// </summary>
		internal byte[] CalculateHash()
		{
			FHandler.BeginHashCalculation();
			foreach (int[] r in FByteRanges)
				FOwner.HashStreamRange(FHandler, r[0], r[1]);
			return FHandler.EndHashCalculation();
		}

		/// <summary>
		/// Checks the signature value over the signed byte ranges with the signature's handler.
		/// The document must be open; a signature without a handler or byte ranges is not valid.
		/// </summary>
		public bool Validate()
		{
			if (FHandler == null || FByteRanges.Count == 0 || FOwner == null || FOwner.FStream == null)
				return false;
			FHandler.InitializeVerifying(FOwner.FPDFFile);
			byte[] Hash = CalculateHash();
			return FHandler.ValidateHash(Hash, 0, Hash.Length);
		}

		public TElPDFSignatureWidgetProps WidgetProps { get { return FWidgetProps; } }

		public TElPDFSecurityHandler Handler
		{
			get { return FHandler; }
			set
			{
				FHandler = value;
				if (value != null)
					value.FDocument = FOwner;
			}
		}

		public int SignatureType { get { return FSignatureType; } set { FSignatureType = value; } }
		public string AuthorName { get { return FAuthorName; } set { FAuthorName = value; } }
		public string Reason { get { return FReason; } set { FReason = value; } }
		public string Location { get { return FLocation; } set { FLocation = value; } }
		public string ContactInfo { get { return FContactInfo; } set { FContactInfo = value; } }
		public DateTime SigningTime { get { return FSigningTime; } set { FSigningTime = value; } }
		public bool Invisible { get { return FInvisible; } set { FInvisible = value; } }
		public int Page { get { return FPage; } set { FPage = value; } }
		public short LockAction { get { return FLockAction; } set { FLockAction = value; } }
		public TElStringList LockFields { get { return FLockFields; } }
		public short LockAllowedChanges { get { return FLockAllowedChanges; } set { FLockAllowedChanges = value; } }
		public short AllowedChanges { get { return FAllowedChanges; } set { FAllowedChanges = value; } }
		public byte[] CustomData { get { return FCustomData; } set { FCustomData = value; } }
		public TPDFStringEncoding CustomDataEncoding { get { return FCustomDataEncoding; } set { FCustomDataEncoding = value; } }
		public int Options { get { return FOptions; } set { FOptions = value; } }
		public int ExtraSpace { get { return FExtraSpace; } set { FExtraSpace = value; } }
		public string SignatureName { get { return FSignatureName; } set { FSignatureName = value; } }
		public string FullSignatureName { get { return FFullSignatureName; } }
		public bool Calculated { get { return FCalculated; } }
		public TElPDFObject PDFObject { get { return FObject; } }
		public int SigRefEntryCount { get { return FSigRefEntries.Count; } }
		public int ByteRangeCount { get { return FByteRanges.Count; } }
	}
}
