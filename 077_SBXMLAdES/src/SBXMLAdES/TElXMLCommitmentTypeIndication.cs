using System.Runtime.CompilerServices;

using SBUtils;
namespace SBXMLAdES {
using System;

using SBStringList;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLUtils;

#if SBX_PUBLIC_DOCS
/// <summary>Implements the semantics of the &lt;<c><![CDATA[CommitmentTypeIndication]]></c>&gt; element.</summary>
/// <remarks>
/// <para>The <see cref="TElXMLCommitmentTypeIndication"/> class implements semantics of the 
///  &lt;<c><![CDATA[CommitmentTypeIndication]]></c>&gt; XML element. This element provides an indication that the
///  signature was created to indicate a particular type of commitment by the signer. For example, it can indicate that the
///  signer is attesting to having seen the content that was signed, or that the signer is approving or sending the content that
///  was signed.</para>
/// </remarks>
#endif
public class TElXMLCommitmentTypeIndication : TElXMLAdESElement {
	/// <summary>Holds a value indicating whether all data objects are signed.</summary>
	/// <remarks>
	/// <para>The field holds a value indicating whether all data objects are signed.</para>
	/// </remarks>
	/// <seealso cref="CommitmentTypeId" />
	/// <seealso cref="CommitmentTypeQualifiers" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	protected bool FAllSignedDataObjects;
	/// <summary>Holds the value of <c><![CDATA[CommitmentTypeId]]></c> element (<see cref="TElXMLObjectIdentifier" />) of the current 
	///  <c><![CDATA[CommitmentTypeIndication]]></c> element.</summary>
	/// <remarks>
	/// <para>The field holds the &lt;<c><![CDATA[CommitmentTypeId]]></c>&gt; element of the 
	///  current class. It can be empty if it is not explicitly specified (for example, by using the <see cref="LoadFromXML"/>
	///  method).</para>
	/// </remarks>
	/// <seealso cref="AllSignedDataObjects" />
	/// <seealso cref="CommitmentTypeQualifiers" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	protected TElXMLObjectIdentifier FCommitmentTypeId;
	/// <summary>Holds the list of XML elements of the
	///  <see cref="TElXMLCommitmentTypeQualifier">TElXMLCommitmentTypeQualifier</see> class.</summary>
	/// <remarks>
	/// <para>The field holds the list of XML elements of the 
	///  <see cref="TElXMLCommitmentTypeQualifier">TElXMLCommitmentTypeQualifier</see> class. Each element corresponds to a
	///  &lt;<c><![CDATA[CommitmentTypeQualifier]]></c>&gt; element of the current &lt;<c><![CDATA[CommitmentTypeIndication]]></c>&gt; 
	///  element class. The list can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method).</para>
	/// </remarks>
	/// <seealso cref="AllSignedDataObjects" />
	/// <seealso cref="CommitmentTypeId" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	protected TElXMLAnyTypeList FCommitmentTypeQualifiers;
	/// <summary>Holds the list of <c><![CDATA[ObjectReference]]></c> values.</summary>
	/// <remarks>
	/// <para>The field holds the list of strings. Each string corresponds to a &lt;<c><![CDATA[ObjectReference]]></c>&gt; 
	///  element of the current &lt;<c><![CDATA[CommitmentTypeIndication]]></c>&gt; element class. The list can be empty if it is not  
	///  explicitly specified (for example, by using the <see cref="LoadFromXML"/> method).</para>
	/// </remarks>
	/// <seealso cref="AllSignedDataObjects" />
	/// <seealso cref="CommitmentTypeId" />
	/// <seealso cref="CommitmentTypeQualifiers" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	protected TElStringList FObjectReference;

	/// <summary>Creates an instance of the <see cref="TElXMLCommitmentTypeIndication" /> class.</summary>
	/// <param name="AVersion">
	/// <para>The version the element is created for.</para>
	/// </param>
	/// <remarks>
	/// <para>The constructor creates an instance of the <c><![CDATA[TElXMLCommitmentTypeIndication]]></c> class.</para>
	/// </remarks>
	public TElXMLCommitmentTypeIndication(short AVersion) : this(AVersion, "CommitmentTypeIndication", false) {}

  /// <summary>Creates an instance of the <see cref="TElXMLCommitmentTypeIndication" /> class.</summary>
  /// <param name="AVersion">
  /// <para>The version the element is created for.</para>
  /// </param>
  /// <param name="AName">
  /// <para>The element name.</para>
  /// </param>
  /// <remarks>
  /// <para>The constructor creates an instance of the <c><![CDATA[TElXMLCommitmentTypeIndication]]></c> class.</para>
  /// </remarks>
  public TElXMLCommitmentTypeIndication(short AVersion, string AName) : this(AVersion, AName, false) {}

