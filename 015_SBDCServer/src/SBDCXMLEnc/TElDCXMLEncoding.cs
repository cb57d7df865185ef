using System;
using System.IO;
using SBDCEnc;

namespace SBDCXMLEnc
{
	/// <summary>
	///   XML encoding implementation for DC.
	/// </summary>
	public class TElDCXMLEncoding : TElDCEncoding
	{
		/// <summary>
		/// Copies an XML element into a DC node recursively: attributes become "name=value" params,
		/// and child elements become child nodes in document order.
		/// </summary>
		protected void LoadNode(SBXMLCore.TElXMLDOMDocument Doc, SBXMLCore.TElXMLDOMElement Elem, TElDCNode Node)
		{
			int i;
			String s;
			int p;
			Node.Name = Elem.LocalName;

			for (i = 0; i <= Elem.Attributes.Count - 1; i++)
			{
				s = Elem.Attributes[i].LocalName + "=" + Elem.Attributes[i].NodeValue;
				Node.Params.Add(s);
			}

			if (Elem.ChildNodes != null)
			{
				for (i = 0; i <= Elem.ChildNodes.Length - 1; i++)
				{
					// If an element has several text children, the last one wins, because each one
					// overwrites Node.Value.
					if (Elem.ChildNodes[i] is SBXMLCore.TElXMLDOMText)
					{
						Node.Value = (Elem.ChildNodes[i] as SBXMLCore.TElXMLDOMText).Data;
					}
					else if (Elem.ChildNodes[i] is SBXMLCore.TElXMLDOMElement)
					{
						p = Node.AddNode();
						LoadNode(Doc, Elem.ChildNodes[i] as SBXMLCore.TElXMLDOMElement, Node.get_Nodes(p));
					}
				}
			}
		}

		protected void SaveNode(SBXMLCore.TElXMLDOMDocument Doc, SBXMLCore.TElXMLDOMElement Elem, TElDCNode Node)
		{
			SBXMLCore.TElXMLDOMElement elem1;
			int i;
			String name;
			String value;
			String s;
			// A non-empty value, or a node with no children, is written as text, so child nodes
			// are dropped whenever a value is set. A leaf with a null value still gets a text
			// node.
			if (((Node.Value != null) ? Node.Value.Length : 0) > 0 || Node.NodeCount == 0)
			{
				Elem.AppendChild(Doc.CreateTextNode(Node.Value));
			}
			else
			{
				for (i = 0; i <= Node.NodeCount - 1; i++)
				{
					elem1 = Doc.CreateElement(Node.get_Nodes(i).Name);
					Elem.AppendChild(elem1);
					SaveNode(Doc, elem1, Node.get_Nodes(i));
				}
			}

			// Params are split back into name and value, mirroring the "name=value" form that
			// LoadNode produces.
			for (i = 0; i <= Node.Params.Count - 1; i++)
			{
				s = Node.Params.get_Strings(i);
				SBStrUtils.__Global.StringSplitPV(s, out name, out value);
				Elem.set_AttribStrings(name, value);
			}
		}

		/// <summary>
		///   Encodes DC tree into an output stream.
		/// </summary>
		/// <param name="Root">
		///   The root of a DC tree to be encoded.
		/// </param>
		/// <param name="Stream">
		///   Output stream to write the DC to.
		/// </param>
		public override void Encode(TElDCNode Root, Stream Stream)
		{
			// Writes the whole tree as one XML document whose root element takes the root node's
			// name.
			SBXMLCore.TElXMLDOMDocument doc;
			SBXMLCore.TElXMLDOMElement rootElem;
			doc = new SBXMLCore.TElXMLDOMDocument();
			try
			{
				rootElem = doc.CreateElement(Root.Name);
				doc.AppendChild(rootElem);
				SaveNode(doc, rootElem, Root);
				doc.SaveToStream(Stream);
			}
			finally
			{
				object obj = doc;
				SBUtils.__Global.FreeAndNil(ref obj);
				doc = (SBXMLCore.TElXMLDOMDocument)obj;
			}
		}

		/// <summary>
		///   Decodes a DC from a stream.
		/// </summary>
		/// <param name="Root">
		///   Root of a DC tree to be decoded.
		/// </param>
		/// <param name="Stream">
		///   Input stream to read the DC from.
		/// </param>
		/// <param name="Count">
		///   Number of bytes to read from the stream as the allegedly DC-encoded data.
		/// </param>
		public override void Decode(TElDCNode Root, Stream Stream, int Count)
		{
			SBXMLCore.TElXMLDOMDocument doc;
			doc = new SBXMLCore.TElXMLDOMDocument();
			try
			{
				// Count is not used here. The document is read from the stream's current position
				// as UTF-8.
				doc.LoadFromStream(Stream, false, 4, "utf-8", false);
				// The document element is mapped onto the caller's Root, so Root's name and
				// content come from the XML root.
				LoadNode(doc, doc.DocumentElement, Root);
			}
			finally
			{
				object obj = doc;
				SBUtils.__Global.FreeAndNil(ref obj);
				doc = (SBXMLCore.TElXMLDOMDocument)obj;
			}
		}

		public override String GetName()
		{

			return "XML";
		}

		public override String GetDescription()
		{

			return "XML DC encoding";
		}
	}
}
