namespace SBXMLCore
{
	/// <summary>
	/// Comment node (type 8). Canonical output keeps comments only in the "with comments" methods
	/// (2 and 4); at document level those put a line break between the comment and the document
	/// element, as processing instructions do.
	/// </summary>
	public class TElXMLDOMComment : TElXMLDOMCharacterData
	{
		protected internal override int GetNodeType()
		{
			return 8;
		}

		protected internal override string GetLocalName()
		{
			return "#comment";
		}

		protected internal override short GetDelayLoadModeType()
		{
			return 4;
		}

		protected internal TElXMLDOMComment(TElXMLDOMDocument aOwner) : base(aOwner)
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
			if (!Parser().CheckFor("<!--", false))
				return false;
			string s = Parser().UntilString("--", false);
			if (!Parser().CheckFor(">", false))
				Parser().RaiseExc("TElXMLDOMComment: \"--\" inside a comment");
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
			if ((aMethod == 1) || (aMethod == 3))
				return;
			TElXMLDOMElement Doc = (fParentNode is TElXMLDOMDocument) ? (fParentNode as TElXMLDOMDocument).DocumentElement : null;
			if ((aMethod != 0) && (Doc != null) && (Doc.RelativeIndex < RelativeIndex))
				Parser().Write('\n');
			bool wasLoaded = false;
			if (!fLoaded)
			{
				ReloadData(7);
				wasLoaded = true;
			}
			Parser().Write("<!--");
			Parser().Write(fNodeValue);
			Parser().Write("-->");
			if (wasLoaded)
			{
				fNodeValue = "";
				fLoaded = false;
			}
			if ((aMethod != 0) && (Doc != null) && (Doc.RelativeIndex > RelativeIndex))
				Parser().Write('\n');
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMComment res = new TElXMLDOMComment(aCloneOwner);
			if (!fLoaded)
				ReloadData(7);
			res.fNodeValue = fNodeValue;
			return res;
		}
	}
}
