/*
 * Edits a JNLP XML document held in an XML DOM that this object owns. Every accessor first finds
 * the root "jnlp" element and throws if it is absent, so the document must be loaded, or otherwise
 * contain that element, before the properties or setters are used. Codebase and href are read and
 * written as attributes of that element. SetSecurity adds or removes the security section, and
 * SetAppletDescParameter inserts or updates a named param under applet-desc. Saving always writes
 * UTF-8.
 */
using System;

using System.IO;


using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBStrUtils;
using SBXMLCharsets;
using static SBStrUtils.__Global;

namespace SBJNLP
{
    /*
     * TElJNLPFile
     */

    public class EElJNLPError : ESecureBlackboxError
    {
        /// <summary>
        /// Each constructor passes its arguments unchanged to the matching ESecureBlackboxError
        /// constructor.
        /// </summary>
        public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : 
            base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : 
            base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : 
            base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : 
            base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : 
            base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : 
            base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : 
            base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : 
            base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : 
            base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : 
            base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : 
            base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : 
            base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1) : 
            base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1) : 
            base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) :
            base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessage, Exception InnerException) :
            base(AErrorCode, AMessage, InnerException)
        {
        }

        public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessage) :
            base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        public EElJNLPError(int AErrorCode, string AMessage) :
            base(AErrorCode, AMessage)
        {
        }

        public EElJNLPError(string AMessage) :
            base(AMessage)
        {
        }
    }

    /// <summary>
    /// Holds one JNLP document and changes it in place.
    /// </summary>
    public class TElJNLPFile : TSBDisposableBase
    {
        /// <summary>
        /// Created in the constructor and freed in Destroy; every accessor depends on it.
        /// </summary>
        protected TElXMLDOMDocument FDoc;

        private TElXMLDOMElement GetJnlpElement()
        {
            // A missing jnlp element is an error here, so every getter and setter that calls this
            // throws on a document without one.
            TElXMLDOMElement result = FDoc.FindNode("jnlp") as TElXMLDOMElement;
            if (result == null)
            {
                throw new EElJNLPError(225281, "<jnlp> node not found");
            }

            return result;
        }

        private string GetJnlpCodebase()
        {
            return GetJnlpAttribute("codebase");
        }

        private void SetJnlpCodebase(string Value)
        {
            SetJnlpAttribute("codebase", Value);
        }

        private string GetJnlpHref() 
        {
            return GetJnlpAttribute("href");
        }

        private void SetJnlpHref(string Value)
        {
            SetJnlpAttribute("href", Value);
        }

        private string GetJnlpAttribute(string Name) 
        {
            TElXMLDOMNode Node = GetJnlpElement();
            TElXMLDOMAttr Attr = Node.Attributes.GetNamedItem(Name) as TElXMLDOMAttr;
            
            // A missing attribute reads as an empty string, so callers cannot tell it apart from
            // an attribute set to empty.
            if (Attr == null) 
            {
               return SBStrUtils.__Global.EmptyString;
            }

            return Attr.Value;
        }

        private void SetJnlpAttribute(string Name, string Value)
        {
            TElXMLDOMNode Node = GetJnlpElement();
            TElXMLDOMAttr Attr = Node.Attributes.GetNamedItem(Name) as TElXMLDOMAttr;

            // A missing attribute is created and added before the value is set, so the setter also
            // works on a fresh jnlp element.
            if (Attr == null)
            {
                Attr = FDoc.CreateAttribute(Name);
                Node.Attributes.Add(Attr);
            }

            Attr.Value = Value;
        }

        public TElJNLPFile()
	    {
		    FDoc = new TElXMLDOMDocument();
	    }

        public override void Destroy()
        { 
            // The document is freed before base.Destroy runs.
            Object tempObject = FDoc; SBUtils.__Global.FreeAndNil(ref tempObject); FDoc = (TElXMLDOMDocument) tempObject; base.Destroy();
        }

        public void LoadFromStream(Stream Stream)
        {
            FDoc.LoadFromStream(Stream);
        }

        public void SaveToStream(Stream Stream)
        {
            // A new UTF-8 codec is made for each save and freed afterwards, even when writing
            // fails.
            TElXMLUTF8Codec codec = new TElXMLUTF8Codec();
            try
            {
                FDoc.SaveToStream(Stream, (short)0, codec);
            }
            finally
            {
                {
                    Object tempObject; tempObject = codec; SBUtils.__Global.FreeAndNil(ref tempObject); codec = (TElXMLUTF8Codec) tempObject;
                }
            }
        }


        /// <summary>
        /// With sevNone the security element is removed; any other value makes sure security
        /// contains all-permissions.
        /// </summary>
        public void SetSecurity(TSBJNLPSecurityValue Value)
        {
            TElXMLDOMNode JnlpNode = GetJnlpElement();
            TElXMLDOMNode SecurityNode = JnlpNode.FindNode("security");
            if (SecurityNode == null)
            {
                // Nothing to remove, so no element is created.
                if (Value == TSBJNLPSecurityValue.sevNone)
                    return;
                SecurityNode = FDoc.CreateElement("security");
                JnlpNode.AppendChild(SecurityNode);
            }

            if (Value == TSBJNLPSecurityValue.sevNone)
            {
                // The whole security element is removed, including any other children it had.
                JnlpNode.RemoveChild(SecurityNode);
                return;
            }

            // Only all-permissions is ensured; other existing children of security are kept.
            TElXMLDOMNode PermissionsNode = SecurityNode.FindNode("all-permissions");
            if (PermissionsNode == null)
            {
                PermissionsNode = FDoc.CreateElement("all-permissions");
                SecurityNode.AppendChild(PermissionsNode);
            }            
        }

        public void SetAppletDescParameter(string Name, string Value) 
        {
            // The param is looked up among the direct children of applet-desc.
            TElXMLDOMNode JnlpNode = GetJnlpElement();
            TElXMLDOMNode AppletDescNode = JnlpNode.FindNode("applet-desc");
            TElXMLDOMNodeList PList = AppletDescNode.ChildNodes;
            TElXMLDOMElement PNode = null;
            int i;

            TElXMLDOMNode node;
            TElXMLDOMAttr attr;
            string s;

            for (i = 0; i < PList.Length; i++)
            {
                node = PList[i];
                // Node type 1 is an element in the DOM, so text and comment nodes are skipped.
                if (node.NodeType != 1)
                    continue;

                if (!StringEquals(node.NodeName, "param"))
                    continue;

                s = (node as TElXMLDOMElement).get_AttribStrings("name");

                if (!StringEquals(s, Name, true))
                    continue;

                // The first matching param wins; later duplicates with the same name are left
                // untouched.
                PNode = node as TElXMLDOMElement;
                break;
            }

            // With no matching param, a new one is made with a double-quoted name attribute and
            // appended to applet-desc.
            if (PNode == null)
            {
                PNode = FDoc.CreateElement("param");
                attr = FDoc.CreateAttribute("name");
                attr.Quote = '\"';
                attr.Value = Name;                
                PNode.Attributes.Add(attr);
                AppletDescNode.AppendChild(PNode);
            }

            // An existing value attribute is updated in place; otherwise a double-quoted one is
            // added.
            if (PNode.HasAttribute("value"))
                PNode.set_AttribStrings("value", Value);
            else
            {
                attr = FDoc.CreateAttribute("value");
                attr.Quote = '\"';
                attr.Value = Value;
                PNode.Attributes.Add(attr);
            }
        }

        /// <summary>
        /// Reading any of these properties throws when the document has no jnlp element.
        /// </summary>
        public TElXMLDOMElement JnlpElement
	        { 
                get { return GetJnlpElement();}                
        }
        public string JnlpCodebase
	    { 
            get { return GetJnlpCodebase();}
            set { SetJnlpCodebase(value);}
        }
        public string JnlpHref
	    { 
            get { return GetJnlpHref();}
            set { SetJnlpHref(value);}            
        }


    }
}
