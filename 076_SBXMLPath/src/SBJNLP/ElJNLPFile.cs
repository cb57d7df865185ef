/*
 * Wraps an XML DOM document holding a JNLP file, so callers can load it, read and set the root
 * jnlp element's codebase and href attributes, add or remove a security block, and set applet
 * parameters, then save it again as UTF-8. Every property and setter finds the root through
 * GetJnlpElement, which throws EElJNLPError when no jnlp node is found. A document with that root
 * must therefore be loaded before any of them is used. The class owns its DOM document and frees
 * it in Destroy.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using SBUtils;
using SBStrUtils;
using SBXMLCore;
using SBXMLCharsets;

namespace SBJNLP
{
	/// <summary>
	/// Implements JNLP-file related errors.
	/// </summary>
	public class EElJNLPError : ESecureBlackboxError
	{
		public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
		
		public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}
		
		public EElJNLPError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}
		
		public EElJNLPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}
		
		public EElJNLPError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}
		
		public EElJNLPError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
		
		public EElJNLPError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}
		
		public EElJNLPError(string AMessage) : base(AMessage) {}
	}

	public class TElJNLPFile : TSBDisposableBase
	{
		/// <summary>
		/// Created empty by the constructor, filled by LoadFromStream, changed in place by the
		/// setters, and freed by Destroy.
		/// </summary>
		protected TElXMLDOMDocument FDoc;

		private TElXMLDOMElement GetJnlpElement()
		{
			TElXMLDOMElement Element;

			// The as-cast also yields null when the found node is not an element, so that case
			// raises the same error as a missing node.
			Element = FDoc.FindNode("jnlp") as TElXMLDOMElement;

			if (Element == null)
				throw new EElJNLPError(225281, "<jnlp> node not found");

			return Element;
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
			TElXMLDOMNode Node;
			TElXMLDOMAttr Attr;

			Node = GetJnlpElement();
			Attr = (Node.Attributes.GetNamedItem(Name) as TElXMLDOMAttr);

			// A missing attribute reads as an empty string, so callers cannot tell an absent
			// attribute from an empty one.
			return (Attr == null) ? SBStrUtils.__Global.EmptyString : Attr.Value;
		}

		private void SetJnlpAttribute(string Name, string Value)
		{
			TElXMLDOMNode Node;
			TElXMLDOMAttr Attr;

			Node = GetJnlpElement();
			Attr = (Node.Attributes.GetNamedItem(Name) as TElXMLDOMAttr);
			
			// Adds the attribute on first write, so setting codebase on a file that has none adds
			// it instead of failing.
			if (Attr == null)
			{
				Attr = FDoc.CreateAttribute(Name);
				Node.Attributes.Add(Attr);
			}

			Attr.Value = Value;
		}

		public TElJNLPFile() : base()
		{
			FDoc = new TElXMLDOMDocument();
		}

		public override void Destroy()
		{
			// FreeAndNil takes an object by reference, so the field goes through a local and is
			// assigned back. After this line FDoc is null.
			object Doc = FDoc;
			SBUtils.__Global.FreeAndNil(ref Doc);
			FDoc = Doc as TElXMLDOMDocument;
			base.Destroy();
		}

		public void LoadFromStream(Stream Stream)
		{
			FDoc.LoadFromStream(Stream);
		}

		public void SaveToStream(Stream Stream)
		{
			TElXMLUTF8Codec Codec;

			Codec = new TElXMLUTF8Codec();

			// The finally block frees the codec even when writing the stream throws.
			try
			{
				FDoc.SaveToStream(Stream, 0, Codec);
			}
			finally
			{
				object CodecObj = Codec;
				SBUtils.__Global.FreeAndNil(ref CodecObj);
				Codec = CodecObj as TElXMLUTF8Codec;
			}
		}

		/// <summary>
		/// With ssvUnknown, any security element is removed, and nothing is created if none exists.
		/// Any other value makes sure a security element holding an all-permissions child is
		/// present; other children already under security are left as they are.
		/// </summary>
		public void SetSecurity(TSBJNLPSecurityValue Value)
		{
			TElXMLDOMNode Node;
			TElXMLDOMNode Parent;
			TElXMLDOMNode PermissionsNode;

			Node = GetJnlpElement();
			Parent = Node.FindNode("security");

			if (Parent == null)
			{
				if (Value == TSBJNLPSecurityValue.ssvUnknown)
					return;

				Parent = FDoc.CreateElement("security");
				Node.AppendChild(Parent);
			}

			// Reached with ssvUnknown only when a security element already existed, because a
			// missing one returned early above.
			if (Value == TSBJNLPSecurityValue.ssvUnknown)
			{
				Node.RemoveChild(Parent);
				return;
			}

			PermissionsNode = Parent.FindNode("all-permissions");

			if (PermissionsNode == null)
			{
				PermissionsNode = FDoc.CreateElement("all-permissions");
				Parent.AppendChild(PermissionsNode);
			}
		}

		/// <summary>
		/// Updates the value of the named param under applet-desc, or adds a new param if none
		/// matches. For example, calling it with "mode" and "x" on an empty applet-desc gives one
		/// param element with name="mode" and value="x".
		/// </summary>
		public void SetAppletDescParameter(string Name, string Value)
		{
			TElXMLDOMNode Node;
			TElXMLDOMNode AppletDescNode;
			TElXMLDOMNode CurNode;
			TElXMLDOMElement ParamElement;
			TElXMLDOMNodeList NodeList;
			string ParamNameStr;
			TElXMLDOMAttr Attribute;
			int I;

			ParamElement = null;

			Node = GetJnlpElement();
			AppletDescNode = Node.FindNode("applet-desc");

			NodeList = AppletDescNode.ChildNodes;

			for (I = 0; I < NodeList.Length; I++)
			{
				CurNode = NodeList[I];
				
				// Node type 1 is the DOM element type, so text, comment and other non-element
				// children are skipped.
				if (CurNode.NodeType != 1)
					continue;

				if (!SBStrUtils.__Global.StringEquals(CurNode.NodeName, "param"))
					continue;

				ParamNameStr = (CurNode as TElXMLDOMElement)["name"];

				if (!SBStrUtils.__Global.StringEquals(ParamNameStr, Name, true))
					continue;

				ParamElement = (CurNode as TElXMLDOMElement);
				// Only the first matching param is updated; any later param with the same name is
				// left unchanged.
				break;
			}

			if (ParamElement == null)
			{
				// The new param goes at the end of applet-desc, and its name attribute is written
				// in double quotes.
				ParamElement = FDoc.CreateElement("param");

				Attribute = FDoc.CreateAttribute("name");
				Attribute.Quote = '\"';
				Attribute.Value = Name;
				ParamElement.Attributes.Add(Attribute);

				AppletDescNode.AppendChild(ParamElement);
			}

			// An existing value attribute is overwritten in place. Otherwise a new one is added
			// after the name attribute, also in double quotes.
			if (ParamElement.HasAttribute("value"))
			{
				ParamElement["value"] = Value;
			}
			else
			{
				Attribute = FDoc.CreateAttribute("value");
				Attribute.Quote = '\"';
				Attribute.Value = Value;
				ParamElement.Attributes.Add(Attribute);
			}
		}

		/// <summary>
		/// Each read searches the document again, and it throws the same error whenever the root is
		/// missing.
		/// </summary>
		public TElXMLDOMElement JnlpElement
		{
			get
			{
				return GetJnlpElement();
			}
		}

		public string JnlpCodebase
		{
			get
			{
				return GetJnlpCodebase();
			}
			set
			{
				SetJnlpCodebase(value);
			}
		}

		public string JnlpHref
		{
			get
			{
				return GetJnlpHref();
			}
			set
			{
				SetJnlpHref(value);
			}
		}
	}

}
