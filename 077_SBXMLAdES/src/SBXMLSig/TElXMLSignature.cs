/*
 * Models an XML-DSig Signature element, or an EBICS AuthSignature variant, with optional XAdES
 * qualifying properties, and moves it to and from a DOM tree. LoadFromXML clears the instance,
 * reads the SignedInfo, SignatureValue, KeyInfo and Object children, and lifts
 * QualifyingProperties and QualifyingPropertiesReference elements out of the first Object that
 * holds them into dedicated fields. SaveToXML writes the children back and, before serializing
 * SignedInfo, calls SetSignaturePropertiesReference so that SignedInfo carries a reference to the
 * one SignedProperties element. Two flags record whether the qualifying-properties objects are
 * owned, and Clear, Destroy and the setters free only owned instances.
 */
using System;

namespace SBXMLSig
{
	public class TElXMLSignature : SBXMLCore.TElXMLCustomElement, System.IDisposable
	{
		/// <summary>
		/// Signature Id attribute. An empty value means no attribute is written, unless
		/// SetSignaturePropertiesReference generates one.
		/// </summary>
		protected internal string FID;
		protected internal SBXMLSec.TElXMLKeyInfo FKeyInfo;
		protected internal TElXMLSignedInfo FSignedInfo;
		protected internal TElXMLSignatureValue FSignatureValue;
		protected internal TElXMLObjectList FObjects;
		protected internal string FSignaturePrefix;
		/// <summary>
		/// Selects the element written by SaveToXML: ordinary ds:Signature or one of the EBICS
		/// AuthSignature namespaces. LoadFromXML sets it from the element it reads.
		/// </summary>
		protected internal short FSignatureCompliance;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal SBXMLAdES.TElXMLQualifyingProperties FQualifyingProperties;
		protected internal SBXMLAdES.TElXMLQualifyingPropertiesReferenceList FQualifyingPropertiesReferences;
		/// <summary>
		/// True only when this instance created the object itself (lazy getter or LoadFromXML).
		/// Values passed to the setters are borrowed and never freed here.
		/// </summary>
		protected internal bool FOwnQualifyingProperties;
		protected internal bool FOwnQualifyingPropertiesReferences;
		
		/// <summary>
		/// Creates KeyInfo on first access and hands it the provider manager current at that
		/// moment. A later CryptoProviderManager assignment does not reach an already created
		/// KeyInfo.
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
		/// Lazily creates an owned XAdES 1.3.2 instance. Just reading the property therefore makes
		/// FQualifyingProperties non-null, which later makes SaveToXML emit an Object and a
		/// SignedProperties reference.
		/// </summary>
		protected internal SBXMLAdES.TElXMLQualifyingProperties GetQualifyingProperties()
		{
			if ((FQualifyingProperties == null))
			{
				FQualifyingProperties = new SBXMLAdES.TElXMLQualifyingProperties(SBXMLAdES.__Global.XAdESVersion_132);
				FOwnQualifyingProperties = true;
			}
			
			return FQualifyingProperties;
		}
		