  /// <summary>Creates an instance of the <see cref="TElXMLCommitmentTypeIndication" /> class.</summary>
  /// <param name="AVersion">
  /// <para>The version the element is created for.</para>
  /// </param>
  /// <param name="AName">
  /// <para>The element name.</para>
  /// </param>
  /// <param name="SupportedV141">
  /// <para><c><![CDATA[True]]></c>, if version 1.4.1 is supported.</para>
  /// </param>
  public TElXMLCommitmentTypeIndication(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141) {
		FCommitmentTypeId = new TElXMLObjectIdentifier(AVersion, "CommitmentTypeId");
		FCommitmentTypeQualifiers = new TElXMLAnyTypeList();
		FObjectReference = new TElStringList();
		FAllSignedDataObjects = false;
  }
#if SBX_PUBLIC_DOCS
  /// <summary>Implements the <c><![CDATA[Destroy]]></c> method.</summary>
  /// <remarks>
  /// <para>Call the <see cref="Destroy"/> method to destroy an instance of the <c><![CDATA[TElXMLCommitmentTypeIndication]]></c> 
  ///  class.</para>
  /// </remarks>
#endif
  public override void Destroy() {
    object v = FObjectReference;
		SBUtils.__Global.FreeAndNil(ref v);
    FObjectReference = (TElStringList)v;
    v = FCommitmentTypeId;
		SBUtils.__Global.FreeAndNil(ref v);
    FCommitmentTypeId = (TElXMLObjectIdentifier)v;
    v = FCommitmentTypeQualifiers;
		SBUtils.__Global.FreeAndNil(ref v);
    FCommitmentTypeQualifiers = (TElXMLAnyTypeList)v;
    base.Destroy();
  }
#if SBX_PUBLIC_DOCS
  /// <summary>Clears all private data.</summary>
  /// <remarks>
  /// <para>The <see cref="Clear"/> method clears all private data.</para>
  /// </remarks>
#endif
public override void Clear() {
    base.Clear();
    FCommitmentTypeId.Clear();
    FCommitmentTypeQualifiers.Clear();
    FObjectReference.Clear();
    FAllSignedDataObjects = false;
  }
#if SBX_PUBLIC_DOCS
  /// <summary>Checks whether the element is empty and holds no useful data.</summary>
  /// <returns>
  /// <c><![CDATA[True]]></c>, if the element is empty and holds no useful data; <c><![CDATA[false]]></c>, if otherwise.
  /// </returns>
  /// <remarks>
  /// <para>The <see cref="IsEmpty"/> method checks whether this element is empty and holds no useful data.</para>
  /// </remarks>
#endif
  public override bool IsEmpty() {
    return !FAllSignedDataObjects && FCommitmentTypeId.IsEmpty() && FCommitmentTypeQualifiers.Count == 0 && ((System.Collections.ArrayList)FObjectReference).Count == 0;
  }
#if SBX_PUBLIC_DOCS
  /// <summary>Loads the data from an XML element.</summary>
  /// <param name="Element">
  /// <para>The element to load the data from.</para>
  /// </param>
  /// <remarks>
  /// <para>The <see cref="LoadFromXML"/> method loads the data from an XML element.</para>
  /// </remarks>
	/// <exception cref="SBXMLDefs.EElXMLAdESError">Thrown if the element has an unexpected name or namespace.</exception>
	/// <exception cref="SBXMLDefs.EElXMLAdESError">Thrown if no element is given.</exception>
#endif
public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element) {
		Clear();

		if (Element == null)
		{
			throw new SBXMLDefs.EElXMLAdESError(725003, "No XML element available.");
		}

		if (!(Element is TElXMLDOMElement) || SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) || Element.NamespaceURI != FNamespaceURI)
		{
			throw new SBXMLDefs.EElXMLAdESError(725009, "Invalid XML element.");
		}

