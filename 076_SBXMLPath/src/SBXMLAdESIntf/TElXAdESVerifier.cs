/*
 * Reads the XAdES qualifying properties of an already parsed XML signature, exposes them for
 * inspection, verifies their embedded timestamps, and can add further unsigned timestamps or a
 * countersignature. Load must run first. It stores the signature's elements in fields shared with
 * the processor base, derives the XAdES form and the Included bitmask, copies matching
 * certificates from the caller's storage, and flattens every timestamp list into lists of TSP info
 * objects. CheckTimestamp takes one of those info objects and finds the XML timestamp it came
 * from. It then binds that timestamp's URIs to document nodes or references and verifies it in the
 * way its XAdES version requires.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SBXMLAdES;
using SBXMLCore;
using SBCryptoProv;
#pragma warning disable 436
using SBXMLDefs;
using SBXMLSec;
using SBXMLSig;
using SBCustomCertStorage;
using SBTSPClient;

namespace SBXMLAdESIntf
{

	[ToolboxItem(true)]
	public class TElXAdESVerifier : TElXAdESProcessor
	{
		/// <summary>
		/// Set once cleanup has run, so a second Dispose call returns at once.
		/// </summary>
		private bool FDisposed;
		/// <summary>
		/// Storage supplied by the caller and read by Load. Dispose does not free it.
		/// </summary>
		protected TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Taken from the SigningCertificate property by Load; it stays null until Load gets that
		/// far.
		/// </summary>
		protected TElXMLCertIDList FCertIDs;
		/// <summary>
		/// Signature timestamp that Load matched to the SignatureValue element. It points at an
		/// entry of FSignatureTSPInfos, so it is never disposed on its own.
		/// </summary>
		protected TElClientTSPInfo FTSPInfo;
		/// <summary>
		/// Each of these six lists holds one entry per timestamp info, not per XML timestamp: a
		/// generic timestamp with several infos adds several entries. The verifier disposes every
		/// entry in ClearTSPInfos.
		/// </summary>
		protected ArrayList FIndividualDataObjectsTSPInfos;
		protected ArrayList FAllDataObjectsTSPInfos;
		protected ArrayList FSignatureTSPInfos;
		protected ArrayList FRefsOnlyTSPInfos;
		protected ArrayList FSigAndRefsTSPInfos;
		protected ArrayList FArchiveTSPInfos;

		/// <summary>
		/// FTSPInfo is cleared first because it refers to an object that is disposed below. Load
		/// calls this before refilling the lists, so infos from an earlier Load never remain.
		/// </summary>
		protected void ClearTSPInfos()
		{
			FTSPInfo = null;
			for (int i = 0; i < FIndividualDataObjectsTSPInfos.Count; i++)
				(FIndividualDataObjectsTSPInfos[i] as TElClientTSPInfo).Dispose();
			FIndividualDataObjectsTSPInfos.Clear();
			for (int i = 0; i < FAllDataObjectsTSPInfos.Count; i++)
				(FAllDataObjectsTSPInfos[i] as TElClientTSPInfo).Dispose();
			FAllDataObjectsTSPInfos.Clear();
			for (int i = 0; i < FSignatureTSPInfos.Count; i++)
				(FSignatureTSPInfos[i] as TElClientTSPInfo).Dispose();
			FSignatureTSPInfos.Clear();
			for (int i = 0; i < FRefsOnlyTSPInfos.Count; i++)
				(FRefsOnlyTSPInfos[i] as TElClientTSPInfo).Dispose();
			FRefsOnlyTSPInfos.Clear();
			for (int i = 0; i < FSigAndRefsTSPInfos.Count; i++)
				(FSigAndRefsTSPInfos[i] as TElClientTSPInfo).Dispose();
			FSigAndRefsTSPInfos.Clear();
			for (int i = 0; i < FArchiveTSPInfos.Count; i++)
				(FArchiveTSPInfos[i] as TElClientTSPInfo).Dispose();
			FArchiveTSPInfos.Clear();
		}

		/// <summary>
		/// Returns 0 before Load has assigned FCertIDs, so callers can read the count at any time.
		/// </summary>
		protected int GetCertIDCount()
		{
			if (FCertIDs != null)
				return FCertIDs.Count;
			else
				return 0;
		}

		/// <summary>
		/// Only the reference is kept. The new storage takes effect at the next Load, which is
		/// where certificates are matched against it.
		/// </summary>
		protected void SetCertStorage(TElCustomCertStorage Value)
		{
			if ((object)FCertStorage != (object)Value)
				FCertStorage = Value;
		}

		/// <summary>
		/// Counts flattened infos, so the number can exceed the number of timestamp elements in the
		/// XML.
		/// </summary>
		protected int GetIndividualDataObjectsTimestampCount()
		{
			return FIndividualDataObjectsTSPInfos.Count;
		}

		protected int GetAllDataObjectsTimestampCount()
		{
			return FAllDataObjectsTSPInfos.Count;
		}

		protected int GetSignatureTimestampCount()
		{
			return FSignatureTSPInfos.Count;
		}

		protected int GetRefsOnlyTimestampCount()
		{
			return FRefsOnlyTSPInfos.Count;
		}

		protected int GetSigAndRefsTimestampCount()
		{
			return FSigAndRefsTSPInfos.Count;
		}

		protected int GetArchiveTimestampCount()
		{
			return FArchiveTSPInfos.Count;
		}

		/// <summary>
		/// Throws EElXMLAdESError when FCertIDs is still null, as well as for an index outside
		/// 0..Count-1.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElXMLCertID GetCertID(int Index)
		{
			if (FCertIDs != null && Index >= 0 && Index < FCertIDs.Count)
				return FCertIDs[Index];
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// Index counts flattened infos, as in the other five getters below; out-of-range values
		/// raise EElXMLAdESError instead of an ArrayList exception.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElClientTSPInfo GetIndividualDataObjectsTimestamp(int Index)
		{
			if (Index >= 0 && Index < FIndividualDataObjectsTSPInfos.Count)
				return FIndividualDataObjectsTSPInfos[Index] as TElClientTSPInfo;
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElClientTSPInfo GetAllDataObjectsTimestamp(int Index)
		{
			if (Index >= 0 && Index < FAllDataObjectsTSPInfos.Count)
				return FAllDataObjectsTSPInfos[Index] as TElClientTSPInfo;
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElClientTSPInfo GetSignatureTimestamp(int Index)
		{
			if (Index >= 0 && Index < FSignatureTSPInfos.Count)
				return FSignatureTSPInfos[Index] as TElClientTSPInfo;
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElClientTSPInfo GetRefsOnlyTimestamp(int Index)
		{
			if (Index >= 0 && Index < FRefsOnlyTSPInfos.Count)
				return FRefsOnlyTSPInfos[Index] as TElClientTSPInfo;
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElClientTSPInfo GetSigAndRefsTimestamp(int Index)
		{
			if (Index >= 0 && Index < FSigAndRefsTSPInfos.Count)
				return FSigAndRefsTSPInfos[Index] as TElClientTSPInfo;
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElClientTSPInfo GetArchiveTimestamp(int Index)
		{
			if (Index >= 0 && Index < FArchiveTSPInfos.Count)
				return FArchiveTSPInfos[Index] as TElClientTSPInfo;
			throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// FDisposed is set inside the try, so base.Dispose in the finally still runs if cleanup
		/// throws. ClearTSPInfos must come before the lists are freed because it iterates over
		/// them.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (FDisposed)
				return;
			try
			{
				if (Disposing)
				{
					// These element and property fields are only set to null here; the signing
					// certificate storage and the six lists are freed.
					FCertIDs = null;
					FPolicyId = null;
					FProductionPlace = null;
					FSignerRole = null;
					FQualifyingProperties = null;
					FQualifyingPropertiesReferences = null;
					// FreeAndNil takes an object by ref, so each field is routed through a
					// temporary and the now-null result is written back.
					object obj = FSigningCertificates;
					SBUtils.__Global.FreeAndNil(ref obj);
					FSigningCertificates = obj as TElCustomCertStorage;
					ClearTSPInfos();
					obj = FIndividualDataObjectsTSPInfos;
					SBUtils.__Global.FreeAndNil(ref obj);
					FIndividualDataObjectsTSPInfos = obj as ArrayList;
					obj = FAllDataObjectsTSPInfos;
					SBUtils.__Global.FreeAndNil(ref obj);
					FAllDataObjectsTSPInfos = obj as ArrayList;
					obj = FSignatureTSPInfos;
					SBUtils.__Global.FreeAndNil(ref obj);
					FSignatureTSPInfos = obj as ArrayList;
					obj = FRefsOnlyTSPInfos;
					SBUtils.__Global.FreeAndNil(ref obj);
					FRefsOnlyTSPInfos = obj as ArrayList;
					obj = FSigAndRefsTSPInfos;
					SBUtils.__Global.FreeAndNil(ref obj);
					FSigAndRefsTSPInfos = obj as ArrayList;
					obj = FArchiveTSPInfos;
					SBUtils.__Global.FreeAndNil(ref obj);
					FArchiveTSPInfos = obj as ArrayList;
				}
				FDisposed = true;
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// Every list must exist before Load or Dispose, because ClearTSPInfos iterates over all of
		/// them without null checks.
		/// </summary>
		public TElXAdESVerifier(Component AOwner)
		{
			FSigningCertificates = new TElMemoryCertStorage((Component)null);
			FIndividualDataObjectsTSPInfos = new ArrayList();
			FAllDataObjectsTSPInfos = new ArrayList();
			FSignatureTSPInfos = new ArrayList();
			FRefsOnlyTSPInfos = new ArrayList();
			FSigAndRefsTSPInfos = new ArrayList();
			FArchiveTSPInfos = new ArrayList();
		}

		public TElXAdESVerifier() : this((Component)null)
		{
		}

		/// <summary>
		/// SignatureValue must not be null, since its Id is read before any check. When QProp is
		/// null, the method returns after storing the elements, with the TSP lists and the signing
		/// certificates left empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Load(TElXMLQualifyingProperties QProp, TElXMLQualifyingPropertiesReferenceList QPropRefList, TElXMLDOMElement SignedInfo, TElXMLDOMElement SignatureValue, TElXMLDOMElement KeyInfo, TElXMLReferenceList AReferences)
		{
			ClearTSPInfos();
			FQualifyingProperties = QProp;
			FQualifyingPropertiesReferences = QPropRefList;
			FSignedInfoElement = SignedInfo;
			FSignatureValueElement = SignatureValue;
			FKeyInfoElement = KeyInfo;
			FReferences = AReferences;
			// Used near the end to pick the signature timestamp that covers this SignatureValue.
			string signatureValueId = SignatureValue["Id"];
			FSigningCertificates.Clear();
			FSigningCertificates.CryptoProviderManager = FCryptoProviderManager;
			if (FQualifyingProperties == null)
				return;

			FXAdESVersion = FQualifyingProperties.XAdESVersion;
			TElXMLSignedSignatureProperties signedSignatureProperties = FQualifyingProperties.SignedProperties.SignedSignatureProperties;
			FProductionPlace = signedSignatureProperties.SignatureProductionPlace;
			FSignerRole = signedSignatureProperties.SignerRole;
			// With no unsigned signature properties the form is 1 for version 1 and 3 otherwise;
			// when they exist, their own form is used. Example: version 2, no unsigned properties
			// and no policy gives 3, which the next check lowers to 2.
			if (FQualifyingProperties.UnsignedProperties.IsEmpty() || FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.IsEmpty())
			{
				if (FQualifyingProperties.XAdESVersion == 1)
					FXAdESForm = 1;
				else
					FXAdESForm = 3;
			}
			else
				FXAdESForm = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm;
			if (FXAdESForm == 3 && signedSignatureProperties.SignaturePolicyIdentifier.IsEmpty())
				FXAdESForm = 2;

			// Bit 1 marks a signer role and bit 2 a production place, so a signature with both
			// yields 3.
			FIncluded = 0;
			if (!FSignerRole.IsEmpty())
				FIncluded++;
			if (!signedSignatureProperties.SignatureProductionPlace.IsEmpty())
				FIncluded += 2;

			// An implied policy leaves PolicyId null, the same as having no explicit policy
			// identifier.
			if (signedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyImplied)
				FPolicyId = null;
			else
				FPolicyId = signedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyId;

			// If the signed time cannot be read, DateTime.MinValue stands for "no signing time"
			// instead of letting Load fail.
			try
			{
				FSigningTime = signedSignatureProperties.SignedTimeUTC;
			}
			catch
			{
				FSigningTime = DateTime.MinValue;
			}

			// Only certificates from CertStorage that HasCertificate matches to a cert ID (a
			// non-negative result) are copied into SigningCertificates. Without a CertStorage,
			// SigningCertificates stays empty.
			FCertIDs = signedSignatureProperties.SigningCertificate;
			if ((object)FCertStorage != null)
			{
				for (int i = 0; i < FCertStorage.Count; i++)
				{
					if (FCertIDs.HasCertificate(FCertStorage.get_Certificates(i)) >= 0)
						FSigningCertificates.Add(FCertStorage.get_Certificates(i), true);
				}
			}

			// Each call appends the flattened infos of one XML list to the matching field list.
			// Indexes in CheckTimestamp depend on this one-to-one pairing.
			LoadTSPInfos(FIndividualDataObjectsTSPInfos, FQualifyingProperties.SignedProperties.SignedDataObjectProperties.IndividualDataObjectsTimestamps);
			LoadTSPInfos(FAllDataObjectsTSPInfos, FQualifyingProperties.SignedProperties.SignedDataObjectProperties.AllDataObjectsTimestamps);
			LoadTSPInfos(FSignatureTSPInfos, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps);
			LoadTSPInfos(FRefsOnlyTSPInfos, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.RefsOnlyTimestamps);
			LoadTSPInfos(FSigAndRefsTSPInfos, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SigAndRefsTimestamps);
			LoadTSPInfos(FArchiveTSPInfos, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.ArchiveTimestamps);

			// Finds the signature timestamp that covers SignatureValue. Versions 1 and 2 compare
			// each covered URI's local id with signatureValueId. Version 3 takes the first
			// timestamp with no Includes. The inner break leaves only the inner loop; the outer
			// condition found < 0 stops the scan.
			TElXMLCustomTimestampList signatureTimestamps = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps;
			int found = -1;
			switch (FXAdESVersion)
			{
				case 1:
					for (int i = 0; i < signatureTimestamps.Count && found < 0; i++)
					{
						TElXMLTimestamp timestamp = signatureTimestamps[i] as TElXMLTimestamp;
						for (int j = 0; j < timestamp.HashDataInfos.Count; j++)
						{
							try
							{
								// A URI whose id cannot be extracted throws. The empty catch skips
								// that entry and keeps searching.
								if (SBXMLSec.__Global.ExtractIdFromLocalURI(timestamp.HashDataInfos[j].URI) == signatureValueId)
								{
									found = i;
									break;
								}
							}
							catch
							{
							}
						}
					}
					break;
				case 2:
					for (int i = 0; i < signatureTimestamps.Count && found < 0; i++)
					{
						TElXMLTimestamp_v1_2_2 timestamp = signatureTimestamps[i] as TElXMLTimestamp_v1_2_2;
						for (int j = 0; j < timestamp.Includes.Count; j++)
						{
							try
							{
								if (SBXMLSec.__Global.ExtractIdFromLocalURI(timestamp.Includes[j].URI) == signatureValueId)
								{
									found = i;
									break;
								}
							}
							catch
							{
							}
						}
					}
					break;
				case 3:
					for (int i = 0; i < signatureTimestamps.Count && found < 0; i++)
					{
						if ((signatureTimestamps[i] as TElXMLGenericTimestamp).Includes.Count == 0)
							found = i;
					}
					break;
			}
			// found is a position in the XML timestamp list and is used directly as a position in
			// FSignatureTSPInfos. When nothing matched, Timestamp stays null.
			if (found >= 0)
				FTSPInfo = FSignatureTSPInfos[found] as TElClientTSPInfo;
		}

		/// <summary>
		/// Only a TElXMLSigner can countersign, and Load must have found qualifying properties
		/// backed by an XML element.
		/// </summary>
		public override void AddCounterSignature(TElXMLProcessor Signer, TElXMLCustomFormatter Formatter)
		{
			if (!(Signer is TElXMLSigner))
				throw new EElXMLAdESError("Signer processor expected.");
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
				throw new EElXMLAdESError("QualifyingProperties not loaded.");
			base.AddCounterSignature(Signer, Formatter);
		}

		/// <summary>
		/// The type code passed on is the same one CheckTimestamp uses for this list: 1 signature,
		/// 2 refs-only, 3 sig-and-refs, 7 archive.
		/// </summary>
		public override int AddSignatureTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
				throw new EElXMLAdESError("QualifyingProperties not loaded.");
			return AddUnsignedPropertiesTimestamp(ATSPClient, 1, Formatter);
		}

		public override int AddRefsOnlyTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
				throw new EElXMLAdESError("QualifyingProperties not loaded.");
			return AddUnsignedPropertiesTimestamp(ATSPClient, 2, Formatter);
		}

		public override int AddSigAndRefsTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
				throw new EElXMLAdESError("QualifyingProperties not loaded.");
			return AddUnsignedPropertiesTimestamp(ATSPClient, 3, Formatter);
		}

		public override int AddArchiveTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter)
		{
			if (FQualifyingProperties == null || FQualifyingProperties.XMLElement == null)
				throw new EElXMLAdESError("QualifyingProperties not loaded.");
			return AddUnsignedPropertiesTimestamp(ATSPClient, 7, Formatter);
		}

		/// <summary>
		/// Info is matched by reference, not by content, so only objects returned by this
		/// verifier's getters are found. Returns false when Info is in no list, when the document
		/// has no root, or when the timestamp class does not fit FXAdESVersion. The lists are
		/// searched in a fixed order and the first hit wins.
		/// </summary>
		public bool CheckTimestamp(TElClientTSPInfo Info)
		{
			bool result = false;
			int index = -1;
			TElXMLCustomTimestampList timestamps = null;
			int timestampType = 0;
			TElXMLNodeSet unsignedObjects = null;

			for (int i = 0; i < FIndividualDataObjectsTSPInfos.Count; i++)
			{
				if (ReferenceEquals(FIndividualDataObjectsTSPInfos[i] as TElClientTSPInfo, Info))
				{
					timestamps = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.IndividualDataObjectsTimestamps;
					timestampType = 16;
					index = i;
					break;
				}
			}
			if (index < 0)
			{
				for (int i = 0; i < FAllDataObjectsTSPInfos.Count; i++)
				{
					if (ReferenceEquals(FAllDataObjectsTSPInfos[i] as TElClientTSPInfo, Info))
					{
						timestamps = FQualifyingProperties.SignedProperties.SignedDataObjectProperties.AllDataObjectsTimestamps;
						timestampType = 8;
						index = i;
						break;
					}
				}
			}
			if (index < 0)
			{
				for (int i = 0; i < FSignatureTSPInfos.Count; i++)
				{
					if (ReferenceEquals(FSignatureTSPInfos[i] as TElClientTSPInfo, Info))
					{
						timestamps = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SignatureTimestamps;
						timestampType = 1;
						index = i;
						break;
					}
				}
			}
			if (index < 0)
			{
				for (int i = 0; i < FRefsOnlyTSPInfos.Count; i++)
				{
					if (ReferenceEquals(FRefsOnlyTSPInfos[i] as TElClientTSPInfo, Info))
					{
						timestamps = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.RefsOnlyTimestamps;
						timestampType = 2;
						index = i;
						break;
					}
				}
			}
			if (index < 0)
			{
				for (int i = 0; i < FSigAndRefsTSPInfos.Count; i++)
				{
					if (ReferenceEquals(FSigAndRefsTSPInfos[i] as TElClientTSPInfo, Info))
					{
						timestamps = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SigAndRefsTimestamps;
						timestampType = 3;
						index = i;
						break;
					}
				}
			}
			if (index < 0)
			{
				for (int i = 0; i < FArchiveTSPInfos.Count; i++)
				{
					if (ReferenceEquals(FArchiveTSPInfos[i] as TElClientTSPInfo, Info))
					{
						timestamps = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.ArchiveTimestamps;
						timestampType = 7;
						index = i;
						break;
					}
				}
			}
			if (index < 0)
				return result;

			// Converts the flattened index back into an XML timestamp. Generic lists subtract each
			// timestamp's info count until the index falls inside one. Example: counts 2 and 3
			// with index 3 go to the second timestamp. Other lists have one info per timestamp, so
			// the index maps directly.
			TElXMLCustomTimestamp timestamp;
			if (timestamps is TElXMLGenericTimestampList)
			{
				TElXMLGenericTimestampList genericTimestamps = timestamps as TElXMLGenericTimestampList;
				int i = 0;
				while (genericTimestamps[i].TimestampInfoCount <= index)
				{
					index -= genericTimestamps[i].TimestampInfoCount;
					i++;
				}
				timestamp = genericTimestamps[i];
			}
			else
				timestamp = timestamps[index];

			// Id-based URIs in the timestamp are resolved against the whole document, not only the
			// qualifying properties.
			TElXMLDOMElement root = FQualifyingProperties.XMLElement.OwnerDocument.DocumentElement;
			if (root == null)
				return result;

			string id;
			switch (FXAdESVersion)
			{
				// Binds each HashDataInfo to its element before checking. Entries whose URI cannot
				// be parsed or resolved are skipped and left unbound for CheckTimestamp to judge.
				case 1:
				{
					if (!(timestamp is TElXMLTimestamp))
						return result;
					TElXMLTimestamp timestampV1 = timestamp as TElXMLTimestamp;
					for (int i = 0; i < timestampV1.HashDataInfos.Count; i++)
					{
						try
						{
							id = SBXMLSec.__Global.ExtractIdFromLocalURI(timestampV1.HashDataInfos[i].URI);
							if (id != "")
								timestampV1.HashDataInfos[i].URINode = SBXMLSec.__Global.FindElementById(root, id);
						}
						catch
						{
						}
					}
					result = timestampV1.CheckTimestamp(Info, FCryptoProviderManager, (TElCustomCryptoProvider)null);
					break;
				}
				// Same binding as version 1, but over Includes.
				case 2:
				{
					if (!(timestamp is TElXMLTimestamp_v1_2_2))
						return result;
					TElXMLTimestamp_v1_2_2 timestampV122 = timestamp as TElXMLTimestamp_v1_2_2;
					for (int i = 0; i < timestampV122.Includes.Count; i++)
					{
						try
						{
							id = SBXMLSec.__Global.ExtractIdFromLocalURI(timestampV122.Includes[i].URI);
							if (id != "")
								timestampV122.Includes[i].URINode = SBXMLSec.__Global.FindElementById(root, id);
						}
						catch
						{
						}
					}
					result = timestampV122.CheckTimestamp(Info, FCryptoProviderManager, (TElCustomCryptoProvider)null);
					break;
				}
				// For an include marked as referenced data, a signature Reference with the same ID
				// is tried first. A direct element lookup is the fallback when the include is not
				// referenced data or no Reference matched.
				case 3:
				{
					if (!(timestamp is TElXMLGenericTimestamp))
						return result;
					TElXMLGenericTimestamp genericTimestamp = timestamp as TElXMLGenericTimestamp;
					for (int i = 0; i < genericTimestamp.Includes.Count; i++)
					{
						try
						{
							id = SBXMLSec.__Global.ExtractIdFromLocalURI(genericTimestamp.Includes[i].URI);
							if (id != "")
							{
								if (genericTimestamp.Includes[i].ReferencedData)
								{
									for (int j = 0; j < FReferences.Count; j++)
									{
										if (FReferences.get_ReferenceDefault(j).ID == id)
										{
											genericTimestamp.Includes[i].URIReference = FReferences.get_ReferenceDefault(j);
											break;
										}
									}
								}
								if (!genericTimestamp.Includes[i].ReferencedData || genericTimestamp.Includes[i].URIReference == null)
									genericTimestamp.Includes[i].URINode = SBXMLSec.__Global.FindElementById(root, id);
							}
						}
						catch
						{
						}
					}

					// Explicit Includes let the timestamp check itself. Otherwise the covered data
					// is fed in here in order: signature References for archive (7) and all-data
					// (8) timestamps, then unsigned objects for every type except 16 and 8.
					if (genericTimestamp.Includes.Count > 0)
						result = genericTimestamp.CheckTimestamp(Info, FCryptoProviderManager, (TElCustomCryptoProvider)null);
					else
					{
						genericTimestamp.CryptoProviderManager = FCryptoProviderManager;
						// Fetched before the try so the finally always frees it; for types 16 and
						// 8 it stays null.
						if (timestampType != 16 && timestampType != 8)
							unsignedObjects = GetUnsignedObjectsForTimestamping(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, genericTimestamp, timestampType);
						try
						{
							genericTimestamp.StartTimestampCheck(Info);
							if (timestampType == 7 || timestampType == 8)
							{
								for (int i = 0; i < FReferences.Count; i++)
								{
									var reference = FReferences.get_ReferenceDefault(i);
									// For all-data timestamps, the Reference that points at
									// SignedProperties is left out. It is found by its resolved
									// node, or, when the node is unresolved, by looking up its
									// local id in the document.
									if (timestampType == 8)
									{
										if ((object)reference.URINode == (object)FQualifyingProperties.SignedProperties.XMLElement)
											continue;
										if (reference.URINode == null)
										{
											try
											{
												id = SBXMLSec.__Global.ExtractIdFromLocalURI(reference.URI);
												if (id != "" && (object)SBXMLSec.__Global.FindElementById(root, id) == (object)FQualifyingProperties.SignedProperties.XMLElement)
													continue;
											}
											catch
											{
											}
										}
									}

									// Raw URIData takes priority over URINode. A Reference with
									// neither throws, and the exception leaves CheckTimestamp
									// after the finally frees unsignedObjects.
									byte[] uriData = reference.URIData;
									byte[] data;
									if (uriData != null && uriData.Length > 0)
										data = reference.TransformChain.TransformData(reference.URIData);
									else if (reference.URINode != null)
										data = reference.TransformChain.TransformData(reference.URINode);
									else
										throw new EElXMLAdESError("Reference require context.");
									genericTimestamp.AddTimestampData(data);
								}
							}
							if (timestampType != 16 && timestampType != 8)
							{
								for (int i = 0; i < unsignedObjects.Count; i++)
									genericTimestamp.AddTimestampData(unsignedObjects[i]);
							}
							// The result comes only after all data has been added between
							// StartTimestampCheck and this call.
							result = genericTimestamp.FinishTimestampCheck();
						}
						finally
						{
							object obj = unsignedObjects;
							SBUtils.__Global.FreeAndNil(ref obj);
							unsignedObjects = obj as TElXMLNodeSet;
						}
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Bitmask computed in Load: 1 for signer role, 2 for production place.
		/// </summary>
		public int Included
		{
			get { return FIncluded; }
		}

		/// <summary>
		/// IndexerName exposes this indexer as CertIDs to languages that use named indexed
		/// properties.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElXMLCertID this[int Index]
		{
			get { return GetCertID(Index); }
		}

		public int CertIDCount
		{
			get { return GetCertIDCount(); }
		}

		public TElXMLSignaturePolicyId PolicyId
		{
			get { return FPolicyId; }
		}

		public TElXMLSignatureProductionPlace ProductionPlace
		{
			get { return FProductionPlace; }
		}

		public TElXMLSignerRole SignerRole
		{
			get { return FSignerRole; }
		}

		public DateTime SigningTime
		{
			get { return FSigningTime; }
		}

		/// <summary>
		/// Owned by the verifier and freed in Dispose. Each Load clears and refills it.
		/// </summary>
		public TElCustomCertStorage SigningCertificates
		{
			get { return FSigningCertificates; }
		}

		/// <summary>
		/// Null when Load found no signature timestamp covering SignatureValue.
		/// </summary>
		public TElClientTSPInfo Timestamp
		{
			get { return FTSPInfo; }
		}

		public int IndividualDataObjectsTimestampCount
		{
			get { return GetIndividualDataObjectsTimestampCount(); }
		}

		public TElClientTSPInfo get_IndividualDataObjectsTimestamps(int Index)
		{
			return GetIndividualDataObjectsTimestamp(Index);
		}

		public int AllDataObjectsTimestampCount
		{
			get { return GetAllDataObjectsTimestampCount(); }
		}

		public TElClientTSPInfo get_AllDataObjectsTimestamps(int Index)
		{
			return GetAllDataObjectsTimestamp(Index);
		}

		public int SignatureTimestampCount
		{
			get { return GetSignatureTimestampCount(); }
		}

		public TElClientTSPInfo get_SignatureTimestamps(int Index)
		{
			return GetSignatureTimestamp(Index);
		}

		public int RefsOnlyTimestampCount
		{
			get { return GetRefsOnlyTimestampCount(); }
		}

		public TElClientTSPInfo get_RefsOnlyTimestamps(int Index)
		{
			return GetRefsOnlyTimestamp(Index);
		}

		public int SigAndRefsTimestampCount
		{
			get { return GetSigAndRefsTimestampCount(); }
		}

		public TElClientTSPInfo get_SigAndRefsTimestamps(int Index)
		{
			return GetSigAndRefsTimestamp(Index);
		}

		public int ArchiveTimestampCount
		{
			get { return GetArchiveTimestampCount(); }
		}

		public TElClientTSPInfo get_ArchiveTimestamps(int Index)
		{
			return GetArchiveTimestamp(Index);
		}

		public TElXMLQualifyingProperties QualifyingProperties
		{
			get { return FQualifyingProperties; }
		}

		public TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences
		{
			get { return FQualifyingPropertiesReferences; }
		}

		public short XAdESForm
		{
			get { return FXAdESForm; }
		}

		public short XAdESVersion
		{
			get { return FXAdESVersion; }
		}

		/// <summary>
		/// Assignment only stores the reference; call Load again to rebuild SigningCertificates
		/// from it.
		/// </summary>
		public TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { SetCertStorage(value); }
		}

		/// <summary>
		/// Generic lists add every info of each timestamp, and other lists add one info per
		/// timestamp. The order of entries must match the index walk in CheckTimestamp.
		/// </summary>
		private void LoadTSPInfos(ArrayList TSPInfos, TElXMLCustomTimestampList Timestamps)
		{
			for (int i = 0; i < Timestamps.Count; i++)
			{
				if (Timestamps is TElXMLGenericTimestampList)
				{
					TElXMLGenericTimestampList genericTimestamps = Timestamps as TElXMLGenericTimestampList;
					for (int j = 0; j < genericTimestamps[i].TimestampInfoCount; j++)
						TSPInfos.Add(genericTimestamps[i].GetTimestampInfo(j));
				}
				else
					TSPInfos.Add(Timestamps[i].GetTimestampInfo());
			}
		}
	}
}
