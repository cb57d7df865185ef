/*
 * Models the KeyInfo and Reference parts of an XML signature: reading them from a DOM, writing
 * them back, and computing reference digests. TElXMLKeyInfo turns each child of a KeyInfo element
 * into a typed TElXMLKeyInfoItem on load, and asks each item to write its own node on save.
 * SetKeyData can also add RSA or DSA key-value items taken from a certificate or PGP key.
 * TElXMLReference computes its digest from whichever input is set (URIData, URINode or URIStream):
 * it passes that input through its transform chain and then hashes the result. TElXMLReferenceList
 * is a bounds-checked list of references.
 */
using System;
using System.Collections;
using System.Collections;
using System.IO;
using System.Resources;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBX509;
using SBPGPKeys;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBPKCS7;
using System.Collections;
using System.IO;
using System.Resources;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBCryptoProv;
using SBCustomCrypto;
using SBPublicKeyCrypto;
using SBX509;
using SBPGPKeys;
using SBPKCS10;
using SBPKCS7;
using SBXMLTransform;
using System.IO;
using System.Resources;
using SBUtils;
using SBXMLConsts;
using SBXMLDefs;
using SBXMLCore;
using SBCryptoProv;
using SBCustomCrypto;
using SBPublicKeyCrypto;
using SBStrUtils;
using SBX509;
using SBPGPKeys;
using SBSharedResource;
using SBXMLConsts;
using SBXMLDefs;
using SBXMLCore;
using SBXMLTransform;
using SBUtils;
using SBMath;
using SBConstants;
using System.IO;
using System.Resources;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLTransform;
using SBCryptoProv;
using SBSharedResource;
using System;
using SBCryptoProv;
using SBConstants;
using SBPGPKeys;
using SBX509;
using SBUtils;
using SBXMLConsts;
using SBXMLDefs;
using SBXMLCore;
using SBXMLTransform;

namespace SBXMLSec
{
	/// <summary>
	/// Empty subclass of __Global that adds no members.
	/// </summary>
	public class Unit : __Global {} // Unit
	
	/// <summary>
	/// Holds one KeyInfo element: an optional Id, an optional KeyName, an ordered list of items and
	/// at most one key data object. Clear disposes items that implement IDisposable, so the list
	/// owns what is added to it.
	/// </summary>
	public class TElXMLKeyInfo : TElXMLCustomElement, IDisposable
	{
		protected internal bool FDisposed;
		protected internal string FName;
		protected internal string FNamespaceURI;
		protected internal string FPrefix;
		protected internal string FKeyName;
		protected internal string FID;
		/// <summary>
		/// Set only by SetKeyData and written after all items on save. Clear drops this reference
		/// without disposing it.
		/// </summary>
		protected internal TElXMLKeyInfoData FKeyData;
		protected internal System.Collections.ArrayList FItems;
		/// <summary>
		/// Passed to every key-value, X509, PGP and agreement item created by LoadFromXML and
		/// SetKeyData, so it must be assigned before either is called.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		
		/// <summary>
		/// Checks the bounds itself and throws EElXMLError, so callers never see ArrayList's own
		/// out-of-range exception.
		/// </summary>
		protected internal TElXMLKeyInfoItem GetItems(int Index)
		{
			TElXMLKeyInfoItem result = default(TElXMLKeyInfoItem);
			if ((Index >= 0) && (Index < Count))
				result = FItems[Index] as TElXMLKeyInfoItem;
			else
				throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
			return result;
		} // GetItems
		
		protected internal int GetCount()
		{
			int result = 0;
			result = FItems.Count;
			return result;
		} // GetCount
		
		/// <summary>
		/// Name, namespace and prefix set here drive both the element check in LoadFromXML and the
		/// element created in SaveToXML.
		/// </summary>
		public TElXMLKeyInfo() : base()
		{
			FName = "KeyInfo";
			FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
			FPrefix = "ds";
			FItems = new System.Collections.ArrayList();
		} // Create
		
		public TElXMLKeyInfo(string AKeyName) : 
			this()
		{
			FKeyName = AKeyName;
		} // Create
		
		/// <summary>
		/// The FDisposed guard makes a second call do nothing. Clear runs first, so the items are
		/// disposed before the list itself is released.
		/// </summary>
		public void Dispose()
		{
			if ( !(FDisposed) )
			{
				FDisposed = true;
				try
				{
					Clear();
					
					object __tmpvar0__ = FItems;
					SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
					FItems = __tmpvar0__ as System.Collections.ArrayList;
				}
				finally
				{}
			}
		} // Dispose
		
		/// <summary>
		/// Returns -1 for a null item, otherwise the new item's index.
		/// </summary>
		public int Add(TElXMLKeyInfoItem Item)
		{
			int result = 0;
			if (Item == null)
				result = -1;
			else
				result = FItems.Add(Item);
			return result;
		} // Add
		