		// load inner elements
		FXMLElement = Element;
		var element1 = SBXMLSec.__Global.FindChildElementXAdES(Element, "CommitmentTypeId", FNamespaceURI);
		if (element1 != null) {
			FCommitmentTypeId.LoadFromXML(element1);
		}
		element1 = SBXMLSec.__Global.FindChildElementXAdES(Element, "AllSignedDataObjects", FNamespaceURI);
		if (element1 != null) {
			FAllSignedDataObjects = true;
		}
		var node = Element.FirstChild;
		while (node != null) {
			if ((node.NodeType == (System.UInt32)TElXMLNodeType.ntElement) && SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "objectreference") {
				FObjectReference.Add(SBXMLUtils.__Global.GetStrictTextFromXMLElement(node as TElXMLDOMElement));
			}
			node = node.NextSibling;
		}
		element1 = SBXMLSec.__Global.FindChildElementXAdES(Element, "CommitmentTypeQualifiers", FNamespaceURI);
		if (element1 != null) {
			node = element1.FirstChild;
			while (node != null) {
				if ((node.NodeType == (System.UInt32)TElXMLNodeType.ntElement) && SBStrUtils.__Global.StringToLowerInvariant(node.LocalName) == "commitmenttypequalifier") {
					var res2 = new TElXMLCommitmentTypeQualifier(FVersion);
					try {
						res2.LoadFromXML(node as TElXMLDOMElement);
						FCommitmentTypeQualifiers.Add(res2);
					} catch (System.Exception) {
						object v = res2;
						SBUtils.__Global.FreeAndNil(ref v);
						throw;
					}
				}
				node = node.NextSibling;
			}
		}
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Saves the data to an XML element.</summary>
  /// <param name="Document">
  /// <para>The owner document for the element being created.</para>
  /// </param>
  /// <param name="Formatter">
  /// <para>The custom formatter of XML elements. If not <c><![CDATA[null]]></c> (<c><![CDATA[Nil]]></c>), the new element
  ///  will be created using the <see cref="TElXMLCustomFormatter.AppendElement"/> or 
  ///  <see cref="TElXMLCustomFormatter.AppendElementWithText"/> method.</para>
  /// </param>
  /// <returns>
  /// <para>The created element.</para>
  /// </returns>
  /// <remarks>
  /// <para>The <see cref="SaveToXML"/> method saves the data to an XML element.</para>
  /// </remarks>
	/// <exception cref="SBXMLDefs.EElXMLAdESError">Thrown if no document is given.</exception>
  /// <seealso cref="IsEmpty" />
#endif
public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter) {
		if (Document == null)
		{
			throw new SBXMLDefs.EElXMLAdESError(725002, "No XML document available.");
		}

		// create and fill the element
		TElXMLDOMElement tmpElem;
		TElXMLDOMElement tmpElem2;
		int j;
		var result = Document.CreateElementNS(FNamespaceURI, FName);
		FXMLElement = result;
		if (Formatter != null) {
			Formatter.AppendElement(result, FCommitmentTypeId, Document);
		} else {
			tmpElem = FCommitmentTypeId.SaveToXML(Document);
			result.AppendChild(tmpElem);
		}
		if (FAllSignedDataObjects) {
			tmpElem = Document.CreateElementNS(FNamespaceURI, "AllSignedDataObjects");
			if (Formatter != null) {
				Formatter.AppendElement(result, tmpElem);
			} else {
				result.AppendChild(tmpElem);
			}
		} else {
			j = ((System.Collections.ArrayList)FObjectReference).Count - 1;
			for (int i = 0; i <= j; ++i)
			{
				tmpElem = Document.CreateElementNS(FNamespaceURI, "ObjectReference");
				if (Formatter != null) {
					Formatter.AppendElementWithText(result, tmpElem, FObjectReference.get_Strings(i), 0);
				} else {
					SBXMLUtils.__Global.AddTextToXMLElement(FObjectReference.get_Strings(i), tmpElem);
					result.AppendChild(tmpElem);
				}
			}
		}
		if (FCommitmentTypeQualifiers.Count > 0) {
			tmpElem = Document.CreateElementNS(FNamespaceURI, "CommitmentTypeQualifiers");
			if (Formatter != null)
			{
				Formatter.Push(result);
			}
			j = FCommitmentTypeQualifiers.Count - 1;
			for (int i = 0; i <= j; ++i)
			{
				FCommitmentTypeQualifiers[i].FName = "CommitmentTypeQualifier";
				if (Formatter != null) {
					Formatter.AppendElement(tmpElem, FCommitmentTypeQualifiers[i], Document);
				} else {
					tmpElem2 = FCommitmentTypeQualifiers[i].SaveToXML(Document);
					tmpElem.AppendChild(tmpElem2);
				}
			}
			if (Formatter != null) {
				Formatter.Pop();
				Formatter.AppendElement(result, tmpElem);
			} else {
				result.AppendChild(tmpElem);
			}
		}
		return result;
	}

