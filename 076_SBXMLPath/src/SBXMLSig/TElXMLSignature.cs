/*
 * Represents an XML-DSig Signature element, or an EBICS AuthSignature, as a tree of SignedInfo,
 * SignatureValue, KeyInfo and Object parts. It also holds XAdES qualifying properties or
 * references to them. LoadFromXML clears the object, checks the root, loads the known children and
 * lifts XAdES elements out of the Object children. SaveToXML writes the children back and builds
 * the SignedInfo reference to SignedProperties through SetSignaturePropertiesReference. Once the
 * properties sit in the document it refreshes that reference's digest, and then inserts SignedInfo
 * as the first child. Child objects are owned here, and Clear and Dispose free them.
 */
using System;
using SBXMLDefs;

namespace SBXMLSig
{
	public class TElXMLSignature : SBXMLCore.TElXMLCustomElement, IDisposable
	{
		protected internal Boolean FDisposed;
		protected internal String FID;
		protected internal SBXMLSec.TElXMLKeyInfo FKeyInfo;
		protected internal TElXMLSignedInfo FSignedInfo;
		protected internal TElXMLSignatureValue FSignatureValue;
		protected internal TElXMLObjectList FObjects;
		/// <summary>
		/// Prefix specification passed to AddPrefixes for the root element and for the temporary
		/// block used when canonicalizing SignedProperties.
		/// </summary>
		protected internal String FSignaturePrefix;
		/// <summary>
		/// 0 for a plain XML-DSig Signature element; 1 when loaded from or saved as an EBICS
		/// AuthSignature element.
		/// </summary>
		protected internal Int16 FSignatureCompliance;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// Locally held XAdES properties; across these and the references below, only one source of
		/// SignedProperties is allowed.
		/// </summary>
		protected internal SBXMLAdES.TElXMLQualifyingProperties FQualifyingProperties;
		protected internal SBXMLAdES.TElXMLQualifyingPropertiesReferenceList FQualifyingPropertiesReferences;

		
		/// <summary>
		/// Lazily created; it receives the crypto provider manager current at creation.
		/// </summary>
		protected internal SBXMLSec.TElXMLKeyInfo GetKeyInfo()
		{
			if (FKeyInfo == null)
			{
				FKeyInfo = new SBXMLSec.TElXMLKeyInfo();
				FKeyInfo.CryptoProviderManager = FCryptoProviderManager;
			}
			return FKeyInfo;
		}

		protected internal TElXMLObjectList GetObjects()
		{
			if (FObjects == null)
				FObjects = new TElXMLObjectList();
			return FObjects;
		}

		/// <summary>
		/// Lazily created with constructor argument 3, so merely reading QualifyingProperties
		/// leaves a non-null object that SaveToXML then treats as present.
		/// </summary>
		protected internal SBXMLAdES.TElXMLQualifyingProperties GetQualifyingProperties()
		{
			if (FQualifyingProperties == null)
				FQualifyingProperties = new SBXMLAdES.TElXMLQualifyingProperties(3);
			return FQualifyingProperties;
		}
		