		/// <summary>
		/// A null item is silently ignored. The index is not checked here, so ArrayList.Insert
		/// throws for any index outside 0..Count.
		/// </summary>
		public void Insert(int Index, TElXMLKeyInfoItem Item)
		{
			if (Item != null)
				FItems.Insert(Index, Item);
		} // Insert
		
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FItems.RemoveAt(Index);
			else
				throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
		} // Delete
		
		/// <summary>
		/// Base state is reset first, then the key data is dropped. Each IDisposable item is
		/// disposed before the list is emptied, so no item is used after Clear.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FKeyData = null;
			for (int i = 0; i <= FItems.Count - 1; i++)
			{
				if (FItems[i] is IDisposable)
					(FItems[i] as IDisposable).Dispose();
			}
			FItems.Clear();
		} // Clear
		
		/// <summary>
		/// True only when KeyName and ID are both null or empty, the list is empty and there is no
		/// key data. For example, an empty KeyName with one item gives false.
		/// </summary>
		public bool IsEmpty()
		{
			bool result = false;
			result = ((((((FKeyName != null) ? FKeyName.Length : 0) == 0) && (((FID != null) ? FID.Length : 0) == 0)) && (FItems.Count == 0)) && (FKeyData == null));
			return result;
		} // IsEmpty
		
		/// <summary>
		/// Resets all state and then checks the element. The element is accepted when its local
		/// name matches and either its namespace or its prefix matches, so a "ds:KeyInfo" element
		/// with another namespace URI still passes. Each child node then becomes one item, in
		/// document order.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			FID = "";
			FKeyName = "";
			Clear();
			if (Element == null)
				throw new EElXMLError("No XML element available.");
			if (((Element.LocalName != FName) || ((Element.NamespaceURI != FNamespaceURI) && (Element.Prefix != FPrefix))))
				throw new EElXMLError("Invalid XML element.");
			FXMLElement = Element;
			// The Id attribute is copied as read; a missing attribute leaves whatever the indexer
			// returns.
			FID = Element["Id"];
			TElXMLDOMNode node = Element.FirstChild;
			while (node != null)
			{
				TElXMLKeyInfoItem keyInfoItem = null;
				TElXMLDOMNode currNode;
				// NodeType 1 is a DOM element node. Elements in the signature namespace, or with
				// the "ds" prefix, are dispatched by local name.
				if ((node.NodeType == 1) && ((node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (node.Prefix == "ds")))
				{
					// KeyName text is stored in FKeyName and not added to the item list.
					if (node.LocalName == "KeyName")
						FKeyName = __Global.GetStrictTextFromXMLElement((node as TElXMLDOMElement));
					else if (node.LocalName == "KeyValue")
					{
						// Scans the element children of KeyValue, and the last recognised child
						// decides the item type. The item is then loaded from the KeyValue node
						// itself. If no child is recognised, the item stays null and nothing is
						// added.
						currNode = node.FirstChild;
						while (currNode != null)
						{
							if (currNode.NodeType == 1)
							{
								if (currNode.LocalName == "RSAKeyValue")
									keyInfoItem = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
								else if (currNode.LocalName == "DSAKeyValue")
									keyInfoItem = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
								else if (currNode.LocalName == "DHKeyValue")
									keyInfoItem = new TElXMLKeyInfoDHData(true, FCryptoProviderManager, null);
							}
							currNode = currNode.NextSibling;
						}
					}
					else if (node.LocalName == "X509Data")
						keyInfoItem = new TElXMLKeyInfoX509Data(true, FCryptoProviderManager, null);
					else if (node.LocalName == "PGPData")
						keyInfoItem = new TElXMLKeyInfoPGPData(true, FCryptoProviderManager, null);
					else if (node.LocalName == "RetrievalMethod")
						keyInfoItem = new TElXMLKeyInfoRetrievalMethod();
					else
						keyInfoItem = new TElXMLKeyInfoNode();
				}
				else if ((node.NodeType == 1) && ((node.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#") || (node.Prefix == "xenc")))
				{
					if (node.LocalName == "AgreementMethod")
					{
						// Only the agreement item gets the manager through a property, because its
						// constructor takes no arguments.
						keyInfoItem = new TElXMLKeyInfoAgreementMethod();
						(keyInfoItem as TElXMLKeyInfoAgreementMethod).CryptoProviderManager = FCryptoProviderManager;
					}
					else
						keyInfoItem = new TElXMLKeyInfoNode();
				}
				else
					keyInfoItem = new TElXMLKeyInfoNode();
				
				if (keyInfoItem != null)
				{
					try
					{
						// If one item fails to load, that item is freed and the exception is
						// passed on. Items added before it stay in the list.
						keyInfoItem.LoadFromXML(node);
					}
					catch (Exception E)
					{
						object __tmpvar0__ = keyInfoItem;
						SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
						keyInfoItem = __tmpvar0__ as TElXMLKeyInfoItem;
						throw;
					}
					Add(keyInfoItem);
				}
				node = node.NextSibling;
			}
		} // LoadFromXML
		
		/// <summary>
		/// Builds the element in this order: the Id attribute, a KeyName child, the items in list
		/// order, and then the key data last. Each part is written only when present or non-empty.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = default(TElXMLDOMElement);
			TElXMLDOMElement element = default(TElXMLDOMElement);
			TElXMLDOMNode node;
			int i;
			result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			try
			{
				if (((FID != null) ? FID.Length : 0) > 0)
					result["Id"] = FID;
				if (((FKeyName != null) ? FKeyName.Length : 0) > 0)
				{
					element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyName");
					if (Formatter != null)
						Formatter.AppendElementWithText(result, element, FKeyName, 0);
					else
					{
						__Global.AddTextToXMLElement(FKeyName, element);
						result.AppendChild(element);
					}
				}
				for (i = 0; i <= FItems.Count - 1; i++)
				{
					// Push and Pop bracket each item's own SaveToXML so the formatter treats
					// result as the current parent. Element results are then placed through the
					// formatter, while other node types are appended directly.
					if (Formatter != null)
						Formatter.Push(result);
					node = (FItems[i] as TElXMLKeyInfoItem).SaveToXML(Document, Formatter);
					if (Formatter != null)
						Formatter.Pop();
					if (node != null)
					{
						if (((Formatter != null) && (node is TElXMLDOMElement)))
							Formatter.AppendElement(result, node as TElXMLDOMElement);
						else
							result.AppendChild(node);
					}
				}
				// Key data goes through the same Push, save, Pop and append sequence as the items,
				// after all of them.
				if (FKeyData != null)
				{
					if (Formatter != null)
						Formatter.Push(result);
					node = FKeyData.SaveToXML(Document, Formatter);
					if (Formatter != null)
						Formatter.Pop();
					if (node != null)
					{
						if (((Formatter != null) && (node is TElXMLDOMElement)))
							Formatter.AppendElement(result, node as TElXMLDOMElement);
						else
							result.AppendChild(node);
					}
				}
			}
			catch (Exception E)
			{
				// On any failure the partly built element is freed and the exception is passed on.
				object __tmpvar0__ = result;
				SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
				result = __tmpvar0__ as TElXMLDOMElement;
				throw;
			}
			return result;
		} // SaveToXML
		
		/// <summary>
		/// Calls Clear first, so every existing item is disposed before anything new is set. Only
		/// RSA, DSA, X509 and PGP data are stored and have Update called on them; any other type,
		/// or null, leaves FKeyData null.
		/// </summary>
		public void SetKeyData(TElXMLKeyInfoData KeyData)
		{
			Clear();
			if (KeyData is TElXMLKeyInfoRSAData)
			{
				FKeyData = KeyData;
				(FKeyData as TElXMLKeyInfoRSAData).Update();
			}
			else if (KeyData is TElXMLKeyInfoDSAData)
			{
				FKeyData = KeyData;
				(FKeyData as TElXMLKeyInfoDSAData).Update();
			}
			else if (KeyData is TElXMLKeyInfoX509Data)
			{
				FKeyData = KeyData;
				(FKeyData as TElXMLKeyInfoX509Data).Update();
				// Picks the certificate in this order: the explicit Certificate, else the
				// certificate at the first chain index in the storage, else the storage's first
				// certificate, else none.
				TElX509Certificate cert;
				if ((FKeyData as TElXMLKeyInfoX509Data).Certificate != null)
					cert = (FKeyData as TElXMLKeyInfoX509Data).Certificate;
				else if (((FKeyData as TElXMLKeyInfoX509Data).CertStorage != null) && ((FKeyData as TElXMLKeyInfoX509Data).CertStorage.Count > 0))
				{
					if ((FKeyData as TElXMLKeyInfoX509Data).CertStorage.ChainCount > 0)
						cert = (FKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Certificates((FKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Chains(0));
					else
						cert = (FKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Certificates(0);
				}
				else
					cert = null;
				// With IncludeKeyValue set, the certificate is cloned into a temporary certificate
				// that uses this manager, and its key material is assigned to a new key-value
				// item. Algorithm code 4 gives a DSA item, codes 0, 12 and 11 give an RSA item,
				// and any other code adds nothing. The temporary clone is freed in finally
				// whatever happens.
				if ((cert != null) && (FKeyData as TElXMLKeyInfoX509Data).IncludeKeyValue)
				{
					TElX509Certificate resCert = new TElX509Certificate((TSBComponentBase)null);
					resCert.CryptoProviderManager = FCryptoProviderManager;
					try
					{
						cert.Clone(resCert, false);
						if (resCert.PublicKeyAlgorithm == 4)
						{
							TElXMLKeyInfoDSAData DSAData = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
							DSAData.FDSAKeyMaterial.Assign(resCert.KeyMaterial as TElKeyMaterial);
							DSAData.Update();
							Add(DSAData);
						}
						else if ((resCert.PublicKeyAlgorithm == 0) || (resCert.PublicKeyAlgorithm == 12) || (resCert.PublicKeyAlgorithm == 11))
						{
							TElXMLKeyInfoRSAData RSAData = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
							RSAData.FRSAKeyMaterial.Assign(resCert.KeyMaterial as TElKeyMaterial);
							RSAData.Update();
							Add(RSAData);
						}
					}
					finally
					{
						object __tmpvar0__ = resCert;
						SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
						resCert = __tmpvar0__ as TElX509Certificate;
					}
				}
			}
			else if (KeyData is TElXMLKeyInfoPGPData)
			{
				FKeyData = KeyData;
				(FKeyData as TElXMLKeyInfoPGPData).Update();
				// Uses the public key if set, otherwise the public part of the secret key.
				TElPGPPublicKey pgpk;
				if ((KeyData as TElXMLKeyInfoPGPData).FPublicKey != null)
					pgpk = (KeyData as TElXMLKeyInfoPGPData).FPublicKey;
				else if ((KeyData as TElXMLKeyInfoPGPData).FSecretKey != null)
					pgpk = (KeyData as TElXMLKeyInfoPGPData).FSecretKey.PublicKey;
				else
					pgpk = null;
				if ((pgpk != null) && (FKeyData as TElXMLKeyInfoPGPData).IncludeKeyValue)
				{
					// The exported material replaces the item's own default material after that
					// default is freed, and the item then keeps it. Material that is neither DSA
					// nor RSA is freed here and no item is added.
					TElPublicKeyMaterial keyMaterial = (pgpk as TElPGPCustomPublicKey).ExportKeyMaterial();
					if (keyMaterial is TElDSAKeyMaterial)
					{
						TElXMLKeyInfoDSAData DSAData = new TElXMLKeyInfoDSAData(true, FCryptoProviderManager, null);
						
						object __tmpvar0__ = DSAData.FDSAKeyMaterial;
						SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
						DSAData.FDSAKeyMaterial = __tmpvar0__ as TElDSAKeyMaterial;
						DSAData.FDSAKeyMaterial = keyMaterial as TElDSAKeyMaterial;
						DSAData.Update();
						Add(DSAData);
					}
					else if (keyMaterial is TElRSAKeyMaterial)
					{
						TElXMLKeyInfoRSAData RSAData = new TElXMLKeyInfoRSAData(true, FCryptoProviderManager, null);
						
						object __tmpvar1__ = RSAData.FRSAKeyMaterial;
						SBUtils.__Global.FreeAndNil(ref __tmpvar1__);
						RSAData.FRSAKeyMaterial = __tmpvar1__ as TElRSAKeyMaterial;
						RSAData.FRSAKeyMaterial = keyMaterial as TElRSAKeyMaterial;
						RSAData.Update();
						Add(RSAData);
					}
					else
					{
						
						object __tmpvar2__ = keyMaterial;
						SBUtils.__Global.FreeAndNil(ref __tmpvar2__);
						keyMaterial = __tmpvar2__ as TElPublicKeyMaterial;
					}
				}
			}
		} // SetKeyData
		
		public int Count
		{
			get { return GetCount(); }
		}
		
		/// <summary>
		/// IndexerName makes the indexer appear as Items to other .NET languages; reads go through
		/// the bounds-checked GetItems.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElXMLKeyInfoItem this[int Index]
		{
			get { return GetItems(Index); }
		}
		
		/// <summary>
		/// Same result as the indexer, for callers that cannot use indexers.
		/// </summary>
		public TElXMLKeyInfoItem get_ItemsDefault(int Index)
		{
			return GetItems(Index);
		}
		
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
		
		/// <summary>
		/// Written as a KeyName child only when non-empty. SetKeyData does not reset it.
		/// </summary>
		public string KeyName
		{
			get { return FKeyName; }
			set { FKeyName = value; }
		}
		
		/// <summary>
		/// Written as the Id attribute only when non-empty.
		/// </summary>
		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}
	} // TElXMLKeyInfo
	
	/// <summary>
	/// One Reference: digest method and value, Id, Type, URI and a transform chain. It also holds
	/// the input that UpdateDigestValue hashes.
	/// </summary>
	public class TElXMLReference : TElXMLCustomElement
	{
		/// <summary>
		/// Numeric digest code, converted to and from the Algorithm URI by DigestMethodToURI and
		/// URIToDigestMethod. The constructor and Clear both reset it to 1.
		/// </summary>
		protected Int16 FDigestMethod;
		protected byte[] FDigestValue;
		protected string FID;
		protected string FRefType;
		protected string FURI;
		/// <summary>
		/// Has priority over URINode and URIStream when non-empty.
		/// </summary>
		protected byte[] FURIData;
		protected TElXMLDOMNode FURINode;
		protected Stream FURIStream;
		/// <summary>
		/// Stream position to start reading from. Each digest run seeks here first.
		/// </summary>
		protected Int64 FURIStreamOffset;
		/// <summary>
		/// Zero, or any value at or beyond the remaining length, means read to the end of the
		/// stream.
		/// </summary>
		protected Int64 FURIStreamCount;
		protected TElXMLTransformChain FTransformChain;
		/// <summary>
		/// Separates a missing URI attribute from URI="". SaveToXML writes the attribute whenever
		/// this is true, even with an empty value.
		/// </summary>
		protected bool FHasURI;
		/// <summary>
		/// Set only through the URIData property. It marks that data was given on purpose even if
		/// empty, which lets UpdateDigestValue hash empty input instead of failing.
		/// </summary>
		protected bool FURIDataFlag;
		
		/// <summary>
		/// Assigning any URI, including an empty one, also makes HasURI true.
		/// </summary>
		protected void SetURI(string Value)
		{
			FURI = Value;
			FHasURI = true;
		} // SetURI
		
		protected void SetURIData(byte[] Value)
		{
			FURIData = Value;
			FURIDataFlag = true;
		} // SetURIData
		
		/// <summary>
		/// Turning HasURI off also clears the URI, so the two cannot disagree.
		/// </summary>
		protected void SetHasURI(bool Value)
		{
			FHasURI = Value;
			if ( !(FHasURI) )
				FURI = "";
		} // SetHasURI
		
		internal void UpdateDigestValue(int Mode)
		{
			UpdateDigestValue(Mode, null, null);
		} // UpdateDigestValue
		
		/// <summary>
		/// Mode 1 rebuilds a prefixed URINode element as a copy with no prefix, placed in the
		/// element's in-scope default namespace. The attributes and children are deep-cloned into
		/// the copy, which is transformed with the original parent as context. This runs only when
		/// URIData is empty and a URI is set or the node is not a direct document child; otherwise
		/// the call returns and the digest is unchanged. Mode 2 reruns the normal digest with every
		/// Base64 transform in OldMode. Any other mode does nothing.
		/// </summary>
		internal void UpdateDigestValue(int Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			byte[] data = {};
			TElXMLDOMElement newNode;
			TElXMLDOMNode currNode;
			int i;
			bool flag;
			SBUtils.__Global.SetLength(ref data, 0);
			if (Mode == 1)
			{
				if (((URIData == null ? 0 : ((Array) URIData).Length) == 0) && (URINode != null) && (URINode is TElXMLDOMElement) && ((URINode as TElXMLDOMElement).Prefix != null && (URINode as TElXMLDOMElement).Prefix.Length > 0) && ((URINode as TElXMLDOMElement).GetCurrentNSURI("") != null && (URINode as TElXMLDOMElement).GetCurrentNSURI("").Length > 0) && ((FURI == null ? 0 : FURI.Length) > 0 || !(URINode.ParentNode is TElXMLDOMDocument)))
				{
					newNode = URINode.OwnerDocument.CreateElementNS((URINode as TElXMLDOMElement).GetCurrentNSURI(""), URINode.LocalName);
					for (i = 0; i <= (URINode as TElXMLDOMElement).Attributes.Count - 1; i++)
						newNode.Attributes.Add((URINode as TElXMLDOMElement).Attributes.get_ItemDefault(i).CloneNode(true));
					currNode = URINode.FirstChild;
					while (currNode != null)
					{
						newNode.AppendChild(currNode.CloneNode(true));
						currNode = currNode.NextSibling;
					}
					
					try
					{
						data = TransformChain.TransformData(newNode, URINode.ParentNode);
					}
					finally
					{
						
						object __tmpvar0__ = currNode;
						SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
						currNode = __tmpvar0__ as TElXMLDOMNode;
					}
				}
				else
					return;
				// In mode 1 an empty transform result is an error rather than a digest of nothing.
				if ((data == null ? 0 : ((Array) data).Length) <= 0)
					throw new EElXMLSecurityError("Transform chain returned no data.");
				FDigestValue = __Global.CalculateDigest(data, FDigestMethod, Manager, Prov);
			}
			else if (Mode == 2)
			{
				flag = false;
				// Marks every Base64 transform; if there is none, the normal digest already
				// applies and nothing is recomputed.
				for (i = 0; i <= FTransformChain.Count - 1; i++)
				{
					if (FTransformChain.get_TransformsDefault(i) is TElXMLBase64Transform)
					{
						(FTransformChain.get_TransformsDefault(i) as TElXMLBase64Transform).OldMode = true;
						flag = true;
					}
				}
				if ( !(flag) )
					return;
				try
				{
					UpdateDigestValue(Manager, Prov);
				}
				finally
				{
					// OldMode is reset in finally, so a failed digest does not leave the chain
					// switched.
					for (i = 0; i <= FTransformChain.Count - 1; i++)
					{
						if (FTransformChain.get_TransformsDefault(i) is TElXMLBase64Transform)
							(FTransformChain.get_TransformsDefault(i) as TElXMLBase64Transform).OldMode = false;
					}
				}
			}
		} // UpdateDigestValue
		
		public TElXMLReference() : base()
		{
			FDigestMethod = 1;
			FTransformChain = new TElXMLTransformChain("");
		} // Create
		
		/// <summary>
		/// Gives the copy its own cloned transform chain, but the digest bytes, URIData array and
		/// URINode are shared references. URIStream, its offset and count, and the URIData flag are
		/// not copied.
		/// </summary>
		public TElXMLReference Clone()
		{
			TElXMLReference result = default(TElXMLReference);
			result = new TElXMLReference();
			
			object __tmpvar0__ = result.FTransformChain;
			SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
			result.FTransformChain = __tmpvar0__ as TElXMLTransformChain;
			result.FTransformChain = FTransformChain.CloneTransforms("");
			result.FID = ID;
			result.FURI = URI;
			result.FHasURI = HasURI;
			result.FRefType = RefType;
			result.FDigestMethod = DigestMethod;
			result.FDigestValue = DigestValue;
			result.FURIData = URIData;
			result.FURINode = URINode;
			return result;
		} // Clone
		
		/// <summary>
		/// Resets the digest method to 1, empties the digest and strings, clears the transforms and
		/// drops both flags. URIData, URINode and URIStream are left as they are.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FDigestMethod = 1;
			SBUtils.__Global.SetLength(ref FDigestValue, 0);
			FID = "";
			FURI = "";
			FRefType = "";
			FTransformChain.Clear();
			FHasURI = false;
			FURIDataFlag = false;
		} // Clear
		
		/// <summary>
		/// Only the local name is checked, not the namespace. Transforms is optional, while
		/// DigestMethod and DigestValue are required. URIData and URINode are emptied at the end,
		/// so a digest input must be set again after loading before UpdateDigestValue is called.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement domElem;
			string strBase64;
			Clear();
			if (Element == null)
				throw new EElXMLError("No XML element available.");
			if (Element.LocalName != "Reference")
				throw new EElXMLError("Invalid XML element.");
			FXMLElement = Element;
			ID = Element["Id"];
			FRefType = Element["Type"];
			FURI = Element["URI"];
			// An empty value sets HasURI only when the attribute exists, so URI="" and a missing
			// URI stay distinct.
			if ((FURI == null ? 0 : FURI.Length) == 0)
				FHasURI = Element.GetAttributeNode("URI") != null;
			else
				FHasURI = true;
			domElem = __Global.FindChildElementSig(Element, "Transforms");
			if (domElem != null)
				FTransformChain.LoadFromXML(domElem);
			domElem = __Global.FindChildElementSig(Element, "DigestMethod");
			if (domElem == null)
				throw new EElXMLError(String.Format("XML element '{0}' not found.", "Reference\\DigestMethod"));
			FDigestMethod = __Global.URIToDigestMethod(domElem["Algorithm"]);
			domElem = __Global.FindChildElementSig(Element, "DigestValue");
			if (domElem == null)
				throw new EElXMLError(String.Format("XML element '{0}' not found.", "Reference\\DigestValue"));
			strBase64 = __Global.GetTextFromXMLElement(domElem);
			FDigestValue = __Global.ConvertFromBase64String(strBase64);
			SBUtils.__Global.SetLength(ref FURIData, 0);
			FURINode = null;
		} // LoadFromXML
		
		/// <summary>
		/// Writes children in the order Transforms, DigestMethod, DigestValue. Transforms is
		/// omitted when the chain is empty.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = default(TElXMLDOMElement);
			TElXMLDOMElement domElem = default(TElXMLDOMElement);
			if (Document == null)
				throw new EElXMLError("No XML document available.");
			result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Reference");
			FXMLElement = result;
			if (((FID != null) ? FID.Length : 0) > 0)
				result["Id"] = FID;
			if (((FRefType != null) ? FRefType.Length : 0) > 0)
				result["Type"] = FRefType;
			if (FHasURI)
				result["URI"] = FURI;
			if (FTransformChain.Count > 0)
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FTransformChain, Document);
				else
				{
					domElem = FTransformChain.SaveToXML(Document, Formatter);
					result.AppendChild(domElem);
				}
			}
			domElem = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
			domElem["Algorithm"] = __Global.DigestMethodToURI(FDigestMethod);
			if (Formatter != null)
				Formatter.AppendElement(result, domElem);
			else
				result.AppendChild(domElem);
			domElem = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestValue");
			if (Formatter != null)
				Formatter.AppendElementWithText(result, domElem, __Global.ConvertToBase64String(FDigestValue), 1);
			else
			{
				__Global.AddTextToXMLElement(__Global.ConvertToBase64String(FDigestValue), domElem);
				result.AppendChild(domElem);
			}
			return result;
		} // SaveToXML
		
		public void UpdateDigestValue()
		{
			UpdateDigestValue(null, null);
		} // UpdateDigestValue
		
		/// <summary>
		/// Input priority: non-empty URIData, then URINode, then URIStream, then empty URIData that
		/// was set on purpose. With none of these it throws "Reference require context".
		/// </summary>
		public void UpdateDigestValue(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			byte[] data = {};
			TElXMLDOMDocument document;
			TElXMLDOMNode currNode;
			TElXMLDOMNode newNode;
			TElXMLDOMNodeList nodeList;
			Int64 len;
			if ((URIData == null ? 0 : ((Array) URIData).Length) > 0)
				data = TransformChain.TransformData(URIData);
			else if (URINode != null)
			{
				// A set URI, or a node that is not a direct document child, is transformed as is.
				// Otherwise the node stands for the whole document.
				if (((FURI == null ? 0 : FURI.Length) > 0) || !(URINode.ParentNode is TElXMLDOMDocument))
					data = TransformChain.TransformData(URINode);
				else
				{
					document = URINode.ParentNode as TElXMLDOMDocument;
					currNode = document.FirstChild;
					bool PI = false;
					while (currNode != null)
					{
						if (currNode is TElXMLDOMProcessingInstruction)
						{
							PI = true;
							break;
						}
						currNode = currNode.NextSibling;
					}
					if ( !(PI) )
						data = TransformChain.TransformData(URINode);
					else
					{
						// When the document has top-level processing instructions, a temporary
						// element collects clones of them, each followed by a newline, together
						// with URINode in document order. Other top-level nodes such as comments
						// are left out, and the chain receives that node list.
						newNode = document.CreateElement("temp");
						currNode = document.FirstChild;
						while (currNode != null)
						{
							if (currNode == URINode)
								newNode.AppendChild(currNode.CloneNode(true));
							else if (currNode is TElXMLDOMProcessingInstruction)
							{
								newNode.AppendChild(currNode.CloneNode(true));
								newNode.AppendChild(document.CreateTextNode("\n"));
							}
							currNode = currNode.NextSibling;
						}
						
						nodeList = new TElXMLDOMNodeList(newNode, true);
						try
						{
							data = TransformChain.TransformData(nodeList);
						}
						finally
						{
							
							object __tmpvar0__ = nodeList;
							SBUtils.__Global.FreeAndNil(ref __tmpvar0__);
							nodeList = __tmpvar0__ as TElXMLDOMNodeList;
						}
					}
				}
			}
			else if (URIStream != null)
			{
				// Without transforms, the stream is hashed directly from the offset, limited by
				// the count.
				FURIStream.Position = FURIStreamOffset;
				if (TransformChain.Count == 0)
				{
					FDigestValue = __Global.CalculateDigest(FURIStream, FURIStreamCount, FDigestMethod, Manager, Prov);
					return;
				}
				
				// Otherwise the bytes are read into memory. For example, length 100 and offset 20
				// leave 80 bytes; a count of 50 reads 50, while a count of 0 or 200 reads 80. The
				// length is cast to Int32 and read with a single Read call.
				len = FURIStream.Length - FURIStream.Position;
				if ((FURIStreamCount > 0) && (FURIStreamCount < len))
					len = FURIStreamCount;
				SBUtils.__Global.SetLength(ref data, (Int32) len);
				FURIStream.Read(data, 0, (Int32) len);
				data = TransformChain.TransformData(data);
			}
			else if (((URIData == null ? 0 : ((Array) URIData).Length) == 0) && FURIDataFlag)
				data = TransformChain.TransformData(URIData);
			else
				throw new EElXMLSecurityError("Reference require context.");
			// Empty output is rejected only when URIData was never set through its property and
			// neither URINode nor URIStream is set. Otherwise an empty result is hashed.
			if (((data == null ? 0 : ((Array) data).Length) <= 0) && !(FURIDataFlag) && !(URINode != null) && (URIStream == null))
				throw new EElXMLSecurityError("Transform chain returned no data.");
			FDigestValue = __Global.CalculateDigest(data, FDigestMethod, Manager, Prov);
		} // UpdateDigestValue
		
		/// <summary>
		/// Read-only; the chain object is kept for the reference's lifetime and replaced only
		/// inside Clone.
		/// </summary>
		public TElXMLTransformChain TransformChain
		{
			get { return FTransformChain; }
		}
		
		public Int16 DigestMethod
		{
			get { return FDigestMethod; }
			set { FDigestMethod = value; }
		}
		
		/// <summary>
		/// Stores and returns the array reference itself, without copying it.
		/// </summary>
		public byte[] DigestValue
		{
			get { return FDigestValue; }
			set { FDigestValue = value; }
		}
		
		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}
		
		public string URI
		{
			get { return FURI; }
			set { SetURI(value); }
		}
		
		public string RefType
		{
			get { return FRefType; }
			set { FRefType = value; }
		}
		
		public bool HasURI
		{
			get { return FHasURI; }
			set { SetHasURI(value); }
		}
		
		/// <summary>
		/// Setting this marks the data as given on purpose, even when empty.
		/// </summary>
		public byte[] URIData
		{
			get { return FURIData; }
			set { SetURIData(value); }
		}
		
		public TElXMLDOMNode URINode
		{
			get { return FURINode; }
			set { FURINode = value; }
		}
		
		public Stream URIStream
		{
			get { return FURIStream; }
			set { FURIStream = value; }
		}
		
		public Int64 URIStreamOffset
		{
			get { return FURIStreamOffset; }
			set { FURIStreamOffset = value; }
		}
		
		public Int64 URIStreamCount
		{
			get { return FURIStreamCount; }
			set { FURIStreamCount = value; }
		}
	} // TElXMLReference
	
	/// <summary>
	/// Keeps references in insertion order. Clear only empties the list and does not dispose
	/// anything.
	/// </summary>
	public class TElXMLReferenceList
	{
		protected System.Collections.ArrayList FRefs;
		
		protected int GetCount()
		{
			int result = 0;
			result = FRefs.Count;
			return result;
		} // GetCount
		
		protected TElXMLReference GetReference(int Index)
		{
			TElXMLReference result = default(TElXMLReference);
			if ((Index >= 0) && (Index < Count))
				result = FRefs[Index] as TElXMLReference;
			else
				throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
			return result;
		} // GetReference
		
		public TElXMLReferenceList() : base()
		{
			FRefs = new System.Collections.ArrayList();
		} // Create
		
		/// <summary>
		/// Returns -1 for null, otherwise the new index.
		/// </summary>
		public int Add(TElXMLReference AReference)
		{
			int result = 0;
			if (AReference == null)
				result = -1;
			else
				result = FRefs.Add(AReference);
			return result;
		} // Add
		
		/// <summary>
		/// A null reference is ignored; an index outside 0..Count makes ArrayList.Insert throw.
		/// </summary>
		public void Insert(int Index, TElXMLReference AReference)
		{
			if (AReference != null)
				FRefs.Insert(Index, AReference);
		} // Insert
		
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FRefs.RemoveAt(Index);
			else
				throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
		} // Delete
		
		public virtual void Clear()
		{
			FRefs.Clear();
		} // Clear
		
		/// <summary>
		/// Returns -1 when the reference is not in the list.
		/// </summary>
		public int IndexOf(TElXMLReference AReference)
		{
			int result = 0;
			result = FRefs.IndexOf(AReference);
			return result;
		} // IndexOf
		
		public int Count
		{
			get { return GetCount(); }
		}
		
		[System.Runtime.CompilerServices.IndexerName("Reference")]
		public TElXMLReference this[int Index]
		{
			get { return GetReference(Index); }
		}
		
		public TElXMLReference get_ReferenceDefault(int Index)
		{
			return GetReference(Index);
		}
		
	} // TElXMLReferenceList
	
	/// <summary>
	/// Base class for key-info items. By default loading does nothing and saving returns null,
	/// which TElXMLKeyInfo.SaveToXML skips without adding anything.
	/// </summary>
	public class TElXMLKeyInfoItem
	{
		protected internal virtual void LoadFromXML(TElXMLDOMNode Element)
		{
		} // LoadFromXML
		
		protected internal virtual TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			TElXMLDOMNode result = default(TElXMLDOMNode);
			return result;
		} // SaveToXML
		
	} // TElXMLKeyInfoItem

} // SBXMLSec