		/// <summary>
		/// Builds the SignedInfo reference to the single SignedProperties element, taken either
		/// from the owned properties or from the first referenced QualifyingProperties that
		/// contains one. It returns early when neither source exists and throws when none or more
		/// than one source has SignedProperties.
		/// </summary>
		protected internal void  SetSignaturePropertiesReference()
		{
			int i;
			bool PropsFound = false;
			SBXMLSec.TElXMLReference Ref = null;
			string BaseStr = null;
			
			if ((FQualifyingProperties == null) && ((FQualifyingPropertiesReferences == null) || (FQualifyingPropertiesReferences.Count == 0)))
				return ;
			
			PropsFound = false;
			// The owned properties count as a source unless they are XAdES 1.1.1 with empty
			// SignedProperties. For any other version they count even when empty.
			if ((FQualifyingProperties != null) && ((FQualifyingProperties.XAdESVersion != SBXMLAdES.__Global.XAdESVersion_111) || (!FQualifyingProperties.SignedProperties.IsEmpty())))
				PropsFound = true;
			
			if (FQualifyingPropertiesReferences != null)
			{
				for (i = 0; i <= FQualifyingPropertiesReferences.Count - 1; i++)
				{
					// A referenced QualifyingProperties counts only if a SignedProperties child is
					// found by local name. A second source, from here or from the owned
					// properties, raises error 725788.
					if ((FQualifyingPropertiesReferences[i].QualifyingProperties != null) && (SBXMLUtils.__Global.FindChildElementByLocalName(FQualifyingPropertiesReferences[i].QualifyingProperties, SBXMLSec.__Global.XMLProps_SignedProperties) != null))
					{
						if (PropsFound)
							throw new SBXMLDefs.EElXMLSecurityError(725788, "SignatureProperties element exist in more than one QualifyingProperties.");
						
						PropsFound = true;
					}
				}
			}
			
			if (!PropsFound)
				throw new SBXMLDefs.EElXMLSecurityError(725789, "SignatureProperties element doesn't exist in QualifyingProperties.");
			
			// QualifyingProperties Target must point at this signature, so an Id is generated when
			// missing, e.g. random value 12345 gives FID "Signature-12345" and Target
			// "#Signature-12345". An existing Target is left unchanged.
			if ((FQualifyingProperties != null) && !(FQualifyingProperties.IsEmpty()))
			{
				if (((FID == null?0:FID.Length) == 0))
				{
					FID = "Signature-" + SBStrUtils.__Global.IntToStr((long) (((ulong) SBRandom.__Global.SBRndGenerate(0x7FFFFFFF))));
					
					// During SaveToXML, FXMLElement is already the new element and its Id was
					// written earlier only if FID was non-empty, so a generated Id reaches the
					// output through this call.
					if (FXMLElement != null)
						((SBXMLCore.TElXMLDOMElement) FXMLElement).set_AttribStrings(SBXMLSec.__Global.XMLSig_ID, FID);
				}
				
				if (((FQualifyingProperties.Target == null?0:FQualifyingProperties.Target.Length) == 0))
					FQualifyingProperties.Target = "#" + FID;
			}
			
			try
			{
				Ref = new SBXMLSec.TElXMLReference();
				// Same test as the source check above. If the owned properties do not qualify,
				// this falls through to the reference list even when FQualifyingProperties is
				// non-null.
				if ((FQualifyingProperties != null) && ((FQualifyingProperties.XAdESVersion != SBXMLAdES.__Global.XAdESVersion_111) || (!FQualifyingProperties.SignedProperties.IsEmpty())))
				{
					BaseStr = FQualifyingProperties.SignedProperties.ID;
					
					if (((BaseStr == null?0:BaseStr.Length) == 0))
					{
						// Missing SignedProperties Id is generated and stored back, so the URI
						// "#SignedProperties-N" resolves to it.
						BaseStr = "SignedProperties-" + SBStrUtils.__Global.IntToStr((long) (((ulong) SBRandom.__Global.SBRndGenerate(0x7FFFFFFF))));
						FQualifyingProperties.SignedProperties.ID = BaseStr;
					}
					
					Ref.RefType = SBXMLAdES.__Global.GetXAdESReferenceType(FQualifyingProperties.XAdESVersion);
					Ref.URI = "#" + BaseStr;
				}
				else if (FQualifyingPropertiesReferences != null)
				{
					// Only the first referenced QualifyingProperties that has a SignedProperties
					// child is used. URINode points the reference directly at that DOM element,
					// and an Id attribute is added to it if absent.
					for (i = 0; i <= FQualifyingPropertiesReferences.Count - 1; i++)
					{
						if (FQualifyingPropertiesReferences[i].QualifyingProperties != null)
						{
							Ref.RefType = SBXMLAdES.__Global.GetXAdESReferenceType(SBXMLAdES.__Global.GetXAdESVersion(((SBXMLCore.TElXMLDOMNode) FQualifyingPropertiesReferences[i].QualifyingProperties).NamespaceURI));
							Ref.URINode = SBXMLUtils.__Global.FindChildElementByLocalName(FQualifyingPropertiesReferences[i].QualifyingProperties, SBXMLSec.__Global.XMLProps_SignedProperties);
							if ((Ref.URINode != null))
							{
								BaseStr = ((SBXMLCore.TElXMLDOMElement) Ref.URINode).get_AttribStrings(SBXMLSec.__Global.XMLSig_ID);
								if ((BaseStr == null?0:BaseStr.Length) == 0)
								{
									BaseStr = "SignedProperties-" + SBStrUtils.__Global.IntToStr((long) (((ulong) SBRandom.__Global.SBRndGenerate(0x7FFFFFFF))));
									((SBXMLCore.TElXMLDOMElement) Ref.URINode).set_AttribStrings(SBXMLSec.__Global.XMLSig_ID, BaseStr);
								}
								
								Ref.URI = "#" + BaseStr;
								break;
							}
						}
					}
				}
				
				// Replaces whatever reference SignedInfo held. SaveToXML calls this only when
				// FSigPropRef is still null.
				FSignedInfo.FSigPropRef = Ref;
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref BaseStr);
			}
		}
		
