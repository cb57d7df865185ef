/*
 * Provides two helpers for building and reading signed XML. TElXMLFormatter wraps each DOM
 * insertion: when a format callback is set, it extends a slash-separated path of prefixed ancestor
 * names and a depth counter and calls the callback with them. Afterwards it restores both and
 * places any strings the callback returns as text around the inserted node. TElXMLDescriptorMap
 * keeps parallel lists of OIDs and their short descriptors, plus a separate list whose positions
 * give an order for OIDs. Every edit to the map switches it to Custom mode, while choosing ASN1 or
 * RFC reloads a preset table.
 */
using SBXMLCore;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Stream = System.IO.Stream;
using Byte = System.Byte;
using SByte = System.SByte;
using Word = System.UInt16;
using Integer = System.Int32;
using Cardinal = System.UInt32;
using Int64 = System.Int64;
using UInt64 = System.UInt64;
using LongInt = System.Int32;
using LongWord = System.UInt32;
using Char = System.Char;
using PChar = System.String;
using Real48 = System.Double;
using Single = System.Single;
using Double = System.Double;
using Extended = System.Double;
using Comp = System.Double;
using TSBString = System.String;
using Boolean = System.Boolean;
using Real = System.Double;
using POleVariant = System.Object;
using SBXMLDefs;
using SBXMLUtils;
using SBUtils;
using SBStrUtils;
using SBConstants;

namespace SBXMLSec
{
	public class TElXMLFormatter : TElXMLCustomFormatter
	{
		/// <summary>
		/// Depth passed to the callbacks; each insertion raises it by one around the callback and
		/// lowers it in a finally, so it returns to its prior value even if the callback throws.
		/// </summary>
		protected int FLevel;
		
		/// <summary>
		/// Slash-separated names of the elements above the insertion point, built by
		/// GetElementName, for example /ds:Signature/ds:SignedInfo.
		/// </summary>
		protected string FPath;
		
		protected TSBXMLFormatElementEvent FOnFormatElement;
		
		protected TSBXMLFormatTextEvent FOnFormatText;
		
		/// <summary>
		/// Maps a fixed set of namespace URIs to short prefixes joined to the local name, so an
		/// element Signature in the xmldsig namespace gives ds:Signature whatever prefix the
		/// document uses. The decrypt namespace keeps its full URI before the colon, any other
		/// namespace falls back to NodeName, and a null element gives the empty XML string.
		/// </summary>
		protected string GetElementName(TElXMLDOMElement Element)
		{
			string Result;
			if (Element == null) 
			{
				Result = SBXMLDefs.__Global.EmptyXMLString;
				return Result;
			}
			
			if (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") 
			{
				Result = "ds:" + Element.LocalName;
			}
			else
			{
				if (Element.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#") 
				{
					Result = "xenc:" + Element.LocalName;
				}
				else
				{
					if (Element.NamespaceURI == "http://www.w3.org/2002/07/decrypt#") 
					{
						Result = "http://www.w3.org/2002/07/decrypt#:" + Element.LocalName;
					}
					else
					{
						if (Element.NamespaceURI == "http://www.w3.org/2001/10/xml-exc-c14n#") 
						{
							Result = "ec:" + Element.LocalName;
						}
						else
						{
							if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#") 
							{
								Result = "xades_v111:" + Element.LocalName;
							}
							else
							{
								if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#") 
								{
									Result = "xades_v122:" + Element.LocalName;
								}
								else
								{
									if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#") 
									{
										Result = "xades_v132:" + Element.LocalName;
									}
									else if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#") 
									{
										Result = "xades_v141:" + Element.LocalName;
									}
									else
									{
										Result = Element.NodeName;
									}
								}
							}
						}
					}
				}
			}
			return Result;
		}
		
		public TElXMLFormatter() : base()
		{
			FPath = SBXMLDefs.__Global.EmptyXMLString;
			FLevel = 0;
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FPath);
			base.Destroy();
		}
		
		/// <summary>
		/// When OnFormatElement is set, the callback sees Child before it is attached, with
		/// Parent's path and the raised level; from Level 0 and an empty Path, a parent
		/// ds:Signature gives the callback level 1 and path /ds:Signature.
		/// </summary>
		public override void  AppendElement(TElXMLDOMElement Parent, TElXMLDOMElement Child)
		{
			if (FOnFormatElement != null) 
			{
				string NsPrefix;
				string NsPrefix2;
				NsPrefix = SBXMLDefs.__Global.EmptyXMLString;
				NsPrefix2 = SBXMLDefs.__Global.EmptyXMLString;
				string OldPath = FPath;
				try 
				{
					FPath = FPath + "/" + GetElementName(Parent);
					FLevel++;
					try 
					{
						FOnFormatElement(this, Child, FLevel, FPath, ref NsPrefix, ref NsPrefix2);
					}
					finally
					{
						FPath = OldPath;
						FLevel--;
					}

					// The first returned string goes into Parent before Child is appended, so it
					// becomes text preceding Child; the second is added inside Child after the
					// append, after Child's existing content.
					if (NsPrefix != null && NsPrefix.Length > 0) 
					{
						SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix, Parent);
					}
					
					Parent.AppendChild(Child);
					if (NsPrefix2 != null && NsPrefix2.Length > 0) 
					{
						SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix2, Child);
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref NsPrefix);
					SBUtils.__Global.ReleaseString(ref NsPrefix2);
					SBUtils.__Global.ReleaseString(ref OldPath);
				}

			}
			else
			{
				Parent.AppendChild(Child);
			}
		}

