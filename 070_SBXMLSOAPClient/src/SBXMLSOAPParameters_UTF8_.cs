/*
 * Models SOAP parameters as objects that round-trip one XML element: its local name and namespace,
 * its attributes except namespace declarations, and, from TElXMLSOAPBaseParameter down, its text
 * content. TElXMLSOAPCustomParameter owns a list of TElXMLSOAPParameterAttribute objects and frees
 * them whenever they are removed, cleared or destroyed. The typed subclasses keep the text in
 * FStringValue, parse it on every read of Value and format it on every write. Each class has a
 * nested MetaClass singleton whose CreateFromXML tries to build that type from an element and
 * returns null when the element has child elements or fails to load or validate.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SBUtils;
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLSOAPClient
{

	/// <summary>
	/// Represents a SOAP parameter attribute.
	/// </summary>
	public class TElXMLSOAPParameterAttribute : TSBDisposableBase
	{
		/// <summary>
		/// FName holds only the local part; FPrefix is stored apart so SaveAttributesToXML can
		/// rebuild the qualified name.
		/// </summary>
		private String FName;
		private String FValue;
		private String FNamespaceURI;
		private String FPrefix;
		public TElXMLSOAPParameterAttribute()
		{
			FNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			FName = SBXMLDefs.__Global.EmptyXMLString;
			FPrefix = SBXMLDefs.__Global.EmptyXMLString;
			FValue = SBXMLDefs.__Global.EmptyXMLString;
		}
		/// <summary>
		/// Copies the four parts of a DOM attribute; no link to the DOM node is kept, so Attr must
		/// be non-null but may be discarded afterwards.
		/// </summary>
		public TElXMLSOAPParameterAttribute(TElXMLDOMAttr Attr)
		{
			FNamespaceURI = Attr.NamespaceURI;
			FName = Attr.LocalName;
			FPrefix = Attr.Prefix;
			FValue = Attr.NodeValue;
		}
		/// <summary>
		/// Splits AName into prefix and local part with the same helpers FindAttribute uses, and
		/// leaves the namespace empty, so FindAttributeNS finds this attribute only when asked for
		/// the empty namespace.
		/// </summary>
		public TElXMLSOAPParameterAttribute(String AName, String AValue)
		{
			FNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			FName = SBXMLCore.__Global.XMLGetLocalName(AName);
			FPrefix = SBXMLCore.__Global.XMLGetPrefix(AName);
			FValue = AValue;
		}
		/// <summary>
		/// Same split as the two-argument constructor, but records ANSURI so FindAttributeNS can
		/// match on it.
		/// </summary>
		public TElXMLSOAPParameterAttribute(String ANSURI, String AName, String AValue)
		{
			FNamespaceURI = ANSURI;
			FName = SBXMLCore.__Global.XMLGetLocalName(AName);
			FPrefix = SBXMLCore.__Global.XMLGetPrefix(AName);
			FValue = AValue;
		}
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FNamespaceURI);
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FPrefix);
			SBUtils.__Global.ReleaseString(ref FValue);
			base.Destroy();
		}
		
		/// <summary>
		/// Clones the SOAP parameter attribute
		/// </summary>
		public TElXMLSOAPParameterAttribute Clone()
		{
			// Goes through the property setters, giving a separate attribute with the same four
			// strings that can be changed or freed independently.
			TElXMLSOAPParameterAttribute Result = new TElXMLSOAPParameterAttribute();
			Result.NamespaceURI = FNamespaceURI;
			Result.Name = FName;
			Result.Prefix = FPrefix;
			Result.Value = FValue;
			return Result;
		}
		
		/// <summary>
		/// Name of the attribute.
		/// </summary>
		public String Name
		{
			get { return FName; }
			set { FName = value; }
		}
		
		/// <summary>
		/// Value of the attribute.
		/// </summary>
		public String Value
		{
			get { return FValue; }
			set { FValue = value; }
		}
		
		/// <summary>
		/// Namespace URI of the attribute.
		/// </summary>
		public String NamespaceURI
		{
			get { return FNamespaceURI; }
			set { FNamespaceURI = value; }
		}
		
		/// <summary>
		/// Namespace prefix of the attribute.
		/// </summary>
		public String Prefix
		{
			get { return FPrefix; }
			set { FPrefix = value; }
		}
	} // TElXMLSOAPParameterAttribute

	/// <summary>
	/// Base for all parameters: holds the element name, its namespace and an owned attribute list;
	/// its own Clone and its MetaClass.CreateFromXML both return null, so usable values come from
	/// subclasses.
	/// </summary>
	public class TElXMLSOAPCustomParameter : SBXMLCore.TElXMLCustomElement
	{
		protected internal String FParameterName;
		protected internal String FParameterNamespaceURI;
		/// <summary>
		/// Owns its items: each removal path calls Free on an item before dropping it from the
		/// list.
		/// </summary>
		protected internal ArrayList FAttributes;
		/// <summary>
		/// The null check lets this run quietly once Destroy has already freed the list.
		/// </summary>
		protected internal void ClearAttributes()
		{
			int I;
			if (FAttributes == null) return;
			for (I = 0; I <= FAttributes.Count - 1; I++)
			{
				((TElXMLSOAPParameterAttribute)(FAttributes[I])).Free();
				// The slot is nulled right after Free so no freed object stays reachable in the
				// list before Clear empties it.
				FAttributes[I] = null;
			} // for
			FAttributes.Clear();
		}
		
		/// <summary>
		/// Dest's own attributes are freed first, then every attribute is cloned in order, so Dest
		/// ends with equal, independent copies and no object shared with this parameter; a null
		/// Dest does nothing.
		/// </summary>
		protected internal void CloneAttributes(TElXMLSOAPCustomParameter Dest)
		{
			TElXMLSOAPParameterAttribute Attr = null;
			int I;
			if (Dest == null) return;
			Dest.ClearAttributes();
			for (I = 0; I <= FAttributes.Count - 1; I++)
			{
				Attr = ((TElXMLSOAPParameterAttribute)(FAttributes[I]));
				Dest.FAttributes.Add(Attr.Clone());
			} // for
		}

		/// <summary>
		/// Appends without clearing, so callers must empty the list first (LoadFromXML does so
		/// through Clear); both a plain xmlns and any xmlns:p declaration are skipped.
		/// </summary>
		protected internal void LoadAttributesFromXML(TElXMLDOMElement Element)
		{
			TElXMLSOAPParameterAttribute NewAttr = null;
			TElXMLDOMNode Child = null;
			int I;
			for (I = 0; I <= Element.Attributes.Count - 1; I++)
			{
				Child = (TElXMLDOMNode)(Element.Attributes[I]) as TElXMLDOMAttr;
				if ((Child.NodeName != "xmlns") && (Child.Prefix != "xmlns"))
				{
					NewAttr = new TElXMLSOAPParameterAttribute((TElXMLDOMAttr)Child);
					FAttributes.Add(NewAttr);
				} // if
			} // for
		}
		
		/// <summary>
		/// Rebuilds the qualified name per attribute: Prefix "s" and Name "id" give "s:id", while a
		/// null or empty prefix gives just "id".
		/// </summary>
		protected internal void SaveAttributesToXML(TElXMLDOMElement Element)
		{
			TElXMLSOAPParameterAttribute Attr = null;
			String Name;
			int I;
			for (I = 0; I <= FAttributes.Count - 1; I++)
			{
				Attr = ((TElXMLSOAPParameterAttribute)(FAttributes[I]));
				if ((Attr.Prefix == null || Attr.Prefix.Length==0)) Name = Attr.Name;
				else Name = Attr.Prefix + ":" + Attr.Name;
				Element.SetAttributeNS(Attr.NamespaceURI, Name, Attr.Value);
			} // for

		}
		
		protected internal int GetAttributeCount()
		{
			int Result = FAttributes.Count;
			return Result;
		}
		
		/// <summary>
		/// Valid indexes are 0 to Count-1; anything else throws error 724995 carrying the bad
		/// index.
		/// </summary>
		protected internal TElXMLSOAPParameterAttribute GetAttributeByIndex(int Index)
		{
			TElXMLSOAPParameterAttribute Result;
			if (Index >= 0 && Index < FAttributes.Count)
			{
				Result = ((TElXMLSOAPParameterAttribute)(FAttributes[Index]));
			} // if
			else throw new EElXMLSOAPParameterError(724995, "Index out of bounds ({0}).", Index);
			return Result;
		}
		
		/// <summary>
		/// Matches on prefix and local name only, ignoring namespace URI; the first match wins and
		/// -1 means none, so "s:id" finds an attribute with Prefix "s" and Name "id" whatever its
		/// namespace.
		/// </summary>
		protected internal int FindAttribute(String AName)
		{
			int Result = -1;
			String Name = SBXMLCore.__Global.XMLGetLocalName(AName);
			String Prefix = SBXMLCore.__Global.XMLGetPrefix(AName);
			int I;
			for (I = 0; I <= FAttributes.Count - 1; I++)
			{
				TElXMLSOAPParameterAttribute _Attr = ((TElXMLSOAPParameterAttribute)(FAttributes[I]));
				if ( _Attr.Prefix == Prefix && _Attr.Name == Name)
				{
					Result = I;
					break;
				} // if
			} // for
			return Result;
		}
		
		/// <summary>
		/// Matches on namespace URI and local name; the prefix in AName is dropped, so "a:id" and
		/// "b:id" in the same namespace find the same attribute.
		/// </summary>
		protected internal int FindAttributeNS(String ANSURI, String AName)
		{
			int Result = -1;
			String Name = SBXMLCore.__Global.XMLGetLocalName(AName);
			int I;
			for (I = 0; I <= FAttributes.Count - 1; I++)
			{
				TElXMLSOAPParameterAttribute _Attr = ((TElXMLSOAPParameterAttribute)(FAttributes[I]));
				if ( _Attr.NamespaceURI == ANSURI && _Attr.Name == Name)
				{
					Result = I;
					break;
				} // if
			} // for
			return Result;
		}

		/// <summary>
		/// An empty ParameterName here means the first LoadFromXML accepts any element and adopts
		/// its name.
		/// </summary>
		public TElXMLSOAPCustomParameter()
		{
			FAttributes = new ArrayList();
			FParameterName = SBXMLDefs.__Global.EmptyXMLString;
			FParameterNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
		}
		/// <summary>
		/// Attributes are freed before the list itself, and strings last, before base cleanup.
		/// </summary>
		public override void Destroy()
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			_tempThis.ClearAttributes();
			object __ref = FAttributes;
			SBUtils.__Global.FreeAndNil(ref __ref);
			FAttributes = (ArrayList)__ref;
			SBUtils.__Global.ReleaseString(ref FParameterNamespaceURI);
			SBUtils.__Global.ReleaseString(ref FParameterName);
			base.Destroy();
		}
		
		/// <summary>
		/// Delegates to the class's MetaClass singleton; for this base class that always yields
		/// null.
		/// </summary>
		public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
		{
			return TElXMLSOAPCustomParameter.MetaClass.fInstance.CreateFromXML(Element);
		}
		
		/// <summary>
		/// Makes a copy of parameter.
		/// </summary>
		public virtual TElXMLSOAPCustomParameter Clone()
		{
			// Always null here; each concrete subclass overrides it to build a full copy.
			TElXMLSOAPCustomParameter Result = null;
			return Result;
		}
		/// <summary>
		/// Name and namespace are left as they are, so a later LoadFromXML still checks the element
		/// against them.
		/// </summary>
		public override void Clear()
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			base.Clear();
			_tempThis.ClearAttributes();
		}
		
		/// <summary>
		/// Loads the parameter value from an XML element.
		/// </summary>
		/// <param name="Element">XML element to load the parameter value from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			// Clear runs before the null check, so even a call that throws here leaves the
			// parameter emptied.
			Clear();
			if (Element == null) throw new EElXMLSOAPParameterError(725003, "No XML element available.");
			// Once a name is set, the element must match both local name and namespace exactly;
			// for example, ParameterName "Amount" with an empty namespace rejects an Amount
			// element in namespace "urn:x" with error 725009.
			if ((!String.IsNullOrEmpty(FParameterName) && ((Element.LocalName != FParameterName) || (Element.NamespaceURI != FParameterNamespaceURI))))
			{
				throw new EElXMLSOAPParameterError(725009, "Invalid XML element.");
			} // if
			FXMLElement = Element;
			// First load of an unnamed parameter takes its identity from the element.
			if (String.IsNullOrEmpty(FParameterName))
			{
				FParameterName = Element.LocalName;
				FParameterNamespaceURI = Element.NamespaceURI;
			} // if
			_tempThis.LoadAttributesFromXML(Element);
		}
		
		/// <summary>
		/// Saves a parameter to an XML element.
		/// </summary>
		/// <param name="Document"> specifies an XML document in which the parameter is saved.</param>
		/// <param name="Formatter">specifies a text formatter.</param>
		/// <returns>a newly created XML element representing the parameter.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			TElXMLDOMElement Result = null;
			if (Document == null) throw new EElXMLSOAPParameterError(725002, "No XML document available.");
			// The element is built from the stored name and namespace; Formatter is not used at
			// this level, and FXMLElement is moved to the new element.
			Result = Document.CreateElementNS(FParameterNamespaceURI, FParameterName);
			FXMLElement = Result;
			_tempThis.SaveAttributesToXML(Result);
			return Result;
		}
		
		/// <summary>
		/// Gets the value of an attribute.
		/// </summary>
		public String GetAttribute(String AName)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			String Result;
			// A missing attribute and one with an empty value both yield the empty XML string.
			int Index = _tempThis.FindAttribute(AName);
			if (Index >= 0)
			{
				Result = ((TElXMLSOAPParameterAttribute)(FAttributes[Index])).Value;
			} // if
			else
			{
				Result = SBXMLDefs.__Global.EmptyXMLString;
			} // else
			return Result;
		}
		
		/// <summary>
		/// Sets the value of an attribute.
		/// </summary>
		/// <param name="AName">Attribute name in the format "[prefix:]local_name".</param>
		/// <param name="aValue">New value to be assigned to the attribute.</param>
		public void SetAttribute(String AName, String aValue)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			TElXMLSOAPParameterAttribute Attr = null;
			// Updating an existing attribute changes only its value; a new one is created with an
			// empty namespace.
			int Index = _tempThis.FindAttribute(AName);
			if (Index >= 0)
			{
				((TElXMLSOAPParameterAttribute)(FAttributes[Index])).Value = aValue;
			} // if
			else
			{
				Attr = new TElXMLSOAPParameterAttribute(AName, aValue);
				FAttributes.Add(Attr);
			} // else
		}
		
		/// <summary>
		/// Gets the namespace-qualified value of an attribute.
		/// </summary>
		public String GetAttributeNS(String ANSURI, String AName)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			String Result;
			int Index = _tempThis.FindAttributeNS(ANSURI, AName);
			if (Index >= 0)
			{
				Result = ((TElXMLSOAPParameterAttribute)(FAttributes[Index])).Value;
			} // if
			else
			{
				Result = SBXMLDefs.__Global.EmptyXMLString;
			} // else
			return Result;
		}
		
		/// <summary>
		/// Sets the namespace-qualified value of an attribute.
		/// </summary>
		/// <param name="ANSURI">Attribute namespace URI.</param>
		/// <param name="AName">Attribute name in the format "[prefix:]local_name".</param>
		/// <param name="aValue">New value to be assigned to the attribute.</param>
		public void SetAttributeNS(String ANSURI, String AName, String aValue)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			TElXMLSOAPParameterAttribute Attr = null;
			// On update the stored prefix is kept even if AName carries a different one; only a
			// new attribute takes its prefix from AName.
			int Index = _tempThis.FindAttributeNS(ANSURI, AName);
			if (Index >= 0)
			{
				((TElXMLSOAPParameterAttribute)(FAttributes[Index])).Value = aValue;
			} // if
			else
			{
				Attr = new TElXMLSOAPParameterAttribute(ANSURI, AName, aValue);
				FAttributes.Add(Attr);
			} // else
		}
		
		/// <summary>
		/// Removes an attribute.
		/// </summary>
		/// <param name="AName">Attribute name in the format "[prefix:]local_name".</param>
		public void RemoveAttribute(String AName)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			int Index;
			// Only the first match is removed; it is freed before RemoveAt, and later attributes
			// shift down by one index.
			Index = _tempThis.FindAttribute(AName);
			if (Index >= 0)
			{
				((TElXMLSOAPParameterAttribute)(FAttributes[Index])).Free();
				FAttributes[Index] = null;
				FAttributes.RemoveAt(Index);
			} // if
		}
		
		/// <summary>
		/// Removes a namespace-qualified attribute.
		/// </summary>
		/// <param name="ANSURI">Attribute namespace URI.</param>
		/// <param name="AName">Attribute name in the format "[prefix:]local_name".</param>
		public void RemoveAttributeNS(String ANSURI, String AName)
		{
			TElXMLSOAPCustomParameter _tempThis = this;
			int Index;
			// Same as RemoveAttribute but located by namespace and local name.
			Index = _tempThis.FindAttributeNS(ANSURI, AName);
			if (Index >= 0)
			{
				((TElXMLSOAPParameterAttribute)(FAttributes[Index])).Free();
				FAttributes[Index] = null;
				FAttributes.RemoveAt(Index);
			} // if
		}
		
		/// <summary>
		/// Name of the parameter.
		/// </summary>
		public String ParameterName
		{
			get { return FParameterName; }
			set { FParameterName = value; }
		}
		
		/// <summary>
		/// Namespace URI of the parameter.
		/// </summary>
		public String ParameterNamespaceURI
		{
			get { return FParameterNamespaceURI; }
			set { FParameterNamespaceURI = value; }
		}
		
		/// <summary>
		/// Number of attributes assigned to this parameter.
		/// </summary>
		public int AttributeCount
		{
			// Reports the live list size, which changes with every Set, Remove, Clear or load.
			get
			{
				TElXMLSOAPCustomParameter _tempThis = this;
				return _tempThis.GetAttributeCount();
			}
		}
		
		/// <summary>
		/// Attributes assigned to this parameter, indexable.
		/// </summary>
		[IndexerName("Attributes")]
		public TElXMLSOAPParameterAttribute this[int Index]
		{
			// Returns the owned object itself, not a copy, so it must not be freed by the caller.
			get
			{
				TElXMLSOAPCustomParameter _tempThis = this;
				return _tempThis.GetAttributeByIndex(Index);
			}
		}

		/// <summary>
		/// Accessor pair by qualified name, forwarding to GetAttribute and SetAttribute.
		/// </summary>
		public String get_AttribStrings(String Name)
		{
			TElXMLSOAPCustomParameter thisTemp = this;
			return thisTemp.GetAttribute(Name);
		}

		public void set_AttribStrings(String Name, String value)
		{
			TElXMLSOAPCustomParameter thisTemp = this;
			thisTemp.SetAttribute(Name, value);
		}

		#region MetaClass
		#region RTTI
		/// <summary>
		/// Each subclass overrides this to return its own singleton, so callers can reach the
		/// runtime type's factory through a base reference.
		/// </summary>
		public virtual TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
		{
			return TElXMLSOAPCustomParameter.MetaClass.Instance;
		}
		#endregion RTTI
		public class MetaClass
		{
			#region Implementation
			internal readonly static MetaClass fInstance = new MetaClass();
			#endregion Implementation
			public MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get { return fInstance; }
			}
			#region Fields
			#endregion Fields

			#region RTTI
			public virtual Type ActualType
			{
				get { return typeof(TElXMLSOAPCustomParameter); }
			}

			public object @new()
			{
				return new TElXMLSOAPCustomParameter();
			}

			/// <summary>
			/// The base type cannot be built from XML, so the factory gives null.
			/// </summary>
			public virtual TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
			{
				return null;
			}
			#endregion RTTI
		}
		#endregion MetaClass
	} // TElXMLSOAPCustomParameter
	
	/// <summary>
	/// Represents a basic SOAP parameter value.
	/// </summary>
	public class TElXMLSOAPBaseParameter : TElXMLSOAPCustomParameter
	{
		/// <summary>
		/// Raw text of the element; typed subclasses keep it as text and convert only on access.
		/// </summary>
		protected String FStringValue;

		public TElXMLSOAPBaseParameter() : base()
		{
			FStringValue = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FStringValue);
			base.Destroy();
		}
		new public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
		{
			return TElXMLSOAPBaseParameter.MetaClass.fInstance.CreateFromXML(Element);
		}
		
		/// <summary>
		/// Makes a copy of parameter.
		/// </summary>
		public override TElXMLSOAPCustomParameter Clone()
		{
			// Copies name, namespace, deep-copied attributes and text; FXMLElement is not carried
			// over.
			TElXMLSOAPBaseParameter _tempThis = this;
			TElXMLSOAPCustomParameter Result;
			TElXMLSOAPBaseParameter Param = null;
			Param = new TElXMLSOAPBaseParameter();
			Param.ParameterName = FParameterName;
			Param.ParameterNamespaceURI = FParameterNamespaceURI;
			_tempThis.CloneAttributes(Param);
			Param.StringValue = FStringValue;
			Result = Param;
			return Result;
		}
		public override void Clear()
		{
			base.Clear();
			// Base Clear frees attributes first; then the text is reset.
			FStringValue = SBXMLDefs.__Global.EmptyXMLString;
		}
		
		/// <summary>
		/// Loads the parameter value from an XML element.
		/// </summary>
		/// <param name="Element">XML element to load the parameter value from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Base loading validates the element and reads attributes first, so if it throws the
			// text is never read.
			base.LoadFromXML(Element);
			FStringValue = SBXMLUtils.__Global.GetTextFromXMLElement(Element);
		}
		
		/// <summary>
		/// Saves a parameter to an XML element.
		/// </summary>
		/// <param name="Document"> specifies an XML document in which the parameter is saved.</param>
		/// <param name="Formatter">specifies a text formatter.</param>
		/// <returns>a newly created XML element representing the parameter.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// With no formatter the text is added through AddTextToXMLElement; with one, the
			// formatter appends it.
			TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
			if (Formatter != null)
			{
				Formatter.AppendText(Result, FStringValue, (short)0);
			} // if
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(FStringValue, Result);
			} // else
			return Result;
		}
		
		/// <summary>
		/// The value of parameter.
		/// </summary>
		public String StringValue
		{
			get { return FStringValue; }
			set { FStringValue = value; }
		}

		#region MetaClass
		public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
		{
			return TElXMLSOAPBaseParameter.MetaClass.Instance;
		}
		new public class MetaClass : TElXMLSOAPCustomParameter.MetaClass
		{
			#region Implementation
			internal readonly new static MetaClass fInstance = new MetaClass();
			#endregion Implementation
			public MetaClass()
			{
			}
			public new static MetaClass Instance
			{
				get { return fInstance; }
			}
			#region Fields
			#endregion Fields

			#region RTTI
			public override Type ActualType
			{
				get { return typeof(TElXMLSOAPBaseParameter); }
			}

			new public object @new()
			{
				return new TElXMLSOAPBaseParameter();
			}

			/// <summary>
			/// Element must be non-null, since its children are read before LoadFromXML checks it.
			/// Any child element makes the method return null without creating a parameter, so only
			/// text-only or empty elements qualify.
			/// </summary>
			public override TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
			{
				TElXMLDOMNode Child = null;
				TElXMLSOAPBaseParameter Param = null;
				TElXMLSOAPCustomParameter Result = null;
				for (Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
				{
					if (Child.NodeType == TSBXMLNodeType.__ntElement) return null;
				} // for
				Param = new TElXMLSOAPBaseParameter();
				try
				{
					Param.LoadFromXML(Element);
					Result = Param;
				} // try
				catch (Exception __E) 
				{
					// If the handler returns true the exception propagates; otherwise the
					// half-loaded parameter is freed and null is returned.
					if (SBUtils.__Global.DefaultExceptionHandler(__E)) throw; else
					{
						object __Ref = Param; SBUtils.__Global.FreeAndNil(ref __Ref); Param = (TElXMLSOAPBaseParameter)__Ref;
					} // on
				} // except
				return Result;
			}
			#endregion RTTI
		}
		#endregion MetaClass
	} // TElXMLSOAPBaseParameter
	
	/// <summary>
	/// Represents a SOAP parameter of the string type.
	/// </summary>
	public class TElXMLSOAPStringParameter : TElXMLSOAPBaseParameter
	{
		/// <summary>
		/// Delegates to this class's MetaClass singleton.
		/// </summary>
		new public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
		{
			return TElXMLSOAPStringParameter.MetaClass.fInstance.CreateFromXML(Element);
		}
		
		/// <summary>
		/// Makes a copy of parameter.
		/// </summary>
		public override TElXMLSOAPCustomParameter Clone()
		{
			TElXMLSOAPStringParameter _tempThis = this;
			TElXMLSOAPCustomParameter Result;
			TElXMLSOAPStringParameter Param = null;
			Param = new TElXMLSOAPStringParameter();
			Param.ParameterName = FParameterName;
			Param.ParameterNamespaceURI = FParameterNamespaceURI;
			_tempThis.CloneAttributes(Param);
			Param.StringValue = FStringValue;
			Result = Param;
			return Result;
		}
		
		/// <summary>
		/// The value of parameter.
		/// </summary>
		new public String Value
		{
			// Same storage as StringValue; the text is neither trimmed nor converted.
			get { return FStringValue; }
			set { FStringValue = value; }
		}

		#region MetaClass
		public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
		{
			return TElXMLSOAPStringParameter.MetaClass.Instance;
		}
		new public class MetaClass : TElXMLSOAPBaseParameter.MetaClass
		{
			#region Implementation
			internal readonly new static MetaClass fInstance = new MetaClass();
			#endregion Implementation
			public MetaClass()
			{
			}
			public new static MetaClass Instance
			{
				get { return fInstance; }
			}
			#region Fields
			#endregion Fields

			#region RTTI
			public override Type ActualType
			{
				get { return typeof(TElXMLSOAPStringParameter); }
			}

			/// <summary>
			/// Same child-element check and failure handling as the base factory, producing a
			/// string parameter with untrimmed text.
			/// </summary>
			public override TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
			{
				TElXMLDOMNode Child = null;
				TElXMLSOAPStringParameter Param = null;
				TElXMLSOAPCustomParameter Result = null;
				for (Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
				{
					if (Child.NodeType == TSBXMLNodeType.__ntElement) return null;
				} // for
				Param = new TElXMLSOAPStringParameter();
				try
				{
					Param.LoadFromXML(Element);
					Result = Param;
				} // try
				catch (Exception __E) 
				{
					if (SBUtils.__Global.DefaultExceptionHandler(__E)) throw; else
					{
						object __Ref = Param; SBUtils.__Global.FreeAndNil(ref __Ref); Param = (TElXMLSOAPStringParameter)__Ref;
					} // on
				} // except
				return Result;
			}

			new public object @new()
			{
				return new TElXMLSOAPStringParameter();
			}
			#endregion RTTI
		}
		#endregion MetaClass
	} // TElXMLSOAPStringParameter
	
	/// <summary>
	/// Represents a SOAP parameter of the boolean type.
	/// </summary>
	public class TElXMLSOAPBooleanParameter : TElXMLSOAPBaseParameter
	{
		/// <summary>
		/// Accepts "1", "0", and "true" or "false" in any letter case; "TRUE" gives true, while
		/// "yes" or an empty string throws error 729860.
		/// </summary>
		private bool GetValue()
		{
			bool Result;
			Result = ((FStringValue == "1") || (SBStrUtils.__Global.StringToLowerInvariant(FStringValue)  == "true"));
			if ((!Result && FStringValue != "0" && SBStrUtils.__Global.StringToLowerInvariant(FStringValue) != "false"))
			{
				throw new EElXMLSOAPParameterError(729860, "Invalid boolean value");
			} // if
			return Result;
		}
		
		/// <summary>
		/// Always writes lowercase words, so a value read as "1" becomes "true" after it is set.
		/// </summary>
		private void SetValue(bool Value)
		{
			if ((Value))
			{
				FStringValue = "true";
			} // if
			else FStringValue = "false";
		}
		new public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
		{
			return TElXMLSOAPBooleanParameter.MetaClass.fInstance.CreateFromXML(Element);
		}
		
		/// <summary>
		/// Makes a copy of parameter.
		/// </summary>
		public override TElXMLSOAPCustomParameter Clone()
		{
			TElXMLSOAPBooleanParameter _tempThis = this;
			TElXMLSOAPCustomParameter Result;
			TElXMLSOAPBooleanParameter Param = null;
			Param = new TElXMLSOAPBooleanParameter();
			Param.ParameterName = FParameterName;
			Param.ParameterNamespaceURI = FParameterNamespaceURI;
			_tempThis.CloneAttributes(Param);
			Param.StringValue = FStringValue;
			Result = Param;
			return Result;
		}
		
		/// <summary>
		/// Loads the parameter value from an XML element.
		/// </summary>
		/// <param name="Element">XML element to load the parameter value from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			// Trimming lets text such as " true " with surrounding whitespace pass GetValue.
			FStringValue = SBStrUtils.__Global.StringTrim(FStringValue);
		}
		
		/// <summary>
		/// The boolean value of parameter.
		/// </summary>
		new public bool Value
		{
			// Parses on every read, so invalid text throws at each access rather than once at
			// load.
			get
			{
				TElXMLSOAPBooleanParameter _tempThis = this;
				return _tempThis.GetValue();
			}
			set
			{
				TElXMLSOAPBooleanParameter _tempThis = this;
				_tempThis.SetValue(value);
			}
		}

		#region MetaClass
		public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
		{
			return TElXMLSOAPBooleanParameter.MetaClass.Instance;
		}
		new public class MetaClass : TElXMLSOAPBaseParameter.MetaClass
		{
			#region Implementation
			internal readonly new static MetaClass fInstance = new MetaClass();
			#endregion Implementation
			public MetaClass()
			{
			}
			public new static MetaClass Instance
			{
				get { return fInstance; }
			}
			#region Fields
			#endregion Fields

			#region RTTI
			public override Type ActualType
			{
				get { return typeof(TElXMLSOAPBooleanParameter); }
			}

			public override TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
			{
				TElXMLDOMNode Child = null;
				TElXMLSOAPBooleanParameter Param = null;
				TElXMLSOAPCustomParameter Result = null;
				for (Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
				{
					if (Child.NodeType == TSBXMLNodeType.__ntElement) return null;
				} // for
				Param = new TElXMLSOAPBooleanParameter();
				try
				{
					Param.LoadFromXML(Element);
					// Called only to validate; text such as "maybe" throws here and is then
					// handled like any load failure, so the factory may return null.
					Param.GetValue();
					Result = Param;
				} // try
				catch (Exception __E) 
				{
					if (SBUtils.__Global.DefaultExceptionHandler(__E)) throw; else
					{
						object __Ref = Param; SBUtils.__Global.FreeAndNil(ref __Ref); Param = (TElXMLSOAPBooleanParameter)__Ref;
					} // on
				} // except
				return Result;
			}

			new public object @new()
			{
				return new TElXMLSOAPBooleanParameter();
			}
			#endregion RTTI
		}
		#endregion MetaClass
	} // TElXMLSOAPBooleanParameter
	
	/// <summary>
	/// Represents a SOAP parameter of the integer type.
	/// </summary>
	public class TElXMLSOAPIntegerParameter : TElXMLSOAPBaseParameter
	{
		/// <summary>
		/// Parses through StrToInt; "42" gives 42, while "4x" gives error 729861 unless
		/// DefaultExceptionHandler asks to rethrow the original exception.
		/// </summary>
		private int GetValue()
		{
			try
			{
				return SBStrUtils.__Global.StrToInt(FStringValue);
			} // try
			catch (Exception E) 
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw; else
				{
					throw new EElXMLSOAPParameterError(729861, "Parameter value '{0}' is not a number", FStringValue);
				} // on
			} // except
		}
		
		private void SetValue(int Value)
		{
			// Stores the decimal text form, so the next read parses it back.
			FStringValue = SBStrUtils.__Global.IntToStr(Value);
		}
		new public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
		{
			return TElXMLSOAPIntegerParameter.MetaClass.fInstance.CreateFromXML(Element);
		}
		
		/// <summary>
		/// Makes a copy of parameter.
		/// </summary>
		public override TElXMLSOAPCustomParameter Clone()
		{
			TElXMLSOAPIntegerParameter _tempThis = this;
			TElXMLSOAPCustomParameter Result;
			TElXMLSOAPIntegerParameter Param = null;
			Param = new TElXMLSOAPIntegerParameter();
			Param.ParameterName = FParameterName;
			Param.ParameterNamespaceURI = FParameterNamespaceURI;
			_tempThis.CloneAttributes(Param);
			Param.StringValue = FStringValue;
			Result = Param;
			return Result;
		}
		
		/// <summary>
		/// Loads the parameter value from an XML element.
		/// </summary>
		/// <param name="Element">XML element to load the parameter value from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			// Trimming lets text with surrounding whitespace parse as a number.
			FStringValue = SBStrUtils.__Global.StringTrim(FStringValue);
		}
		
		/// <summary>
		/// The integer value of parameter.
		/// </summary>
		new public int Value
		{
			get
			{
				TElXMLSOAPIntegerParameter _tempThis = this;
				return _tempThis.GetValue();
			}
			set
			{
				TElXMLSOAPIntegerParameter _tempThis = this;
				_tempThis.SetValue(value);
			}
		}

		#region MetaClass
		public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
		{
			return TElXMLSOAPIntegerParameter.MetaClass.Instance;
		}
		new public class MetaClass : TElXMLSOAPBaseParameter.MetaClass
		{
			#region Implementation
			internal readonly new static MetaClass fInstance = new MetaClass();
			#endregion Implementation
			public MetaClass()
			{
			}
			public new static MetaClass Instance
			{
				get { return fInstance; }
			}
			#region Fields
			#endregion Fields

			#region RTTI
			public override Type ActualType
			{
				get { return typeof(TElXMLSOAPIntegerParameter); }
			}

			public override TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
			{
				TElXMLDOMNode Child = null;
				TElXMLSOAPIntegerParameter Param = null;
				TElXMLSOAPCustomParameter Result = null;
				for (Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
				{
					if (Child.NodeType == TSBXMLNodeType.__ntElement) return null;
				} // for
				Param = new TElXMLSOAPIntegerParameter();
				try
				{
					Param.LoadFromXML(Element);
					// Parsing here rejects non-numeric text before the parameter is returned.
					Param.GetValue();
					Result = Param;
				} // try
				catch (Exception __E) 
				{
					if (SBUtils.__Global.DefaultExceptionHandler(__E)) throw; else
					{
						object __Ref = Param; SBUtils.__Global.FreeAndNil(ref __Ref); Param = (TElXMLSOAPIntegerParameter)__Ref;
					} // on
				} // except
				return Result;
			}

			new public object @new()
			{
				return new TElXMLSOAPIntegerParameter();
			}
			#endregion RTTI
		}
		#endregion MetaClass
	} // TElXMLSOAPIntegerParameter
	
	/// <summary>
	/// Represents a SOAP parameter of the 64-bit integer type.
	/// </summary>
	public class TElXMLSOAPInt64Parameter : TElXMLSOAPBaseParameter
	{
		/// <summary>
		/// Same as the integer parameter but through StrToInt64, so text such as "5000000000" that
		/// is beyond int range still parses; failures use the same error code 729861.
		/// </summary>
		private long GetValue()
		{
			try
			{
				return SBStrUtils.__Global.StrToInt64(FStringValue);
			} // try
			catch (Exception E) 
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E)) throw; else
				{
					throw new EElXMLSOAPParameterError(729861, "Parameter value '{0}' is not a number", FStringValue);
				} // on
			} // except
		}
		
		private void SetValue(long Value)
		{
			// Stores the decimal text of the 64-bit value.
			FStringValue = SBStrUtils.__Global.IntToStr(Value);
		}
		new public static TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
		{
			return TElXMLSOAPInt64Parameter.MetaClass.fInstance.CreateFromXML(Element);
		}
		
		/// <summary>
		/// Makes a copy of parameter.
		/// </summary>
		public override TElXMLSOAPCustomParameter Clone()
		{
			TElXMLSOAPInt64Parameter _tempThis = this;
			TElXMLSOAPCustomParameter Result;
			TElXMLSOAPInt64Parameter Param = null;
			Param = new TElXMLSOAPInt64Parameter();
			Param.ParameterName = FParameterName;
			Param.ParameterNamespaceURI = FParameterNamespaceURI;
			_tempThis.CloneAttributes(Param);
			Param.StringValue = FStringValue;
			Result = Param;
			return Result;
		}
		
		/// <summary>
		/// Loads the parameter value from an XML element.
		/// </summary>
		/// <param name="Element">XML element to load the parameter value from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			// Trimmed for the same reason as the integer parameter.
			FStringValue = SBStrUtils.__Global.StringTrim(FStringValue);
		}
		
		/// <summary>
		/// The 64-bit integer value of parameter.
		/// </summary>
		new public long Value
		{
			get
			{
				TElXMLSOAPInt64Parameter _tempThis = this;
				return _tempThis.GetValue();
			}
			set
			{
				TElXMLSOAPInt64Parameter _tempThis = this;
				_tempThis.SetValue(value);
			}
		}

		#region MetaClass
		public override TElXMLSOAPCustomParameter.MetaClass GetMetaClass()
		{
			return TElXMLSOAPInt64Parameter.MetaClass.Instance;
		}
		new public class MetaClass : TElXMLSOAPBaseParameter.MetaClass
		{
			#region Implementation
			internal readonly new static MetaClass fInstance = new MetaClass();
			#endregion Implementation
			public MetaClass()
			{
			}
			public new static MetaClass Instance
			{
				get { return fInstance; }
			}
			#region Fields
			#endregion Fields

			#region RTTI
			public override Type ActualType
			{
				get { return typeof(TElXMLSOAPInt64Parameter); }
			}

			public override TElXMLSOAPCustomParameter CreateFromXML(TElXMLDOMElement Element)
			{
				TElXMLDOMNode Child = null;
				TElXMLSOAPInt64Parameter Param = null;
				TElXMLSOAPCustomParameter Result = null;
				for (Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
				{
					if (Child.NodeType == TSBXMLNodeType.__ntElement) return null;
				} // for
				Param = new TElXMLSOAPInt64Parameter();
				try
				{
					Param.LoadFromXML(Element);
					// Validates the text as a 64-bit number before the parameter is returned.
					Param.GetValue();
					Result = Param;
				} // try
				catch (Exception __E) 
				{
					if (SBUtils.__Global.DefaultExceptionHandler(__E)) throw; else
					{
						object __Ref = Param; SBUtils.__Global.FreeAndNil(ref __Ref); Param = (TElXMLSOAPInt64Parameter)__Ref;
					} // on
				} // except
				return Result;
			}

			new public object @new()
			{
				return new TElXMLSOAPInt64Parameter();
			}
			#endregion RTTI
		}
		#endregion MetaClass
	} // TElXMLSOAPInt64Parameter


}