		/// <summary>
		/// Builds the reference to the SignedProperties element and stores it in SignedInfo's
		/// FSigPropRef, replacing any earlier one; returns early when neither local properties nor
		/// references exist.
		/// </summary>
		protected internal void SetSignaturePropertiesReference(bool CalculateDigest, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			if ((FQualifyingProperties == null) && (FQualifyingPropertiesReferences.Count == 0))
				return;

			int i;
			object Tmp;
			bool found = false;
			// Local properties count as a source when their version is not 1 or their
			// SignedProperties has content. Each reference whose QualifyingProperties has a
			// SignedProperties child is another source. Two sources throw, and so does none.
			if ((FQualifyingProperties != null) && ((FQualifyingProperties.XAdESVersion != 1) || (!(FQualifyingProperties.SignedProperties.IsEmpty()))))
				found = true;
			for (i = 0; i <= FQualifyingPropertiesReferences.Count-1; i++)
			{
				if ((FQualifyingPropertiesReferences[i].QualifyingProperties != null) && 
					(SBXMLSec.__Global.FindChildElementByLocalName(FQualifyingPropertiesReferences[i].QualifyingProperties, "SignedProperties") != null))
				{
					if (found)
						throw new EElXMLSecurityError("SignatureProperties element exist in more than one QualifyingProperties.");
					found = true;
				}
			}
			if (!found)
				throw new EElXMLSecurityError("SignatureProperties element doesn't exist in QualifyingProperties.");
			if ((FQualifyingProperties != null) && (!FQualifyingProperties.IsEmpty()))
			{
				// When no Id is set, a random one such as Signature-12345 is generated and written
				// to the current element if there is one. Unless a Target is already set, it is
				// then used as the Target, e.g. #Signature-12345.
				if ((FID == null) || (FID.Length == 0))
				{
					FID = "Signature-" + SBStrUtils.__Global.IntToStr((int)(SBRandom.__Global.SBRndGenerate(2147483647)));
					if (FXMLElement != null)
						FXMLElement["Id"] = FID;
				}
				if ((FQualifyingProperties.Target == null) || (FQualifyingProperties.Target.Length == 0))
					FQualifyingProperties.Target = "#" + FID;
			}
			
			SBXMLSec.TElXMLReference V = new SBXMLSec.TElXMLReference();
			try {
				// SignedProperties is saved into a temporary document under a block that carries
				// the signature namespace prefixes. It is then canonicalized and kept as UTF-8
				// bytes in URIData, so a digest can be computed before it is part of the final
				// document.
				if ((FQualifyingProperties != null) && ((FQualifyingProperties.XAdESVersion != 1) || (!FQualifyingProperties.SignedProperties.IsEmpty())))
				{
					SBXMLCore.TElXMLDOMDocument Doc = new SBXMLCore.TElXMLDOMDocument();
					SBXMLCore.TElXMLDOMElement Block = Doc.CreateElement(" ");
					SBXMLSec.__Global.AddPrefixes(Block, FSignaturePrefix, "http://www.w3.org/2000/09/xmldsig#");
					try {
					
					String ID = FQualifyingProperties.SignedProperties.ID;
					if (ID == null || (ID.Length == 0))
					{
						// A missing Id is generated the same way, e.g. SignedProperties-678, which
						// gives the URI #SignedProperties-678.
						ID = "SignedProperties-" + SBStrUtils.__Global.IntToStr((int)(SBRandom.__Global.SBRndGenerate(2147483647)));
						FQualifyingProperties.SignedProperties.ID = ID;
					}
					V.RefType = SBXMLAdES.__Global.GetXAdESReferenceType(FQualifyingProperties.XAdESVersion);
					V.URI = "#" + ID;
						
					SBXMLCore.TElXMLDOMElement El = FQualifyingProperties.SignedProperties.SaveToXML(Doc);
					Block.AppendChild(El);
					ID = El.GetOuterXMLCanonical(1);
					V.URIData = SBStrUtils.__Global.StrToUTF8(ID);
					
					} finally {
						Tmp = Block;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						Block = null;
						Tmp = Doc;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						Doc = null;
					}
					
				}
				else
				{
					// The reference type follows the namespace version of the first reference that
					// has QualifyingProperties, and the reference points at the live
					// SignedProperties node rather than copied bytes.
					for (i = 0; i <= FQualifyingPropertiesReferences.Count-1; i++)
					{
						if (FQualifyingPropertiesReferences[i].QualifyingProperties != null)
						{
							V.RefType = SBXMLAdES.__Global.GetXAdESReferenceType(SBXMLAdES.__Global.GetXAdESVersion(FQualifyingPropertiesReferences[i].QualifyingProperties.NamespaceURI));
							V.URINode = SBXMLSec.__Global.FindChildElementByLocalName(FQualifyingPropertiesReferences[i].QualifyingProperties, "SignedProperties");
							String ID = (V.URINode as SBXMLCore.TElXMLDOMElement)["Id"];
							if (ID == null || (ID.Length == 0))
							{
								ID = "SignedProperties-" + SBStrUtils.__Global.IntToStr((int)(SBRandom.__Global.SBRndGenerate(2147483647)));
								(V.URINode as SBXMLCore.TElXMLDOMElement)["Id"] = ID;
							}
							V.URI = "#" + ID;
							break;
						}
					}
				}
				// The digest is optional; SaveToXML passes false and computes it later from the
				// saved node.
				if (CalculateDigest)
					V.UpdateDigestValue(Manager, Prov);
			} catch {
				Tmp = V;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				V = null;
				throw;
			}
			FSignedInfo.FSigPropRef = V;
		}
		