		protected internal void  SetQualifyingProperties(SBXMLAdES.TElXMLQualifyingProperties Value)
		{
			object Temp_Release_I_Free = null;
			// Assigning the current instance again is a no-op. Without this check an owned value
			// would be freed and then stored.
			if (Value == FQualifyingProperties)
				return ;
			
			// Owned previous value is freed. The new value is always treated as borrowed, so the
			// caller remains responsible for freeing it.
			if (FOwnQualifyingProperties)
			{
				Temp_Release_I_Free = FQualifyingProperties;
				SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
				FQualifyingProperties = (SBXMLAdES.TElXMLQualifyingProperties) Temp_Release_I_Free;
			}
			
			FOwnQualifyingProperties = false;
			FQualifyingProperties = Value;
		}
		
		/// <summary>
		/// Same ownership rules as SetQualifyingProperties, applied to the reference list.
		/// </summary>
		protected internal void  SetQualifyingPropertiesReferences(SBXMLAdES.TElXMLQualifyingPropertiesReferenceList Value)
		{
			object Temp_Release_I_Free = null;
			if (Value == FQualifyingPropertiesReferences)
				return ;
			
			if (FOwnQualifyingPropertiesReferences)
			{
				Temp_Release_I_Free = FQualifyingPropertiesReferences;
				SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
				FQualifyingPropertiesReferences = (SBXMLAdES.TElXMLQualifyingPropertiesReferenceList) Temp_Release_I_Free;
			}
			
			FOwnQualifyingPropertiesReferences = false;
			FQualifyingPropertiesReferences = Value;
		}
		
		/// <summary>
		/// SignedInfo and SignatureValue always exist after construction, and IsEmpty, Clear and
		/// SaveToXML rely on that. The reference list starts owned and empty, while KeyInfo,
		/// Objects and QualifyingProperties are created lazily.
		/// </summary>
		public TElXMLSignature() : base()
		{
			FSignedInfo = new TElXMLSignedInfo();
			FSignatureValue = new TElXMLSignatureValue();
			
			FQualifyingProperties = null;
			FOwnQualifyingProperties = false;
			FQualifyingPropertiesReferences = new SBXMLAdES.TElXMLQualifyingPropertiesReferenceList();
			FOwnQualifyingPropertiesReferences = true;
			
			FSignaturePrefix = SBXMLSec.__Global.XMLSig_NSP;
			FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsOrdinary;
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FKeyInfo = null;
			FObjects = null;
			FCryptoProviderManager = null;
		}
		
