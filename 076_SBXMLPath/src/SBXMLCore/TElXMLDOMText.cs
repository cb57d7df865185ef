namespace SBXMLCore
{
	/// <summary>
	/// Text node (type 3). It parses and saves itself through TElXMLDOMCharacterData.
	/// </summary>
	public class TElXMLDOMText : TElXMLDOMCharacterData
	{
		protected internal override int GetNodeType()
		{
			return 3;
		}

		protected internal override string GetLocalName()
		{
			return "#text";
		}

		/// <summary>
		/// Text is read later when the load mode lacks bit 4, and dropped by UnloadData with that bit.
		/// </summary>
		protected internal override short GetDelayLoadModeType()
		{
			return 4;
		}

		protected internal TElXMLDOMText(TElXMLDOMDocument aOwner) : base(aOwner)
		{
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMText res = new TElXMLDOMText(aCloneOwner);
			if (!fLoaded)
				ReloadData(7);
			res.fNodeValue = fNodeValue;
			return res;
		}

	}
}
