/*
 * Base for SAML elements. It keeps the DOM element it was loaded from, an optional security
 * handler and a free-form tag. By default it saves by returning that same element instead of
 * building a new one.
 */
using System;
using SBXMLCore;

namespace SBXMLSAMLCore
{
	public class TElSAMLElement : TElXMLCustomElement
	{
		/// <summary>
		/// Returns the loaded element's inner XML, markup included, or the empty string before any
		/// load.
		/// </summary>
		protected String GetTextValue()
		{
	    if (FXMLElement != null)
				return FXMLElement.InnerXML;
			
			return SBStrUtils.__Global.EmptyString;
		}

		protected object FTag;
		protected TElSAMLSecurityHandler FHandler;

		public virtual void Assign(TElSAMLElement Other)
		{
			// Handler and DOM element are shared by reference; Tag is not copied.
			FHandler = Other.FHandler;
			FXMLElement = Other.XMLElement;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");

			Clear();
			FXMLElement = Element;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			return FXMLElement;
		}

		public object Tag { get { return FTag; } set { FTag = value; } }
		public TElSAMLSecurityHandler Handler { get { return FHandler; } set { FHandler = value; } }
		
		public String TextValue 
		{
			get 
			{
				return GetTextValue(); 
			} 
		}

	}
}
