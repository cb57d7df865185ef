using System;
using System.IO;
using SBTypes;
using SBUtils;
using SBOfficeXMLCore;

namespace SBOfficePackage
{
	/// <summary>
	/// A part of a package: its URI, storage path and content type; its data stream and its
	/// relationships come from the package on first use.
	/// </summary>
	public class TElOfficePackagePart : TSBDisposableBase
	{
		protected internal TElOfficePackage FPackage;
		protected internal string FPath;
		protected internal string FURI;
		protected internal string FContentType;
		protected internal int FPieceCount;
		protected internal TElOfficeOpenXMLRelationships FRelationships;

		public TElOfficePackagePart(TElOfficePackage Package, string Path, string URI, string ContentType, int PieceCount) : base()
		{
			FPackage = Package;
			FPath = Path;
			FURI = URI;
			FContentType = ContentType;
			FPieceCount = PieceCount;
			FRelationships = null;
		}

		public override void Destroy()
		{
			object Obj = FRelationships;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FRelationships = null;
			FPackage = null;
			base.Destroy();
		}

		/// <summary>The part's data, read-only.</summary>
		public Stream GetStream()
		{
			return FPackage.GetStream(FPath, true);
		}

		/// <summary>The part's data, writable when ReadOnly is false (the package must be writable).</summary>
		public Stream GetStream(bool ReadOnly)
		{
			return FPackage.GetStream(FPath, ReadOnly);
		}

		public void CloseStream()
		{
			FPackage.CloseStream(FPath);
		}

		public TElOfficePackage Package
		{
			get { return FPackage; }
		}

		public string URI
		{
			get { return FURI; }
		}

		public string ContentType
		{
			get { return FContentType; }
		}

		/// <summary>Read from the part's relationships stream on first use.</summary>
		public TElOfficeOpenXMLRelationships Relationships
		{
			get
			{
				if (FRelationships == null)
				{
					FRelationships = new TElOfficeOpenXMLRelationships();
					FPackage.ReadRelationships(FPath, FRelationships);
				}
				return FRelationships;
			}
		}
	}
}