		/// <summary>
		/// Frees every owned child object; FDisposed turns repeated calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try {
					if (Disposing)
					{
						object Tmp = FKeyInfo;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						FKeyInfo = null;
						Tmp = FObjects;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						FObjects = null;
						Tmp = FSignatureValue;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						FSignatureValue = null;
						Tmp = FSignedInfo;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						FSignedInfo = null;
						Tmp = FQualifyingProperties;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						FQualifyingProperties = null;
						Tmp = FQualifyingPropertiesReferences;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						FQualifyingPropertiesReferences = null;
					}
					FDisposed = true;
				} finally {
				}
			}
		}

		/// <summary>
		/// SignedInfo, SignatureValue and the reference list exist from construction on; KeyInfo,
		/// Objects and QualifyingProperties are created lazily.
		/// </summary>
		public TElXMLSignature()
		{
			FSignedInfo = new TElXMLSignedInfo();
			FSignatureValue = new TElXMLSignatureValue();
			FQualifyingPropertiesReferences = new SBXMLAdES.TElXMLQualifyingPropertiesReferenceList();
			FSignaturePrefix = "#default ds";
			FSignatureCompliance = 0;
			FDisposed = false;
		}

		public virtual void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// SignedInfo and SignatureValue are cleared in place. KeyInfo, Objects and the qualifying
		/// properties are freed, so their getters recreate them empty. The reference list is
		/// emptied but kept.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FSignedInfo.Clear();
			FSignatureValue.Clear();
			FSignatureCompliance = 0;
			object Tmp = FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FKeyInfo = null;
			Tmp = FObjects;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FObjects = null;
			Tmp = FQualifyingProperties;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FQualifyingProperties = null;
			FQualifyingPropertiesReferences.Clear();
		}

		/// <summary>
		/// True when there is no Id and every part is absent or empty; qualifying properties and
		/// their references are not considered.
		/// </summary>
		public Boolean IsEmpty()
		{
			return ((FID == null || (FID.Length == 0)) && ((FKeyInfo == null) || (FKeyInfo.IsEmpty())) && (FSignedInfo.IsEmpty()) && ((FSignatureValue == null) || (FSignatureValue.IsEmpty())) && ((FObjects == null) || (FObjects.Count == 0)));
		}

		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			// Clear runs before the null check, so even a call with a null element leaves the
			// signature empty.
			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			
			FSignatureCompliance = 0;
			// Accepted roots are Signature in the XML-DSig namespace or with prefix ds, and
			// AuthSignature in the EBICS H003 namespace, which sets compliance to 1; any other
			// root throws.
			if ((Element.LocalName != "Signature") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
				if ((Element.LocalName == "AuthSignature") && (Element.NamespaceURI == "http://www.ebics.org/H003"))
					FSignatureCompliance = 1;
				else
					throw new EElXMLSecurityError("Invalid XML element.");
			FXMLElement = Element;
			FID = Element["Id"];
			SBXMLCore.TElXMLDOMElement El = SBXMLSec.__Global.FindChildElementSig(Element, "SignedInfo");
			if (El != null)
				SignedInfo.LoadFromXML(El);
			El = SBXMLSec.__Global.FindChildElementSig(Element, "SignatureValue");
			if (El != null)
				SignatureValue.LoadFromXML(El);
			// Going through the KeyInfo property creates the key info object on demand before
			// loading.
			El = SBXMLSec.__Global.FindChildElementSig(Element, "KeyInfo");
			if (El != null)
				KeyInfo.LoadFromXML(El);
			SBXMLCore.TElXMLDOMNode N = Element.FirstChild;
			while (N != null)
			{
				// Each Object child in the signature namespace or with prefix ds is parsed in
				// document order.
				if (((N.NodeType == 1) && (N.LocalName == "Object")) && ((N.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (N.Prefix == "ds")))
				{
					TElXMLObject Obj = new TElXMLObject();
					object Tmp;
					try {
						Obj.LoadFromXML(N as SBXMLCore.TElXMLDOMElement);
						// XAdES elements are extracted only while no qualifying properties have
						// been loaded, so Objects after the first one that yields them keep such
						// elements as plain data.
						if ((FQualifyingProperties == null) && (FQualifyingPropertiesReferences.Count == 0))
						{
							for (int i = 0; i <= Obj.DataList.Count-1; i++)
							{
								if (Obj.DataList[i] is SBXMLCore.TElXMLDOMElement )
								{
									El = Obj.DataList[i] as SBXMLCore.TElXMLDOMElement ;
									// The data item is matched back to an element among the
									// Object's child nodes before its namespace is checked.
									SBXMLCore.TElXMLDOMNode NN = N.FirstChild;
									while ((NN != null) && (NN.NodeValue != El.NodeName) && (NN.NamespaceURI != El.NamespaceURI))
									{
										NN = NN.NextSibling;
									}
									if ((NN == null) || (!(NN is SBXMLCore.TElXMLDOMElement)))
										continue;
									El = NN as SBXMLCore.TElXMLDOMElement;
									bool remove = false;
									// Three ETSI namespaces are recognized, and the version given
									// to the new object is derived from the namespace.
									if (((El.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#") || (El.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#") || (El.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#")) && (El.LocalName == "QualifyingProperties"))
									{
										if ((FQualifyingProperties != null) && (!FQualifyingProperties.IsEmpty()))
											throw new EElXMLSecurityError("Too many QualifyingProperties elements.");
										FQualifyingProperties = new SBXMLAdES.TElXMLQualifyingProperties(SBXMLAdES.__Global.GetXAdESVersion(El.NamespaceURI));
										QualifyingProperties.LoadFromXML(El);
										remove = true;
									}
									else if (((El.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#") || (El.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#") || (El.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#")) && (El.LocalName == "QualifyingPropertiesReference"))
									{
										SBXMLAdES.TElXMLQualifyingPropertiesReference QPR = new SBXMLAdES.TElXMLQualifyingPropertiesReference(SBXMLAdES.__Global.GetXAdESVersion(El.NamespaceURI));
										try {
											QPR.LoadFromXML(El);
											FQualifyingPropertiesReferences.Add(QPR);
											remove = true;
										} catch {
											Tmp = QPR;
											SBUtils.__Global.FreeAndNil(ref Tmp);
											QPR = null;
											throw;
										}
									}
									// Extracted items leave the Object's data, and i is
									// decremented so the item that moves into this index is not
									// skipped.
									if (remove)
									{
										Obj.DataList[i] = null;
										Obj.DataList.RemoveAt(i);
										i--;
									}
								}
							}
						}
						// An Object left empty after extraction is freed instead of being added to
						// Objects.
						if (!Obj.IsEmpty())
							Objects.Add(Obj);
						else
						{
							Tmp = Obj;
							SBUtils.__Global.FreeAndNil(ref Tmp);
							Obj = null;
						}
					} catch {
						Tmp = Obj;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						Obj = null;
						throw;
					}
				}
				N = N.NextSibling;
			}
		}

		/// <summary>
		/// Children are appended as SignatureValue, KeyInfo, the XAdES Object and the other
		/// Objects, and SignedInfo is put in front last. That order lets SignedInfo carry the
		/// properties digest, which is only computed once SignedProperties is in the tree.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			SBXMLCore.TElXMLDOMElement Result;
			if (FSignatureCompliance == 1)
				Result = Document.CreateElementNS("http://www.ebics.org/H003", "AuthSignature");
			else
				Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Signature");
			FXMLElement = Result;
			SBXMLSec.__Global.AddPrefixes(Result, FSignaturePrefix, "http://www.w3.org/2000/09/xmldsig#");
			if ((FID != null) && (FID.Length > 0))
				Result["Id"] = FID;
			try {
				if (Formatter != null)
					Formatter.AppendElement(Result, FSignatureValue, Document);
				else
					Result.AppendChild(FSignatureValue.SaveToXML(Document));
				if ((FKeyInfo != null) && (!FKeyInfo.IsEmpty()))
					if (Formatter != null)
						Formatter.AppendElement(Result, FKeyInfo, Document);
					else
						Result.AppendChild(FKeyInfo.SaveToXML(Document));
				if ((FQualifyingProperties != null) || (FQualifyingPropertiesReferences.Count > 0))
				{
					// A reference built earlier, for example with a digest, is reused; otherwise
					// one is built without a digest.
					if (FSignedInfo.FSigPropRef == null)
						SetSignaturePropertiesReference(false, null, null);
					SBXMLCore.TElXMLDOMElement El = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Object");
					if (Formatter != null)
						Formatter.Push(Result);
					if ((FQualifyingProperties != null) && (!FQualifyingProperties.IsEmpty()))
						if (Formatter != null)
							Formatter.AppendElement(El, FQualifyingProperties, Document);
						else
						{
							SBXMLCore.TElXMLDOMNode Node = FQualifyingProperties.SaveToXML(Document);
							El.AppendChild(Node);
						}
					for (int i = 0; i <= FQualifyingPropertiesReferences.Count-1; i++)
					{
						if (Formatter != null)
							Formatter.AppendElement(El, FQualifyingPropertiesReferences[i], Document);
						else
						{
							SBXMLCore.TElXMLDOMNode Node = FQualifyingPropertiesReferences[i].SaveToXML(Document);
							El.AppendChild(Node);
						}
					}
					if (Formatter != null)
					{
						Formatter.Pop();
						Formatter.AppendElement(Result, El);
					}
					else
						Result.AppendChild(El);
					// With the local SignedProperties now in the saved tree, the reference
					// switches from the copied canonical bytes to that node and its digest is
					// recalculated with this signature's provider manager.
					if ((FQualifyingProperties != null) && (!FQualifyingProperties.IsEmpty()))
					{
						SBXMLCore.TElXMLDOMNode N = FQualifyingProperties.SignedProperties.XMLElement;
						if (N != null)
						{
							FSignedInfo.FSigPropRef.URIData = SBUtils.__Global.EmptyArray;
							FSignedInfo.FSigPropRef.URINode = N;
							FSignedInfo.FSigPropRef.UpdateDigestValue(FCryptoProviderManager, null);
						}
					}
				}
				if (FObjects != null)
				{
					for (int i = 0; i <= FObjects.Count-1; i++)
					{
						// Null or empty objects are left out of the output.
						if ((FObjects[i] != null) && (!FObjects[i].IsEmpty()))
							if (Formatter != null)
								Formatter.AppendElement(Result, FObjects[i], Document);
							else
								Result.AppendChild(FObjects[i].SaveToXML(Document));
					}
				}
				if (Formatter != null)
					Formatter.InsertBefore(Result, Result.FirstChild, FSignedInfo, Document);
				else
					Result.InsertBefore(FSignedInfo.SaveToXML(Document), Result.FirstChild);
			} catch {
				object Tmp = Result;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Result = null;
				throw;
			}
			return Result;
		}

		public String ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}

		/// <summary>
		/// Clear, IsEmpty and SaveToXML dereference this object, so it must not be set to null; the
		/// setter does not free the previous one.
		/// </summary>
		public TElXMLSignedInfo SignedInfo
		{
			get
			{
				return FSignedInfo;
			}
			set
			{
				FSignedInfo = value;
			}
		}

		public TElXMLSignatureValue SignatureValue
		{
			get
			{
				return FSignatureValue;
			}
			set
			{
				FSignatureValue = value;
			}
		}

		public SBXMLSec.TElXMLKeyInfo KeyInfo
		{
			get
			{
				return GetKeyInfo();
			}
			set
			{
				FKeyInfo = value;
			}
		}

		public TElXMLObjectList Objects
		{
			get
			{
				return GetObjects();
			}
			set
			{
				FObjects = value;
			}
		}

		public String SignaturePrefix
		{
			get
			{
				return FSignaturePrefix;
			}
			set
			{
				FSignaturePrefix = value;
			}
		}

		public Int16 SignatureCompliance
		{
			get
			{
				return FSignatureCompliance;
			}
			set
			{
				FSignatureCompliance = value;
			}
		}

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}

		/// <summary>
		/// Reading this property creates the properties object if it is absent, which makes
		/// SaveToXML emit an Object for qualifying properties.
		/// </summary>
		public SBXMLAdES.TElXMLQualifyingProperties QualifyingProperties
		{
			get
			{
				return GetQualifyingProperties();
			}
			set
			{
				FQualifyingProperties = value;
			}
		}

		/// <summary>
		/// Read-only; the list is created in the constructor and freed with this signature.
		/// </summary>
		public SBXMLAdES.TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences
		{
			get
			{
				return FQualifyingPropertiesReferences;
			}
		}
	}
}
