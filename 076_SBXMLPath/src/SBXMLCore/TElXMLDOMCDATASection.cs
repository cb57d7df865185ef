namespace SBXMLCore
{
	/// <summary>
	/// CDATA section (type 4): its text is kept as read. Plain and minimal output write it back as a
	/// section; canonical output writes it as escaped text, as C14N asks.
	/// </summary>
	public class TElXMLDOMCDATASection : TElXMLDOMText
	{
		protected internal override int GetNodeType()
		{
			return 4;
		}

		protected internal override string GetLocalName()
		{
			return "#cdata-section";
		}

		protected internal TElXMLDOMCDATASection(TElXMLDOMDocument aOwner) : base(aOwner)
		{
		}

		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			if (aReload)
			{
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
				fPosInStream = (int)Parser().LastPos;
			if (!Parser().CheckFor("<![CDATA[", false))
				return false;
			string s = Parser().UntilString("]]>", false);
			if ((Mode & 4) == 4)
			{
				fNodeValue = s;
				fLoaded = true;
			}
			else
			{
				fNodeValue = "";
				fLoaded = false;
			}
			fLenInStream = (int)(Parser().LastPos - fPosInStream);
			return true;
		}

		protected internal override void InternalSaveToStream(short aMethod)
		{
			if ((aMethod != 0) && (fParentNode is TElXMLDOMDocument))
				return;
			bool wasLoaded = false;
			if (!fLoaded)
			{
				ReloadData(7);
				wasLoaded = true;
			}
			if ((aMethod == 0) || (aMethod == 5))
			{
				Parser().Write("<![CDATA[");
				Parser().Write(fNodeValue);
				Parser().Write("]]>");
			}
			else
				NormalizeAndSaveTextToStream(fNodeValue, aMethod);
			if (wasLoaded)
			{
				fNodeValue = "";
				fLoaded = false;
			}
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMCDATASection res = new TElXMLDOMCDATASection(aCloneOwner);
			if (!fLoaded)
				ReloadData(7);
			res.fNodeValue = fNodeValue;
			return res;
		}
	}
}
