using System;
using System.ComponentModel;

using SBUtils;
using SBXMLCore;
using SBXMLSOAPCore;

namespace SBXMLSOAP
{
	/// <summary>
	/// A SOAP message: the envelope of a DOM document, loaded from it or built in it.
	/// </summary>
	public class TElXMLSOAPMessage : TSBComponentBase
	{
		protected TElXMLSOAPEnvelope FEnvelope;

		public TElXMLSOAPMessage(Component AOwner) : base(AOwner)
		{
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public void Clear()
		{
			object o = FEnvelope;
			SBUtils.__Global.FreeAndNil(ref o);
			FEnvelope = null;
		}

		/// <summary>
		/// Version 1 is SOAP 1.1, 2 is SOAP 1.2; the default prefix is "soap".
		/// </summary>
		public void CreateEnvelope(TElXMLDOMDocument Document, short Version)
		{
			CreateEnvelope(Document, Version, "soap");
		}

		/// <summary>
		/// The envelope becomes the document element, with the prefix declared on it for the
		/// version's namespace.
		/// </summary>
		public void CreateEnvelope(TElXMLDOMDocument Document, short Version, string Prefix)
		{
			Clear();
			string NS = SBXMLSOAPCore.__Global.GetSOAPNamespaceURI(Version);
			string Name = SBStrUtils.__Global.StringIsEmpty(Prefix) ? "Envelope" : Prefix + ":Envelope";
			FEnvelope = new TElXMLSOAPEnvelope(Document, Version, NS, Name);
			if (!SBStrUtils.__Global.StringIsEmpty(Prefix))
				FEnvelope.XMLElement.SetAttributeNS("", "xmlns:" + Prefix, NS);
		}

		public void LoadFromXML(TElXMLDOMDocument Document)
		{
			if (Document == null)
				throw new EElXMLSOAPError(725002, "No XML document available.");
			LoadFromXML(Document.DocumentElement);
		}

		/// <summary>
		/// The version comes from the namespace of the Envelope element; an element of another
		/// namespace or name is refused.
		/// </summary>
		public void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLSOAPError(725003, "No XML element available.");
			short Version;
			if (Element.NamespaceURI == SBXMLSOAPCore.__Global.GetSOAPNamespaceURI(SBXMLSOAPCore.__Global.SOAP_v1_1))
				Version = SBXMLSOAPCore.__Global.SOAP_v1_1;
			else if (Element.NamespaceURI == SBXMLSOAPCore.__Global.GetSOAPNamespaceURI(SBXMLSOAPCore.__Global.SOAP_v1_2))
				Version = SBXMLSOAPCore.__Global.SOAP_v1_2;
			else
				throw new EElXMLSOAPError(725009, "Invalid XML element.");
			TElXMLSOAPEnvelope Envelope = new TElXMLSOAPEnvelope(Version, Element.NamespaceURI);
			try
			{
				Envelope.LoadFromXML(Element);
			}
			catch (Exception)
			{
				object o = Envelope;
				SBUtils.__Global.FreeAndNil(ref o);
				throw;
			}
			FEnvelope = Envelope;
		}

		public TElXMLSOAPEnvelope Envelope
		{
			get { return FEnvelope; }
		}

		/// <summary>
		/// The version of the loaded or built envelope; 0 when there is none.
		/// </summary>
		public short SOAPVersion
		{
			get { return (FEnvelope != null) ? FEnvelope.SOAPVersion : (short)0; }
		}
	}
}