		/// <summary>
		/// Child serialises itself through this formatter inside the raised scope, so nested
		/// insertions it makes see a deeper path and level. A null Parent leaves the path
		/// unextended but still raises the level, and the result is returned without being
		/// attached.
		/// </summary>
		public override TElXMLDOMElement AppendElement(TElXMLDOMElement Parent, TElXMLCustomElement Child, TElXMLDOMDocument Document)
		{
			TElXMLDOMElement Result = null;

			if (FOnFormatElement != null) 
			{
				string NsPrefix, NsPrefix2;

				NsPrefix = SBXMLDefs.__Global.EmptyXMLString;
				NsPrefix2 = SBXMLDefs.__Global.EmptyXMLString;
				string OldPath = FPath;
				try 
				{
					if (Parent != null) 
					{
						FPath = FPath + "/" + GetElementName(Parent);
					}
					FLevel++;
					try 
					{
						Result = Child.SaveToXML(Document, this);
						// Returning here still runs both finally blocks, so path and level are
						// restored; the callback is skipped for a null result.
						if (Result == null) 
						{
							Result = null;
							return Result;
						}
						
						FOnFormatElement(this, Result, FLevel, FPath, ref NsPrefix, ref NsPrefix2);
					}
					finally
					{
						FPath = OldPath;
						FLevel--;
					}

					if (Parent != null) 
					{
						if (NsPrefix != null && NsPrefix.Length > 0) 
						{
							SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix, Parent);
						}

						Parent.AppendChild(Result);
					}

					if (NsPrefix2 != null && NsPrefix2.Length > 0) 
					{
						SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix2, Result);
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref NsPrefix);
					SBUtils.__Global.ReleaseString(ref NsPrefix2);
					SBUtils.__Global.ReleaseString(ref OldPath);
				}

			}
			else
			{
				Result = Child.SaveToXML(Document, this);
				if (Parent != null && Result != null) 
				{
					Parent.AppendChild(Result);
				}
			}

			return Result;
		}

		/// <summary>
		/// Either callback turns on path tracking. Text is added to Child before the element
		/// callback runs, and AppendText extends the path again. From Level 0, a parent
		/// ds:SignedInfo and child ds:DigestValue give the text callback level 2 and path
		/// /ds:SignedInfo/ds:DigestValue, and the element callback level 1 and path /ds:SignedInfo.
		/// </summary>
		public override void  AppendElementWithText(TElXMLDOMElement Parent, TElXMLDOMElement Child, string ChildText, short ChildTextType)
		{
			if (FOnFormatElement != null || FOnFormatText != null) 
			{
				string NsPrefix, NsPrefix2;
				NsPrefix = SBXMLDefs.__Global.EmptyXMLString;
				NsPrefix2 = SBXMLDefs.__Global.EmptyXMLString;
				string OldPath = FPath;
				try 
				{
					FPath = FPath + "/" + GetElementName(Parent);
					FLevel++;
					try 
					{
						AppendText(Child, ChildText, ChildTextType);

						if (FOnFormatElement != null) 
						{
							FOnFormatElement(this, Child, FLevel, FPath, ref NsPrefix, ref NsPrefix2);
						}
					}
					finally
					{
						FPath = OldPath;
						FLevel--;
					}

					if (NsPrefix != null && NsPrefix.Length > 0) 
					{
						SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix, Parent);
					}

					Parent.AppendChild(Child);
					if (NsPrefix2 != null && NsPrefix2.Length > 0) 
					{
						SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix2, Child);
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref NsPrefix);
					SBUtils.__Global.ReleaseString(ref NsPrefix2);
					SBUtils.__Global.ReleaseString(ref OldPath);
				}

			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(ChildText, Child);
				Parent.AppendChild(Child);
			}
		}

		/// <summary>
		/// The text callback can replace the text through its ref argument; whatever it leaves in
		/// NewText is what reaches AddTextToXMLElement.
		/// </summary>
		public override void  AppendText(TElXMLDOMElement Parent, string Text, short TextType)
		{
			if (FOnFormatText != null) 
			{
				string NewText = Text;
				string OldPath = FPath;
				try 
				{
					FPath = FPath + "/" + GetElementName(Parent);
					FLevel++;
					try 
					{
						FOnFormatText(this, ref NewText, TextType, FLevel, FPath);
					}
					finally
					{
						FPath = OldPath;
						FLevel--;
					}

					SBXMLUtils.__Global.AddTextToXMLElement(NewText, Parent);
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref NewText);
					SBUtils.__Global.ReleaseString(ref OldPath);
				}
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(Text, Parent);
			}
		}
		
		/// <summary>
		/// Works like the custom AppendElement, but the serialised child goes before ChildRef; the
		/// first callback string is inserted before ChildRef first, so it ends up directly before
		/// the new child.
		/// </summary>
		public override void  InsertBefore(TElXMLDOMElement Parent, TElXMLDOMNode ChildRef, TElXMLCustomElement Child, TElXMLDOMDocument Document)
		{
			if (FOnFormatElement != null) 
			{
				TElXMLDOMElement ChildE;
				string NsPrefix, NsPrefix2;
				
				NsPrefix = SBXMLDefs.__Global.EmptyXMLString;
				NsPrefix2 = SBXMLDefs.__Global.EmptyXMLString;

				string OldPath = FPath;
				try 
				{
					FPath = FPath + "/" + GetElementName(Parent);
					FLevel++;
					try 
					{
						ChildE = Child.SaveToXML(Document, this);
						FOnFormatElement(this, ChildE, FLevel, FPath, ref NsPrefix, ref NsPrefix2);
					}
					finally
					{
						FPath = OldPath;
						FLevel--;
					}

					if (NsPrefix != null && NsPrefix.Length > 0) 
					{
						SBXMLUtils.__Global.InsertTextBeforeXMLElement(NsPrefix, Parent, ChildRef);
					}
					
					Parent.InsertBefore(ChildE, ChildRef);
					if (NsPrefix2 != null && NsPrefix2.Length > 0) 
					{
						SBXMLUtils.__Global.AddTextToXMLElement(NsPrefix2, ChildE);
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref NsPrefix);
					SBUtils.__Global.ReleaseString(ref NsPrefix2);
					SBUtils.__Global.ReleaseString(ref OldPath);
				}

			}
			else
			{
				Parent.InsertBefore(Child.SaveToXML(Document, this), ChildRef);
			}
		}
		
		public override void  Clear()
		{
			FLevel = 0;
			FPath = SBXMLDefs.__Global.EmptyXMLString;
		}
		
		/// <summary>
		/// Push and Pop let callers move the path by hand. Push always raises the level but adds a
		/// segment only for a non-null element, while Pop always lowers the level and cuts the last
		/// segment whether or not Push added one.
		/// </summary>
		public override void  Push(TElXMLDOMElement Element)
		{
			FLevel++;
			if (Element != null) 
			{
				FPath = FPath + "/" + GetElementName(Element);
			}
		}
		
		public override void  Pop()
		{
			FLevel--;
			
			int i;
			// Scans back to the last slash and keeps everything before it:
			// /ds:Signature/ds:SignedInfo becomes /ds:Signature, and a path with no slash becomes
			// empty.
			i = (FPath != null?FPath.Length:0) - 1;
			while ((i >= 0) && !(FPath[i] == '/'))
			{
				i--;
			}
			
			if (i >= 0)
			{
				FPath = SBStrUtils.__Global.StringSubstring(FPath, 0, i - 0);
			}			
			else
			{
				FPath = "";
			}
		}
		
		public TSBXMLFormatElementEvent OnFormatElement
		{
			get { return FOnFormatElement; }
			set { FOnFormatElement = value; }
		}
		
		public TSBXMLFormatTextEvent OnFormatText
		{
			get { return FOnFormatText; }
			set { FOnFormatText = value; }
		}
		
		public new int Level
		{
			get { return FLevel; }
			set { FLevel = value; }
		}

		public new string Path
		{
			get { return FPath; }
			set { FPath = value; }
		}
	}
	
	/// <summary>
	/// FOIDs and FDescriptors stay index-aligned, one descriptor per entry, and the same OID may
	/// appear several times with different descriptors. FOrders is independent: an OID's position
	/// in it is its order, and empty arrays fill unused positions.
	/// </summary>
	public class TElXMLDescriptorMap : TSBDisposableBase
	{
		#region Fields
		protected TElByteArrayList FOIDs;
		
		protected TElByteArrayList FOrders;
		
		protected SBStringList.TElStringList FDescriptors;
		
		protected TElXMLRDNCompatibilityMode FCompatibilityMode;
		
		protected string FSeparator;
		
		protected Boolean FReverseOrder;
		#endregion

		protected int GetCount()
		{
			return FOIDs.Count;
		}
		
		/// <summary>
		/// Loading a preset goes through ClearOIDs, ClearOrders and Add, each of which sets Custom,
		/// so the chosen mode is stored only at the end; choosing Custom just empties the lists.
		/// ASN1 and RFC load the same OIDs but list ST and S in opposite order, and only RFC fills
		/// the order list.
		/// </summary>
		protected void SetCompatibilityMode(TElXMLRDNCompatibilityMode Value)
		{
			if (FCompatibilityMode == Value)
				return ;

			ClearOIDs();
			ClearOrders();
			
			if (Value == TElXMLRDNCompatibilityMode.ASN1)
			{
				Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, "CN");
				Add(SBConstants.__Global.SB_CERT_OID_COUNTRY, "C");
				Add(SBConstants.__Global.SB_CERT_OID_ORGANIZATION, "O");
				Add(SBConstants.__Global.SB_CERT_OID_ORGANIZATION_UNIT, "OU");
				Add(SBConstants.__Global.SB_CERT_OID_EMAIL, "E");
				Add(SBConstants.__Global.SB_CERT_OID_EMAIL, "EMAIL");
				Add(SBConstants.__Global.SB_CERT_OID_EMAIL, "EMAILADDRESS");
				Add(SBConstants.__Global.SB_CERT_OID_LOCALITY, "L");
				Add(SBConstants.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "ST");
				Add(SBConstants.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "S");
				Add(SBConstants.__Global.SB_CERT_OID_STREET_ADDRESS, "STREET");
				Add(SBConstants.__Global.SB_CERT_OID_USER_ID, "UID");
				Add(SBConstants.__Global.SB_CERT_OID_DOMAIN_COMPONENT, "DC");
			}
			else
			{
				if (Value == TElXMLRDNCompatibilityMode.RFC)
				{
					Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, "CN");
					Add(SBConstants.__Global.SB_CERT_OID_COUNTRY, "C");
					Add(SBConstants.__Global.SB_CERT_OID_ORGANIZATION, "O");
					Add(SBConstants.__Global.SB_CERT_OID_ORGANIZATION_UNIT, "OU");
					Add(SBConstants.__Global.SB_CERT_OID_EMAIL, "E");
					Add(SBConstants.__Global.SB_CERT_OID_EMAIL, "EMAIL");
					Add(SBConstants.__Global.SB_CERT_OID_EMAIL, "EMAILADDRESS");
					Add(SBConstants.__Global.SB_CERT_OID_LOCALITY, "L");
					Add(SBConstants.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "S");
					Add(SBConstants.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "ST");
					Add(SBConstants.__Global.SB_CERT_OID_STREET_ADDRESS, "STREET");
					Add(SBConstants.__Global.SB_CERT_OID_USER_ID, "UID");
					Add(SBConstants.__Global.SB_CERT_OID_DOMAIN_COMPONENT, "DC");
					
					// Each call finds Index equal to the current count, so the OID is appended
					// with no padding, giving email order 0 and country order 6.
					SetOrder(0, SBConstants.__Global.SB_CERT_OID_EMAIL);
					SetOrder(1, SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
					SetOrder(2, SBConstants.__Global.SB_CERT_OID_ORGANIZATION_UNIT);
					SetOrder(3, SBConstants.__Global.SB_CERT_OID_ORGANIZATION);
					SetOrder(4, SBConstants.__Global.SB_CERT_OID_LOCALITY);
					SetOrder(5, SBConstants.__Global.SB_CERT_OID_STATE_OR_PROVINCE);
					SetOrder(6, SBConstants.__Global.SB_CERT_OID_COUNTRY);
				}
			}
			FCompatibilityMode = Value;
		}
		

		public byte[] GetOID(int Index)
		{
			byte[] Result;
			if ((Index >= 0) && (Index < FOIDs.Count))
			{
				Result = FOIDs[Index];
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
			return Result;
		}
		
		public string GetDescriptor(int Index)
		{
			string Result;
			if ((Index >= 0) && (Index < FDescriptors.Count))
			{
				Result = FDescriptors.get_Strings(Index);
			}
			else
			{
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			}
			return Result;
		}
		
		/// <summary>
		/// The mode is set to Custom first so that SetCompatibilityMode does not return early and
		/// does load the RFC table.
		/// </summary>
		public TElXMLDescriptorMap() : base()
		{
			FOIDs = new TElByteArrayList();
			FOrders = new TElByteArrayList();
			FDescriptors = new SBStringList.TElStringList();
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			SetCompatibilityMode(TElXMLRDNCompatibilityMode.RFC);
			FReverseOrder = true;
			FSeparator = ", ";
		}
		
		public override void Destroy()
		{
			// FreeAndNil takes an object by reference, and a ref argument must match that type
			// exactly, so each field goes through a temporary and is read back afterwards.
			object tempFOIDs = FOIDs;
			SBUtils.__Global.FreeAndNil(ref tempFOIDs);
			FOIDs = (TElByteArrayList) tempFOIDs;
			object tempFOrders = FOrders;
			SBUtils.__Global.FreeAndNil(ref tempFOrders);
			FOrders = (TElByteArrayList) tempFOrders;
			object tempFDescriptors = FDescriptors;
			SBUtils.__Global.FreeAndNil(ref tempFDescriptors);
			FDescriptors = (SBStringList.TElStringList) tempFDescriptors;
			SBUtils.__Global.ReleaseString(ref FSeparator);
			base.Destroy();
		}
		
		/// <summary>
		/// Null or empty OIDs are ignored. The OID is cloned, so later changes to the caller's
		/// array do not reach the map; duplicates are not checked.
		/// </summary>
		public void Add(byte[] OID, string Descriptor)
		{
			if (OID == null || OID.Length == 0)
				return ;
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			FOIDs.Add(SBUtils.__Global.CloneArray(OID));
			FDescriptors.Add(Descriptor);
		}
		
		public void ClearOID(byte[] OID)
		{
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			int i = FOIDs.Count - 1;
			// Walks from the end so that RemoveAt, which shifts later entries down, never skips an
			// entry not yet checked. Only the OID and descriptor lists are touched; the order list
			// keeps the OID.
			while (i >= 0)
			{
				if (SBUtils.__Global.CompareContent(FOIDs[i], OID))
				{
					RemoveAt(i);
				}
				
				i--;
			}
		}
		
		public void RemoveAt(int Index)
		{
			// A negative index is ignored; both lists lose the same index so they stay aligned.
			if (Index >= 0)
			{
				FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
				FOIDs.Delete(Index);
				FDescriptors.RemoveAt(Index);
			}
		}
		
		/// <summary>
		/// Looks the OID up with the list's own IndexOf and returns the descriptor at that index,
		/// or the empty XML string when it is absent.
		/// </summary>
		public string FindDescriptor(byte[] OID)
		{
			string Result;
			int Index = FOIDs.IndexOf(OID);
			if (Index >= 0)
			{
				Result = FDescriptors.get_Strings(Index);
			}
			else
			{
				Result = SBXMLDefs.__Global.EmptyXMLString;
			}
			return Result;
		}
		
		public byte[] FindOID(string Descriptor)
		{
			byte[] Result;
			int Index = FDescriptors.IndexOf(Descriptor);
			if (Index >= 0)
			{
				Result = FOIDs[Index];
			}
			else
			{
				Result = SBUtils.__Global.EmptyArray();
			}
			return Result;
		}
		
		public void ClearOIDs()
		{
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			FOIDs.Clear();
			FDescriptors.Clear();
		}
		
		public void ClearOrders()
		{
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			FOrders.Clear();
		}
		
		/// <summary>
		/// Returns the position of the first entry whose bytes equal OID, which is its order, or -1
		/// when no entry matches.
		/// </summary>
		public int GetOrder(byte[] OID)
		{
			int Result = -1;
			int Index;
			int stop = FOrders.Count;
			Index = 0;
			if (Index < stop)
				do 
				{
					if (SBUtils.__Global.CompareContent(FOrders[Index], OID))
					{
						Result = Index;
						break;
					}
					
					Index++;
				} while(Index != stop);
			return Result;
		}
		
		/// <summary>
		/// A negative Index appends OID. An Index inside the list leaves an equal entry alone,
		/// fills an empty placeholder, or inserts OID and shifts later entries up. An Index past
		/// the end pads with placeholders when the gap is under 256, then appends. With two entries
		/// and Index 5, three placeholders fill positions 2 to 4 and OID lands at 5; with a larger
		/// gap, OID lands at the current end. OID is stored as passed, not cloned.
		/// </summary>
		public void SetOrder(int Index, byte[] OID)
		{
			int I;
			int stop;
			
			if (OID == null || OID.Length == 0)
				return ;
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			if (Index < 0)
			{
				FOrders.Add(OID);
				Index = FOrders.Count - 1;
			}
			else
			{
				if (Index < FOrders.Count)
				{
					if (!SBUtils.__Global.CompareContent(FOrders[Index], OID))
					{
						if (SBUtils.__Global.CompareContent(FOrders[Index], SBUtils.__Global.EmptyArray()))
						{
							FOrders[Index] = OID;
						}
						else
						{
							FOrders.Insert(Index, OID);
						}
					}
				}
				else
				{
					if (Index - FOrders.Count < 256)
					{
						stop = Index - FOrders.Count - 1;
						I = 0;
						if (I <= stop)
							do 
							{
								FOrders.Add(SBUtils.__Global.EmptyArray());
								I++;
							} while(I <= stop);
					}
					FOrders.Add(OID);
				}
			}
			
			// Any equal entry after Index is removed, so OID keeps the order just set; equal
			// entries before Index stay.
			stop = Index + 1;
			I = FOrders.Count - 1;
			if (I >= stop)
				do 
				{
					if (SBUtils.__Global.CompareContent(FOrders[I], OID))
					{
						FOrders.Delete(I);
					}
					
					I--;
				} while(I >= stop);
		}
		
		public TElXMLRDNCompatibilityMode CompatibilityMode
		{
			get { return FCompatibilityMode; }
			set	{ SetCompatibilityMode(value); }
		}

		public Boolean ReverseOrder
		{
			get { return FReverseOrder; }
			set { FReverseOrder = value; }
		}
		
		public string Separator
		{
			get { return FSeparator; }
			set { FSeparator = value; }
		}
		
		public int Count
		{
			get { return GetCount(); }
		}
		
		#region Indexers
		/// <summary>
		/// Exposes GetOID as an indexer named OID; like get_Descriptor, it throws error 724995 for
		/// an index out of range.
		/// </summary>
		[IndexerName("OID")]
		public byte[] this[int Index]
		{
			get { return GetOID(Index); }
		}
		
		[SpecialName]
		public string get_Descriptor(int Index) { return GetDescriptor(Index); }
		#endregion
	}
}
