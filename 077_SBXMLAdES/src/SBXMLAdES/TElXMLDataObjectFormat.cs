using System.Runtime.CompilerServices;

using SBUtils;
namespace SBXMLAdES {
using System;

using SBStrUtils;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLUtils;

#if SBX_PUBLIC_DOCS
/// <summary>Implements the semantics of the &lt;<c><![CDATA[DataObjectFormat]]></c>&gt; element from the XML syntax.</summary>
/// <remarks>
/// <para>The <see cref="TElXMLDataObjectFormat"/> class implements semantics of the &lt;<c><![CDATA[DataObjectFormat]]></c>&gt; 
///  XML element. This element provides an explicit indication of the format of the signed data object.</para>
/// </remarks>
#endif
public class TElXMLDataObjectFormat : TElXMLAdESElement {
	/// <summary>Holds the <see cref="TElXMLObjectIdentifier"/> element of the current <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <remarks>
	/// <para>The field holds the &lt;<c><![CDATA[ObjectIdentifier]]></c>&gt; element of the current class. 
	///  It is <c><![CDATA[null]]></c> until it is first requested through the <see cref="ObjectIdentifier"/> property.</para>
	/// </remarks>
	/// <seealso cref="MimeType" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
	protected TElXMLObjectIdentifier FObjectIdentifier;
	/// <summary>Holds the value of <c><![CDATA[MimeType]]></c> element of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <remarks>
	/// <para>The field holds the value of the &lt;<c><![CDATA[MimeType]]></c>&gt; 
	///  element of the current class. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method).</para>
	/// </remarks>
	/// <seealso cref="Description" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
	protected string FMimeType;
	/// <summary>Holds the value of a <c><![CDATA[Description]]></c> element of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <remarks>
	/// <para>The field holds the value of a <see cref="string"/>
	///  &lt;<c><![CDATA[Description]]></c>&gt; element of the current
	///  class. It can be empty if it is not explicitly specified (for example, by using the <see cref="LoadFromXML" /> 
	///  method).</para>
	/// </remarks>
	/// <seealso cref="MimeType" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
	protected string FDescription;
	/// <summary>Holds the value of <c><![CDATA[ObjectReference]]></c> attribute of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <remarks>
	/// <para>The field holds the value of the <c><![CDATA[ObjectReference]]></c> 
	///  attribute of the current class. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method). This attribute has the <c><![CDATA[String]]></c> type.</para>
	/// </remarks>
	/// <seealso cref="Description" />
	/// <seealso cref="MimeType" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
	protected string FObjectReference;
	/// <summary>Holds the value of <c><![CDATA[Encoding]]></c> element of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <remarks>
	/// <para>The field holds the value of a &lt;<c><![CDATA[Encoding]]></c>&gt; 
	///  element of the current class. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method).</para>
	/// </remarks>
	/// <seealso cref="Description" />
	/// <seealso cref="MimeType" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
	protected string FEncoding;
	/// <summary>Implements retrieving the <see cref="ObjectIdentifier"/> property value.</summary>
	/// <returns>The <see cref="ObjectIdentifier"/> property value.</returns>
	/// <remarks>
	/// <para>Call the <see cref="GetObjectIdentifier"/> method to directly retrieve the <see cref="ObjectIdentifier"/> 
	///  property value.</para>
	/// </remarks>
	/// <seealso cref="ObjectIdentifier"/>
	protected TElXMLObjectIdentifier GetObjectIdentifier() {
		if (FObjectIdentifier == null)
		{
			FObjectIdentifier = new TElXMLObjectIdentifier(FVersion);
		}
		return FObjectIdentifier;
	}

	/// <summary>Creates an instance of the <see cref="TElXMLDataObjectFormat" /> class.</summary>
	/// <param name="AVersion">
	/// <para>The version the element is created for.</para>
	/// </param>
	/// <remarks>
	/// <para>The constructor creates an instance of the <c><![CDATA[TElXMLDataObjectFormat]]></c> class.</para>
	/// </remarks>
	public TElXMLDataObjectFormat(short AVersion) : this(AVersion, "DataObjectFormat", false) {}