		/// <summary>
		/// Frees the current KeyInfo, Objects, SignatureValue and SignedInfo, including instances
		/// assigned through setters. Qualifying properties and references are freed only when owned
		/// and otherwise just dropped.
		/// </summary>
		public override void  Destroy()
		{
			object Temp_Release_I_Free = null;
			Temp_Release_I_Free = FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
			FKeyInfo = (SBXMLSec.TElXMLKeyInfo) Temp_Release_I_Free;
			Temp_Release_I_Free = FObjects;
			SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
			FObjects = (TElXMLObjectList) Temp_Release_I_Free;
			Temp_Release_I_Free = FSignatureValue;
			SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
			FSignatureValue = (TElXMLSignatureValue) Temp_Release_I_Free;
			Temp_Release_I_Free = FSignedInfo;
			SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
			FSignedInfo = (TElXMLSignedInfo) Temp_Release_I_Free;
			
			if (FOwnQualifyingProperties)
			{
				Temp_Release_I_Free = FQualifyingProperties;
				SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
				FQualifyingProperties = (SBXMLAdES.TElXMLQualifyingProperties) Temp_Release_I_Free;
			}
			else
				FQualifyingProperties = null;
			
			if (FOwnQualifyingPropertiesReferences)
			{
				Temp_Release_I_Free = FQualifyingPropertiesReferences;
				SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
				FQualifyingPropertiesReferences = (SBXMLAdES.TElXMLQualifyingPropertiesReferenceList) Temp_Release_I_Free;
			}
			else
				FQualifyingPropertiesReferences = null;
			
			SBUtils.__Global.ReleaseString(ref FID);
			SBUtils.__Global.ReleaseString(ref FSignaturePrefix);
			
			base.Destroy();
		}
		
		/// <summary>
		/// Resets to an empty ordinary signature. KeyInfo and Objects are freed and left for lazy
		/// re-creation, while SignedInfo and SignatureValue are cleared in place.
		/// </summary>
		public override void  Clear()
		{
			object Temp_Release_I_Free = null;
			base.Clear();
			
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FSignedInfo.Clear();
			FSignatureValue.Clear();
			FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsOrdinary;
			Temp_Release_I_Free = FKeyInfo;
			SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
			FKeyInfo = (SBXMLSec.TElXMLKeyInfo) Temp_Release_I_Free;
			Temp_Release_I_Free = FObjects;
			SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
			FObjects = (TElXMLObjectList) Temp_Release_I_Free;
			
			// Borrowed qualifying properties are only dropped, and ownership is reset so a later
			// lazy creation marks itself owned again.
			if (FOwnQualifyingProperties)
			{
				Temp_Release_I_Free = FQualifyingProperties;
				SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
				FQualifyingProperties = (SBXMLAdES.TElXMLQualifyingProperties) Temp_Release_I_Free;
			}
			else
				FQualifyingProperties = null;
			
			FOwnQualifyingProperties = false;
			// The reference list is emptied rather than freed, so its ownership flag stays as it
			// was.
			if (FQualifyingPropertiesReferences != null)
				FQualifyingPropertiesReferences.Clear();
		}
		
		/// <summary>
		/// True when the Id, KeyInfo, SignedInfo, SignatureValue and Objects are all empty or
		/// absent. Qualifying properties and references are not considered.
		/// </summary>
		public bool IsEmpty()
		{
			string v;
			int TempStr1_Length;
			v = FID;
			if (v != null)
				TempStr1_Length = v.Length;
			else
				TempStr1_Length = 0;
			return TempStr1_Length == 0 && ((FKeyInfo == null) || FKeyInfo.IsEmpty()) && FSignedInfo.IsEmpty() && ((FSignatureValue == null) || FSignatureValue.IsEmpty()) && ((FObjects == null) || FObjects.Count == 0);
		}
		
		/// <summary>
		/// Parses a Signature element. Clear runs first, so even a call that throws leaves the
		/// previous content discarded.
		/// </summary>
		public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			SBXMLCore.TElXMLDOMNode Node = null;
			SBXMLCore.TElXMLDOMNode ChildNode = null;
			int i = 0;
			bool Flag = false;
			object Obj = null;
			SBXMLCore.TElXMLDOMElement ChildElement;
			
			Clear();
			
			if (Element == null)
				throw new SBXMLDefs.EElXMLSecurityError(725006, "No XML element available.");

			FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsOrdinary;
			// A ds:Signature is accepted when either the namespace or the prefix matches.
			// Otherwise the element must be an EBICS AuthSignature, and its namespace picks the
			// compliance value, with any namespace starting with the EBICS base mapping to the
			// generic value. Anything else raises error 725009.
			if (((Element.LocalName != SBXMLSec.__Global.XMLSig_SignatureTN)) || ((Element.NamespaceURI != SBXMLSec.__Global.XMLSig_NS && Element.Prefix != SBXMLSec.__Global.XMLSig_NSP)))
			{
				if (Element.LocalName == SBXMLSec.__Global.EbicsAuthSigTN)
				{
					if (Element.NamespaceURI == SBXMLSec.__Global.EbicsAuthSigNS_H003)
						FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsEBICS_H003;
					else if (Element.NamespaceURI == SBXMLSec.__Global.EbicsAuthSigNS_H004)
						FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsEBICS_H004;
					else if (Element.NamespaceURI == SBXMLSec.__Global.EbicsAuthSigNS_H005)
						FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsEBICS_H005;
					else if (SBStrUtils.__Global.StringStartsWith(Element.NamespaceURI, SBXMLSec.__Global.EbicsAuthSigNS_EBICS))
						FSignatureCompliance = SBXMLSec.__Global.XMLSig_IsEBICS;
					else
						throw new SBXMLDefs.EElXMLSecurityError(725009, "Invalid XML element.");
				}
				else
					throw new SBXMLDefs.EElXMLSecurityError(725009, "Invalid XML element.");
			}
			
			// Stored before children are parsed, so later code that writes attributes to
			// FXMLElement targets this element.
			FXMLElement = Element;
			
			FID = Element.get_AttribStrings(SBXMLSec.__Global.XMLSig_ID);
			ChildElement = SBXMLSec.__Global.FindChildElementSig(Element, SBXMLSec.__Global.XMLSig_SignedInfo);
			if (ChildElement != null)
				SignedInfo.LoadFromXML(ChildElement);
			
			ChildElement = SBXMLSec.__Global.FindChildElementSig(Element, SBXMLSec.__Global.XMLSig_SignatureValue);
			if (ChildElement != null)
				SignatureValue.LoadFromXML(ChildElement);
			
			ChildElement = SBXMLSec.__Global.FindChildElementSig(Element, SBXMLSec.__Global.XMLSig_KeyInfo);
			if (ChildElement != null)
			{
				// Goes through the KeyInfo property, so KeyInfo is created with the current crypto
				// provider manager before loading.
				KeyInfo.LoadFromXML(ChildElement);
			}
			
