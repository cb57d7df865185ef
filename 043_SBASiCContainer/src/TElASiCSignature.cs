using System.Collections;
using SBUtils;
#pragma warning disable 1591
namespace SBASiCContainer
{
	/// <summary>
	/// One signature file of an ASiC container (META-INF/signature*.p7s, signatures*.xml or
	/// timestamp.tst): its CAdES signers or XAdES signatures, the manifest it signs (ASiC-E with
	/// CAdES) and what verification found.
	/// </summary>
	public class TElASiCSignature : TSBDisposableBase
	{
		protected internal TSBASiCSignatureType FSignatureType;
		protected internal TElASiCManifest FManifest;
		protected internal string FFileName;
		protected internal byte[] FContents;
		protected internal ArrayList FCAdESSignatures;
		protected internal ArrayList FXAdESSignatures;
		protected internal TSBASiCSignatureValidity FValidity;

		public TElASiCSignature() : base()
		{
			FSignatureType = TSBASiCSignatureType.astUnknown;
			FManifest = null;
			FFileName = "";
			FContents = SBUtils.__Global.EmptyArray();
			FCAdESSignatures = new ArrayList();
			FXAdESSignatures = new ArrayList();
			FValidity = TSBASiCSignatureValidity.asvUnknown;
		}

		public TElASiCSignature(TSBASiCSignatureType SignatureType) : this()
		{
			FSignatureType = SignatureType;
		}

		public override void Destroy()
		{
			foreach (TSBDisposableBase Entry in FCAdESSignatures)
				Entry.Free();
			foreach (TSBDisposableBase Entry in FXAdESSignatures)
				Entry.Free();
			FCAdESSignatures.Clear();
			FXAdESSignatures.Clear();
			base.Destroy();
		}

		public int AddCAdESSignature()
		{
			return FCAdESSignatures.Add(new TElASiCCAdESSignatureEntry());
		}

		public int AddXAdESSignature()
		{
			return FXAdESSignatures.Add(new TElASiCXAdESSignatureEntry());
		}

		public TElASiCCAdESSignatureEntry get_CAdESSignatures(int Index)
		{
			return FCAdESSignatures[Index] as TElASiCCAdESSignatureEntry;
		}

		public TElASiCXAdESSignatureEntry get_XAdESSignatures(int Index)
		{
			return FXAdESSignatures[Index] as TElASiCXAdESSignatureEntry;
		}

		public int CAdESSignatureCount
		{
			get { return FCAdESSignatures.Count; }
		}

		public int XAdESSignatureCount
		{
			get { return FXAdESSignatures.Count; }
		}

		public TSBASiCSignatureType SignatureType
		{
			get { return FSignatureType; }
		}

		public TElASiCManifest Manifest
		{
			get { return FManifest; }
		}

		public string FileName
		{
			get { return FFileName; }
		}

		public byte[] Contents
		{
			get { return FContents; }
		}

		public TSBASiCSignatureValidity Validity
		{
			get { return FValidity; }
		}
	}
}