  /// <summary>Creates an instance of the <see cref="TElXMLDataObjectFormat" /> class.</summary>
  /// <param name="AVersion">
  /// <para>The version the element is created for.</para>
  /// </param>
  /// <param name="AName">
  /// <para>The element name.</para>
  /// </param>
  /// <remarks>
  /// <para>The constructor creates an instance of the <c><![CDATA[TElXMLDataObjectFormat]]></c> class.</para>
  /// </remarks>
  public TElXMLDataObjectFormat(short AVersion, string AName) : this(AVersion, AName, false) {}

  /// <summary>Creates an instance of the <see cref="TElXMLDataObjectFormat" /> class.</summary>
  /// <param name="AVersion">
  /// <para>The version the element is created for.</para>
  /// </param>
  /// <param name="AName">
  /// <para>The element name.</para>
  /// </param>
  /// <param name="SupportedV141">
  /// <para><c><![CDATA[True]]></c>, if version 1.4.1 is supported.</para>
  /// </param>
  public TElXMLDataObjectFormat(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141) {
		FDescription = SBXMLDefs.__Global.EmptyXMLString;
		FObjectReference = SBXMLDefs.__Global.EmptyXMLString;
		FMimeType = SBXMLDefs.__Global.EmptyXMLString;
		FEncoding = SBXMLDefs.__Global.EmptyXMLString;
		FObjectIdentifier = null;
  }
#if SBX_PUBLIC_DOCS
  /// <summary>Implements the <c><![CDATA[Destroy]]></c> method.</summary>
  /// <remarks>
  /// <para>Call the <see cref="Destroy"/> method to destroy an instance of the <c><![CDATA[TElXMLDataObjectFormat]]></c> class.</para>
  /// </remarks>
#endif
  public override void Destroy() {
    object v = FObjectIdentifier;
		SBUtils.__Global.FreeAndNil(ref v);
    FObjectIdentifier = (TElXMLObjectIdentifier)v;
    SBUtils.__Global.ReleaseString(ref FDescription);
    SBUtils.__Global.ReleaseString(ref FObjectReference);
    SBUtils.__Global.ReleaseString(ref FMimeType);
    SBUtils.__Global.ReleaseString(ref FEncoding);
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
    FDescription = SBXMLDefs.__Global.EmptyXMLString;
    if (FObjectIdentifier != null)
    {
        FObjectIdentifier.Clear();
    }
    FObjectReference = SBXMLDefs.__Global.EmptyXMLString;
    FMimeType = SBXMLDefs.__Global.EmptyXMLString;
    FEncoding = SBXMLDefs.__Global.EmptyXMLString;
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
    return String.IsNullOrEmpty(FDescription) && String.IsNullOrEmpty(FMimeType) && String.IsNullOrEmpty(FEncoding) && String.IsNullOrEmpty(FObjectReference) && (FObjectIdentifier != null ? FObjectIdentifier.IsEmpty() : true);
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

		// load the inner data
		FXMLElement = Element;
		FObjectReference = Element.get_AttribStrings("ObjectReference");
		var el = SBXMLSec.__Global.FindChildElementXAdES(Element, "Description", FNamespaceURI);
		if (el != null) {
			FDescription = SBXMLUtils.__Global.GetStrictTextFromXMLElement(el);
		}
		el = SBXMLSec.__Global.FindChildElementXAdES(Element, "ObjectIdentifier", FNamespaceURI);
		if (el != null) {
		 ObjectIdentifier.LoadFromXML(el);
		}
		el = SBXMLSec.__Global.FindChildElementXAdES(Element, "MimeType", FNamespaceURI);
		if (el != null) {
			FMimeType = SBXMLUtils.__Global.GetStrictTextFromXMLElement(el);
		}
		el = SBXMLSec.__Global.FindChildElementXAdES(Element, "Encoding", FNamespaceURI);
		if (el != null) {
			FEncoding = SBXMLUtils.__Global.GetStrictTextFromXMLElement(el);
		}
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Saves the data to an XML element.</summary>
  /// <param name="Document">
  /// <para>The owner document for the element being created.</para>
  /// </param>
  /// <param name="Formatter">
  /// <para>The custom formatter of XML elements. If not <c><![CDATA[null]]></c> (<c><![CDATA[Nil]]></c>), the new element
  ///  will be created using the <see cref="TElXMLCustomFormatter.AppendElement"/> or <see cref="TElXMLCustomFormatter.AppendElementWithText"/>
  ///  method.</para>
  /// </param>
  /// <returns>
  /// <para>The created element.</para>
  /// </returns>
  /// <remarks>
  /// <para>The <see cref="SaveToXML"/> method saves the data to an XML element.</para>
  /// </remarks>
	/// <exception cref="SBXMLDefs.EElXMLAdESError">Thrown if no document is given.</exception>
#endif
public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter) {
		if (Document == null)
		{
			throw new SBXMLDefs.EElXMLAdESError(725002, "No XML document available.");
		}

		// create and fill the element
		 TElXMLDOMElement tmpElement;
		var result = Document.CreateElementNS(FNamespaceURI, FName);
		FXMLElement = result;
		result.set_AttribStrings("ObjectReference", FObjectReference);
		if (!String.IsNullOrEmpty(FDescription)) {
			tmpElement = Document.CreateElementNS(FNamespaceURI, "Description");
			if (Formatter != null) {
				Formatter.AppendElementWithText(result, tmpElement, FDescription, 0);
			} else {
				SBXMLUtils.__Global.AddTextToXMLElement(FDescription, tmpElement);
				result.AppendChild(tmpElement);
			}
		}
		if (FObjectIdentifier != null && !FObjectIdentifier.IsEmpty()) {
			if (Formatter != null)
			{
				Formatter.AppendElement(result, FObjectIdentifier, Document);
			} else {
				tmpElement = FObjectIdentifier.SaveToXML(Document);
				result.AppendChild(tmpElement);
			}
		}
		if (!String.IsNullOrEmpty(FMimeType)) {
			tmpElement = Document.CreateElementNS(FNamespaceURI, "MimeType");
			if (Formatter != null) {
				Formatter.AppendElementWithText(result, tmpElement, FMimeType, 0);
			} else {
				SBXMLUtils.__Global.AddTextToXMLElement(FMimeType, tmpElement);
				result.AppendChild(tmpElement);
			}
		}
		if (!String.IsNullOrEmpty(FEncoding)) {
			tmpElement = Document.CreateElementNS(FNamespaceURI, "Encoding");
			if (Formatter != null) {
				Formatter.AppendElementWithText(result, tmpElement, FEncoding, 0);
			} else {
				SBXMLUtils.__Global.AddTextToXMLElement(FEncoding, tmpElement);
				result.AppendChild(tmpElement);
			}
		}

		return result;
	}

#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves or sets the value of <c><![CDATA[ObjectReference]]></c> attribute of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <returns>
	/// <para>The <c><![CDATA[ObjectReference]]></c> attribute value.</para>
	/// </returns>
	/// <remarks>
	/// 	<para>The <see cref="ObjectReference"/> property retrieves or sets the value of the <c><![CDATA[ObjectReference]]></c> 
	///  attribute of the current class. It can be empty if it is not explicitly specified (for example, by using the
	///  <see cref="LoadFromXML"/> method). This attribute is of the <c><![CDATA[String]]></c> type.</para>
	/// <para>Use this property for assigning the attribute value.</para>
	/// </remarks>
	/// <seealso cref="Description" />
	/// <seealso cref="MimeType" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
#endif
	public string ObjectReference {
		get {
			return FObjectReference;
		}
		set {
			FObjectReference = value;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves or sets the value of a <c><![CDATA[Description]]></c> element of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <returns>
	/// <para>The value of a <c><![CDATA[Description]]></c> element.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="Description"/> property retrieves or sets the value of a &lt;<c><![CDATA[Description]]></c>&gt; 
	///  element of the current class. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML" /> method).</para>
	/// <para>Use this property for assigning the element value.</para>
	/// </remarks>
	/// <seealso cref="MimeType" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
#endif
	public string Description {
		get {
			return FDescription;
		}
		set {
			FDescription = value;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves the <see cref="TElXMLObjectIdentifier"/> element of the current <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <returns>
	/// <para>The <see cref="TElXMLObjectIdentifier"/> element.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="ObjectIdentifier"/> property retrieves the &lt;<c><![CDATA[ObjectIdentifier]]></c>&gt; element of the current class. 
	///  The element is created on first access. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method).</para>
	/// </remarks>
	/// <seealso cref="MimeType" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
#endif
	public TElXMLObjectIdentifier ObjectIdentifier {
		get {
			return GetObjectIdentifier();
		}
		set {
			FObjectIdentifier = value;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves or sets the value of <c><![CDATA[MimeType]]></c> element of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <returns>
	/// <para>The <c><![CDATA[MimeType]]></c> element.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="MimeType"/> property retrieves or sets a value of the &lt;<c><![CDATA[MimeType]]></c>&gt; 
	///  element of the current class. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method).</para>
	/// <para>Use this property for assigning the element value.</para>
	/// </remarks>
	/// <seealso cref="Description" />
	/// <seealso cref="Encoding" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
#endif
	public string MimeType {
		get {
			return FMimeType;
		}
		set {
			FMimeType = value;
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves or sets the value of <c><![CDATA[Encoding]]></c> element of the current 
	///  <c><![CDATA[DataObjectFormat]]></c> element.</summary>
	/// <returns>
	/// <para>The <c><![CDATA[Encoding]]></c> element.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="Encoding"/> property retrieves or sets the value of a &lt;<c><![CDATA[Encoding]]></c>&gt; 
	///  element of the current class. It can be empty if it is not explicitly specified (for example, by using the 
	///  <see cref="LoadFromXML"/> method).</para>
	/// <para>Use this property for assigning the element value.</para>
	/// </remarks>
	/// <seealso cref="Description" />
	/// <seealso cref="MimeType" />
	/// <seealso cref="ObjectReference" />
	/// <seealso cref="LoadFromXML" />
	/// <seealso cref="SaveToXML" />
	/// <seealso cref="IsEmpty" />
	/// <seealso cref="ObjectIdentifier" />
#endif
	public string Encoding {
		get {
			return FEncoding;
		}
		set {
			FEncoding = value;
		}
	}
	public override TElXMLAdESElement.MetaClass GetMetaClass() {
		return TElXMLDataObjectFormat.MetaClass.fInstance;
	}
	public class MetaClass : TElXMLAdESElement.MetaClass {
		internal static readonly TElXMLDataObjectFormat.MetaClass fInstance;
		public MetaClass() {}
		public static TElXMLDataObjectFormat.MetaClass Instance {
			get {
				return fInstance;
			}
		}
		public override Type ActualType {
			get {
				return typeof(TElXMLDataObjectFormat);
			}
		}
		static MetaClass() {
			fInstance = new TElXMLDataObjectFormat.MetaClass();
		}
		public object @new(short AVersion) {
			return new TElXMLDataObjectFormat(AVersion);
		}
		public object @new(short AVersion, string AName) {
			return new TElXMLDataObjectFormat(AVersion, AName);
		}
		public override object @new(short AVersion, string AName, bool SupportedV141) {
			return new TElXMLDataObjectFormat(AVersion, AName, SupportedV141);
		}
	}
}
}