#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves or sets a value indicating whether all data objects signed.</summary>
	/// <returns>
	/// <para><c><![CDATA[True]]></c>, if all data objects are signed; <c><![CDATA[false]]></c>, if otherwise.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="AllSignedDataObjects"/> property retrieves or sets a value indicating whether all data objects signed.</para>
	/// </remarks>
	/// <seealso cref="CommitmentTypeId" />
	/// <seealso cref="CommitmentTypeQualifiers" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
#endif
	public bool AllSignedDataObjects {
		get {
			return FAllSignedDataObjects;
		}
		set {
			FAllSignedDataObjects = value;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Holds the value of <c><![CDATA[CommitmentTypeId]]></c> element (<see cref="TElXMLObjectIdentifier" />) of the current 
	///  <c><![CDATA[CommitmentTypeIndication]]></c> element.</summary>
	/// <returns>
	/// <para>The <see cref="TElXMLObjectIdentifier"/> element (value of the <c><![CDATA[CommitmentTypeId]]></c> element).</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="CommitmentTypeId"/> property retrieves the &lt;<c><![CDATA[CommitmentTypeId]]></c>&gt; element of the 
	///  current class. It can be empty if it is not explicitly specified (for example, by using the <see cref="LoadFromXML"/>
	///  method).</para>
	/// </remarks>
	/// <seealso cref="AllSignedDataObjects" />
	/// <seealso cref="CommitmentTypeQualifiers" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
#endif
	public TElXMLObjectIdentifier CommitmentTypeId {
		get {
			return FCommitmentTypeId;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves the list of XML elements of the
	///  <see cref="TElXMLCommitmentTypeQualifier">TElXMLCommitmentTypeQualifier</see> class.</summary>
	/// <returns>
	/// <para>The list of XML elements (values of the <c><![CDATA[CommitmentTypeQualifier]]></c> elements).</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="CommitmentTypeQualifiers"/> property retrieves the list of XML elements of the 
	///  <see cref="TElXMLCommitmentTypeQualifier">TElXMLCommitmentTypeQualifier</see> class. Each element corresponds to a
	///  &lt;<c><![CDATA[CommitmentTypeQualifier]]></c>&gt; element of the current &lt;<c><![CDATA[CommitmentTypeIndication]]></c>&gt; 
	///  element class. The list can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method). This property provides only read access to the list; however, the list itself provides 
	///  full access to its elements.</para>
	/// </remarks>
	/// <seealso cref="AllSignedDataObjects" />
	/// <seealso cref="CommitmentTypeId" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
#endif
	public TElXMLAnyTypeList CommitmentTypeQualifiers {
		get {
			return FCommitmentTypeQualifiers;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves the list of <c><![CDATA[ObjectReference]]></c> values.</summary>
	/// <returns>
	/// <para>The list of strings (values of the <c><![CDATA[ObjectReference]]></c> elements).</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="ObjectReference"/> property retrieves the list of strings. Each string corresponds to a &lt;<c><![CDATA[ObjectReference]]></c>&gt; 
	///  element of the current &lt;<c><![CDATA[CommitmentTypeIndication]]></c>&gt; element class. The list can be empty if it is not  
	///  explicitly specified (for example, by using the <see cref="LoadFromXML"/> method). This property provides only read access 
	///  to the list; however, the list itself provides full access to its elements.</para>
	/// </remarks>
	/// <seealso cref="AllSignedDataObjects" />
	/// <seealso cref="CommitmentTypeId" />
	/// <seealso cref="CommitmentTypeQualifiers" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
#endif
	public TElStringList ObjectReference {
		get {
			return FObjectReference;
		}
	}
	public override TElXMLAdESElement.MetaClass GetMetaClass() {
		return TElXMLCommitmentTypeIndication.MetaClass.fInstance;
	}
	public class MetaClass : TElXMLAdESElement.MetaClass {
		internal static readonly TElXMLCommitmentTypeIndication.MetaClass fInstance;
		public MetaClass() {}
		public static TElXMLCommitmentTypeIndication.MetaClass Instance {
			get {
				return fInstance;
			}
		}
		public override Type ActualType {
			get {
				return typeof(TElXMLCommitmentTypeIndication);
			}
		}
		static MetaClass() {
			fInstance = new TElXMLCommitmentTypeIndication.MetaClass();
		}
		public object @new(short AVersion) {
			return new TElXMLCommitmentTypeIndication(AVersion);
		}
		public object @new(short AVersion, string AName) {
			return new TElXMLCommitmentTypeIndication(AVersion, AName);
		}
		public override object @new(short AVersion, string AName, bool SupportedV141) {
			return new TElXMLCommitmentTypeIndication(AVersion, AName, SupportedV141);
		}
	}
}
}