			Node = Element.FirstChild;
			while (Node != null)
			{
				// Every ds:Object child, matched by namespace or prefix, is loaded.
				// QualifyingProperties and references are lifted out of it only while none have
				// been found, so Objects after the first one that supplied them are kept whole.
				if (((Node.NodeType == SBXMLCore.__Global.ELEMENT_NODE)) && ((Node.LocalName == SBXMLSec.__Global.XMLSig_Object)) && (((Node.NamespaceURI == SBXMLSec.__Global.XMLSig_NS)) || ((Node.Prefix == SBXMLSec.__Global.XMLSig_NSP))))
				{
					Obj = new TElXMLObject();
					try
					{
						((TElXMLObject) Obj).LoadFromXML((SBXMLCore.TElXMLDOMElement) Node);
						
						if ((FQualifyingProperties == null) && (FQualifyingPropertiesReferences.Count == 0))
						{
							i = 0;
							// Walks the object's data list. Each DOM element item is matched to
							// the first child of the Object node with the same node name and
							// namespace, and that DOM child is what gets parsed.
							while (i < ((TElXMLObject) Obj).DataList.Count)
							{
								if (((TElXMLObject) Obj).DataList[i] is SBXMLCore.TElXMLDOMElement)
								{
									ChildElement = (((TElXMLObject) Obj).DataList[i] as SBXMLCore.TElXMLDOMElement);
									ChildNode = Node.FirstChild;
									
									while ((ChildNode != null) && ((ChildNode.NodeName != ChildElement.NodeName) || (ChildNode.NamespaceURI != ChildElement.NamespaceURI)))
										ChildNode = ChildNode.NextSibling;
									if ((ChildNode == null) || !((ChildNode is SBXMLCore.TElXMLDOMElement)))
									{
										i++;
										continue;
									}
									
									ChildElement = (ChildNode as SBXMLCore.TElXMLDOMElement);
									Flag = false;
									
									if (((ChildElement.NamespaceURI == SBXMLAdES.__Global.XMLAdES_111_NS) || (ChildElement.NamespaceURI == SBXMLAdES.__Global.XMLAdES_122_NS) || (ChildElement.NamespaceURI == SBXMLAdES.__Global.XMLAdES_132_NS)) && (ChildElement.LocalName == "QualifyingProperties"))
									{
										// A second QualifyingProperties in the same Object raises
										// 725787. The owned instance is created with the version
										// derived from the element's namespace.
										if ((FQualifyingProperties != null) && !(FQualifyingProperties.IsEmpty()))
											throw new SBXMLDefs.EElXMLSecurityError(725787, "Too many QualifyingProperties elements.");
										
										FQualifyingProperties = new SBXMLAdES.TElXMLQualifyingProperties(SBXMLAdES.__Global.GetXAdESVersion(ChildElement.NamespaceURI));
										FOwnQualifyingProperties = true;
										
										this.QualifyingProperties.LoadFromXML(ChildElement);
										
										Flag = true;
									}
									else if (((ChildElement.NamespaceURI == SBXMLAdES.__Global.XMLAdES_111_NS) || (ChildElement.NamespaceURI == SBXMLAdES.__Global.XMLAdES_122_NS) || (ChildElement.NamespaceURI == SBXMLAdES.__Global.XMLAdES_132_NS)) && (ChildElement.LocalName == "QualifyingPropertiesReference"))
									{
										{
											// Each reference is owned by the list once added. If
											// loading fails, the partly built object is freed
											// before rethrowing.
											SBXMLAdES.TElXMLQualifyingPropertiesReference CurrentObject = new SBXMLAdES.TElXMLQualifyingPropertiesReference(SBXMLAdES.__Global.GetXAdESVersion(ChildElement.NamespaceURI));
											try
											{
												CurrentObject.LoadFromXML(ChildElement);
												FQualifyingPropertiesReferences.Add(CurrentObject);
												Flag = true;
											}
											catch (System.Exception)
											{
												object Temp_Release_I_Free = null;
												Temp_Release_I_Free = CurrentObject;
												SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
												CurrentObject = (SBXMLAdES.TElXMLQualifyingPropertiesReference) Temp_Release_I_Free;
												throw ;
											}
										}
									}
									
									// Extracted items are freed and removed from the object's data
									// list, and i is not advanced because the next item has
									// shifted into slot i.
									if (Flag)
									{
										ChildElement = (((TElXMLObject) Obj).DataList[i] as SBXMLCore.TElXMLDOMElement);
										ChildElement.Free();
										((TElXMLObject) Obj).DataList[i] = null;
										((TElXMLObject) Obj).DataList.RemoveAt(i);
										continue;
									}
								}
								i++;
							}
						}
						
						// An Object left empty after extraction, e.g. one that held only
						// QualifyingProperties, is freed instead of being added to Objects.
						if (!((TElXMLObject) Obj).IsEmpty())
							this.Objects.Add((TElXMLObject) Obj);
						else
						{
							object Temp_Release_I_Free = null;
							Temp_Release_I_Free = Obj;
							SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
							Obj = (TElXMLObject) Temp_Release_I_Free;
						}
					}
					catch (System.Exception)
					{
						// On any failure the Object being built is freed and the exception
						// propagates. Items already added to Objects or to the reference list stay
						// there.
						object Temp_Release_I_Free = null;
						Temp_Release_I_Free = Obj;
						SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
						Obj = (TElXMLObject) Temp_Release_I_Free;
						throw ;
					}
				}
				
				Node = Node.NextSibling;
			}
		}
		
		/// <summary>
		/// Builds a new signature element in Document and makes it FXMLElement. The element is
		/// returned but not attached to the document.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			SBXMLCore.TElXMLDOMElement Element = null;
			SBXMLCore.TElXMLDOMElement Element2 = null;
			SBXMLCore.TElXMLDOMElement ChildElement = null;
			SBXMLCore.TElXMLDOMElement Result = null;
			string BaseStr = null;
			int i;
			
			if (Document == null)
				throw new SBXMLDefs.EElXMLSecurityError(725002, "No XML document available.");
			
			// Generic EBICS compliance reuses the namespace of the document root when that root is
			// in an EBICS namespace. Otherwise it falls back to H003.
			if (FSignatureCompliance == SBXMLSec.__Global.XMLSig_IsEBICS)
			{
				Element2 = null;
				
				Element = Document.DocumentElement;
				if (Element != null)
				{
					BaseStr = Element.NamespaceURI;
					
					if ((BaseStr == SBXMLSec.__Global.EbicsAuthSigNS_H003) || (BaseStr == SBXMLSec.__Global.EbicsAuthSigNS_H004) || (BaseStr == SBXMLSec.__Global.EbicsAuthSigNS_H005) || SBStrUtils.__Global.StringStartsWith(BaseStr, SBXMLSec.__Global.EbicsAuthSigNS_EBICS))
					{
						Element2 = Document.CreateElementNS(BaseStr, SBXMLSec.__Global.EbicsAuthSigTN);
					}
				}
				
				if (Element2 == null)
					Element2 = Document.CreateElementNS(SBXMLSec.__Global.EbicsAuthSigNS_H003, SBXMLSec.__Global.EbicsAuthSigTN);
			}
			else if ((FSignatureCompliance == SBXMLSec.__Global.XMLSig_IsEBICS_H003))
				Element2 = Document.CreateElementNS(SBXMLSec.__Global.EbicsAuthSigNS_H003, SBXMLSec.__Global.EbicsAuthSigTN);
			else if ((FSignatureCompliance == SBXMLSec.__Global.XMLSig_IsEBICS_H004))
				Element2 = Document.CreateElementNS(SBXMLSec.__Global.EbicsAuthSigNS_H004, SBXMLSec.__Global.EbicsAuthSigTN);
			else if ((FSignatureCompliance == SBXMLSec.__Global.XMLSig_IsEBICS_H005))
				Element2 = Document.CreateElementNS(SBXMLSec.__Global.EbicsAuthSigNS_H005, SBXMLSec.__Global.EbicsAuthSigTN);
			else
				Element2 = Document.CreateElementNS(SBXMLSec.__Global.XMLSig_NS, SBXMLSec.__Global.XMLSig_SignatureTN);
			FXMLElement = Element2;
			
			SBXMLUtils.__Global.AddPrefixes(Element2, FSignaturePrefix, SBXMLSec.__Global.XMLSig_NS);
			if (((FID == null?0:FID.Length)) > 0)
				Element2.set_AttribStrings(SBXMLSec.__Global.XMLSig_ID, FID);
			
			try
			{
				// Children are appended as SignatureValue, KeyInfo, the qualifying-properties
				// Object, then the other Objects. SignedInfo is inserted in front last, so it is
				// serialized after its SignedProperties reference has been set up.
				if (Formatter != null)
					Formatter.AppendElement(Element2, FSignatureValue, Document);
				else
					Element2.AppendChild(FSignatureValue.SaveToXML(Document));
				
				if ((FKeyInfo != null) && !(FKeyInfo.IsEmpty()))
				{
					if (Formatter != null)
						Formatter.AppendElement(Element2, FKeyInfo, Document);
					else
						Element2.AppendChild(FKeyInfo.SaveToXML(Document));
				}
				
				if ((FQualifyingProperties != null) || ((FQualifyingPropertiesReferences != null) && (FQualifyingPropertiesReferences.Count > 0)))
				{
					// An existing reference is kept. Only a missing one is built, which may also
					// generate the signature Id and SignedProperties Id before they are written.
					if (FSignedInfo.FSigPropRef == null)
						SetSignaturePropertiesReference();
					
					// Wrapper Object is created even if the owned properties are empty and the
					// reference list is empty. The Formatter is pushed to Element2 while this
					// detached Object is filled and popped before the Object is appended.
					Element = Document.CreateElementNS(SBXMLSec.__Global.XMLSig_NS, SBXMLSec.__Global.XMLSig_Object);
					
					if (Formatter != null)
						Formatter.Push(Element2);
					
					if ((FQualifyingProperties != null) && !(FQualifyingProperties.IsEmpty()))
					{
						if (Formatter != null)
							Formatter.AppendElement(Element, FQualifyingProperties, Document);
						else
						{
							ChildElement = FQualifyingProperties.SaveToXML(Document);
							Element.AppendChild(ChildElement);
						}
					}
					
					if (FQualifyingPropertiesReferences != null)
					{
						for (i = 0; i <= FQualifyingPropertiesReferences.Count - 1; i++)
						{
							if (Formatter != null)
								Formatter.AppendElement(Element, FQualifyingPropertiesReferences[i], Document);
							else
							{
								ChildElement = FQualifyingPropertiesReferences[i].SaveToXML(Document);
								Element.AppendChild(ChildElement);
							}
						}
					}
					
					if (Formatter != null)
					{
						Formatter.Pop();
						Formatter.AppendElement(Element2, Element);
					}
					else
						Element2.AppendChild(Element);
					
					// Runs after the owned properties have been serialized, so the reference is
					// repointed to the SignedProperties element of that serialization before
					// SignedInfo is saved below.
					if ((FQualifyingProperties != null) && !(FQualifyingProperties.IsEmpty()))
					{
						ChildElement = FQualifyingProperties.SignedProperties.XMLElement;
						if (ChildElement != null)
						{
							// set new reference to XML element
							FSignedInfo.FSigPropRef.URIData = SBUtils.__Global.EmptyArray();
							FSignedInfo.FSigPropRef.URINode = ChildElement;
						}
					}
				}
				
				if (FObjects != null)
				{
					for (i = 0; i <= FObjects.Count - 1; i++)
					{
						// Null or empty entries in Objects are skipped.
						if ((FObjects[i] != null) && !(FObjects[i].IsEmpty()))
						{
							if (Formatter != null)
								Formatter.AppendElement(Element2, FObjects[i], Document);
							else
								Element2.AppendChild(FObjects[i].SaveToXML(Document));
						}
					}
				}
				
				if (Formatter != null)
					Formatter.InsertBefore(Element2, Element2.FirstChild, FSignedInfo, Document);
				else
					Element2.InsertBefore(FSignedInfo.SaveToXML(Document), Element2.FirstChild);
			}
			catch (System.Exception)
			{
				// On failure the partly built element is freed and the exception rethrown.
				// FXMLElement has already been set to it at this point.
				object Temp_Release_I_Free = null;
				Temp_Release_I_Free = Element2;
				SBUtils.__Global.FreeAndNil(ref Temp_Release_I_Free);
				Element2 = (SBXMLCore.TElXMLDOMElement) Temp_Release_I_Free;
				throw ;
			}
			
			Result = Element2;
			return Result;
		}
		
		
		public string ID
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
		
		
		public TElXMLSignedInfo SignedInfo
		{
			get
			{
				return FSignedInfo;
			}
			
			// Replaces SignedInfo without freeing the old one. Destroy and Clear act on whatever
			// instance is current, and the value must not be null because IsEmpty, Clear and
			// SaveToXML dereference it.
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
			
			// Assigned value is not freed here. Destroy and Clear free whatever KeyInfo is
			// current.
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
		}
		
		
		public string SignaturePrefix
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
		
		
		public short SignatureCompliance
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
				// Affects only a KeyInfo created lazily after this assignment.
				FCryptoProviderManager = value;
			}
		}
		
		
		public SBXMLAdES.TElXMLQualifyingProperties QualifyingProperties
		{
			get
			{
				// Has the side effect described at GetQualifyingProperties: it creates an owned
				// XAdES 1.3.2 instance when none is set.
				return GetQualifyingProperties();
			}
			
			set
			{
				SetQualifyingProperties(value);
			}
		}
		
		
		public SBXMLAdES.TElXMLQualifyingPropertiesReferenceList QualifyingPropertiesReferences
		{
			get
			{
				// Returned without lazy creation, so this is null after assigning null or after
				// Destroy.
				return FQualifyingPropertiesReferences;
			}
			
			set
			{
				SetQualifyingPropertiesReferences(value);
			}
		}
	}
}
