using System;
using SBXMLCore;

namespace SBOfficeXMLCore
{
	/// <summary>
	/// Base of the keyEncryptor entries of an agile encryption descriptor; URI names the kind
	/// (password or certificate).
	/// </summary>
	public abstract class TElOfficeXMLKeyEncryptor : TElXMLCustomElement
	{
		protected string FURI = "";

		public string URI
		{
			get { return FURI; }
		}
	}
}
