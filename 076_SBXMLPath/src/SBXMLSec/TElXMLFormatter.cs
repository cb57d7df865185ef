/*
 * Formats XML output by hooking each step that appends elements or text to the DOM, letting the
 * OnFormatElement and OnFormatText events adjust the result. While a hook runs, FLevel counts
 * nesting depth and FPath holds a slash-separated chain of ancestor names. Both are extended with
 * the parent's name and restored in a finally block, even if an event throws. The element event
 * may return a tag, added as text in the parent just before the child, and an endtag, appended
 * inside the child after its content. Push and Pop extend and trim the same state across nested
 * saves, and Clear resets it.
 */
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLDefs;
using SBXMLCore;

using static SBXMLSec.__Global;

namespace SBXMLSec
{
	// TElXMLFormatter

    [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElXMLFormatter : TElXMLCustomFormatter
    {
        public TElXMLFormatter()
        {
        }

        protected int FLevel;
        protected String FPath;
        protected TSBXMLFormatElementEvent FOnFormatElement;
        protected TSBXMLFormatTextEvent FOnFormatText;


        /// <summary>
        /// Known signature, encryption and XAdES namespaces get fixed prefixes whatever prefix the
        /// document uses, so event paths stay stable. Other elements keep NodeName, and null yields
        /// "".
        /// </summary>
        protected String GetElementName(TElXMLDOMElement Element)
        {
            if (Element == null)
                return "";
            
            if (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#")
                return "ds:" + Element.LocalName;
            if (Element.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#")
                return "xenc:" + Element.LocalName;
            if (Element.NamespaceURI == "http://www.w3.org/2002/07/decrypt#")
                return "http://www.w3.org/2002/07/decrypt#:" + Element.LocalName;
            if (Element.NamespaceURI == "http://www.w3.org/2001/10/xml-exc-c14n#")
                return "ec:" + Element.LocalName;
            if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#")
                return "xades_v111:" + Element.LocalName;
            if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#")
                return "xades_v122:" + Element.LocalName;
            if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#")
                return "xades_v132:" + Element.LocalName;
            return Element.NodeName;
        }

        
        public override void AppendElement(TElXMLDOMElement Parent, TElXMLDOMElement Child)
		{
			if ((OnFormatElement != null))
			{	
				String oldPath = FPath;
				String tag = "";
				String endtag = "";
				
				FPath += "/" + GetElementName(Parent);
				FLevel++;
				try
				{
					OnFormatElement(this, Child, FLevel, FPath, ref tag, ref endtag);
				}
				finally
				{
					FPath = oldPath;
					FLevel--;
				}
				
				// The tag goes into Parent before Child is appended, so it ends up as the text
				// just ahead of Child.
				if ((tag ?? "").Length > 0)
					AddTextToXMLElement(tag, Parent);
				
				Parent.AppendChild(Child);

				if ((endtag ?? "").Length > 0)
					AddTextToXMLElement(endtag, Child);
			}
			else
				Parent.AppendChild(Child);
		}

		public override TElXMLDOMElement AppendElement(TElXMLDOMElement Parent, TElXMLCustomElement Child,
            TElXMLDOMDocument Document)
		{
			String oldPath;
			String tag;
			String endtag;
			TElXMLDOMElement retval;
			if ((OnFormatElement != null))
			{	
				tag = "";
				endtag = "";
				oldPath = FPath;

				// With no parent the path is not extended, any tag is dropped and the element is
				// returned unattached, though the endtag is still added to it.
				if (Parent != null) 
					FPath += "/" + GetElementName(Parent);
				FLevel++;
				try
				{
					// Runs inside the raised level, so elements that SaveToXML appends through
					// this formatter see a deeper level and a path that includes Parent.
					retval = Child.SaveToXML(Document, this);
					OnFormatElement(this, retval, FLevel, FPath, ref tag, ref endtag);
				}
				finally
				{
					FPath = oldPath;
					FLevel--;
				}
				
				if (Parent != null)
				{
					if ((tag ?? "").Length > 0) 
						AddTextToXMLElement(tag, Parent);
					Parent.AppendChild(retval);
				}
				if ((endtag ?? "").Length > 0)
					AddTextToXMLElement(endtag, retval);
			}
			else
			{
				retval = Child.SaveToXML(Document, this);
				if (Parent != null) 
					Parent.AppendChild(retval);
			}
			return retval;
		}	
		
		
		public override void AppendElementWithText(TElXMLDOMElement Parent, TElXMLDOMElement Child,
			String ChildText, Int16 ChildTextType)
		{
			if ((OnFormatElement != null) || (OnFormatText != null))
			{
				String oldPath;
				String tag = "";
				String endtag = "";
				
				oldPath = FPath;
				FPath += "/" + GetElementName(Parent);
				FLevel++;
				try
				{
					// AppendText extends the path again with Child's name, so the text event sees
					// a level two above the caller's and a path ending in "/parent/child".
					AppendText(Child, ChildText, ChildTextType);

					if ((OnFormatElement != null))
						OnFormatElement(this, Child, FLevel, FPath, ref tag, ref endtag);
				}
				finally
				{
					FPath = oldPath;
					FLevel--;
				}

				if ((tag ?? "").Length > 0)
					AddTextToXMLElement(tag, Parent);
				
				Parent.AppendChild(Child);

				if ((endtag ?? "").Length > 0)
					AddTextToXMLElement(endtag, Child);
			}
			else
			{
				// Without either event, the text goes into Child before Child is attached.
				AddTextToXMLElement(ChildText, Child);
				Parent.AppendChild(Child);
			}
		}
				
		
		public override void AppendText(TElXMLDOMElement Parent, String Text, Int16 TextType)
		{
			if ((OnFormatText != null))
			{
				String text = Text;
                String oldPath;

                oldPath = FPath;
                FPath += "/" + GetElementName(Parent);
                FLevel++;
                
				try
				{
					// The handler may replace the text through the ref argument, and the
					// replacement is what gets added.
					OnFormatText(this, ref text, TextType, FLevel, FPath);
				}
				finally
				{
					FPath = oldPath;
					FLevel--;
				}
                
				AddTextToXMLElement(text, Parent);
			}
			else
				AddTextToXMLElement(Text, Parent);
		}
				

		public override void InsertBefore(TElXMLDOMElement Parent, TElXMLDOMNode ChildRef,
            TElXMLCustomElement Child, TElXMLDOMDocument Document)
		{
			if ((OnFormatElement != null))
			{
				TElXMLDOMElement retval;
				String oldPath;
				String tag = "";
				String endtag = "";
				
				oldPath = FPath;
				FPath += "/" + GetElementName(Parent);
				FLevel++;
				try
				{
					retval = Child.SaveToXML(Document, this);
					OnFormatElement(this, retval, FLevel, FPath, ref tag, ref endtag);
				}
				finally
				{
					FPath = oldPath;
					FLevel--;
				}

				// The tag is placed directly before ChildRef, which is where the new element will
				// go.
				if ((tag ?? "").Length > 0)
					InsertTextBeforeXMLElement(tag, Parent, ChildRef);
				
				Parent.InsertBefore(retval, ChildRef);

				if ((endtag ?? "").Length > 0)
					AddTextToXMLElement(endtag, retval);
			}
			else
				Parent.InsertBefore(Child.SaveToXML(Document, this), ChildRef);
		}
		
		
		public override void Clear()
		{
			FLevel = 0;
			FPath = "";
		}

		public override void Push(TElXMLDOMElement Element)
		{
			FLevel++;
			// The level rises even for a null element, but the path only gains a segment when
			// there is one.
			if (Element != null)
				FPath += "/" + GetElementName(Element);
		}

		public override void Pop()
		{
			FLevel--;
			// Drops the last "/name" segment, so "/ds:Signature/ds:SignedInfo" becomes
			// "/ds:Signature"; a path with no slash becomes "".
			int plen = (FPath ?? "").Length;
			while ((plen > 0) && (FPath[plen - 1] != '/'))
				plen--;
            if (plen > 0) FPath = FPath.Substring(0, plen - 1); else FPath = "";
		}

		// Properties
		public TSBXMLFormatElementEvent OnFormatElement
		{
			get
			{
				return FOnFormatElement;
			}
			set
			{
				FOnFormatElement = value;
			}
				
		}
		
		public TSBXMLFormatTextEvent OnFormatText
		{
			get
			{
				return FOnFormatText;
			}
			set
			{
				FOnFormatText = value;
			}
		}
		
		public int Level
		{
			get
			{
				return FLevel;
			}
			set
			{
				FLevel = value;
			}
		}
		
		public String Path
		{
			get
			{
				return FPath;
			}
			set
			{
				FPath = value;
			}
		}
	}
} // namespace
