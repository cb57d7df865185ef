/*
 * Base type for SAML identifiers. CreateByName maps "BaseID" or "NameID" to a new empty element
 * and any other name to null.
 */
using System;
using SBXMLCore;

namespace SBXMLSAMLCore
{
	public class TElSAMLID : TElSAMLElement
	{
		public virtual bool CompareTo(TElSAMLID Other)
		{
			throw new EElSAMLError("Not implemented");
		}

		public static TElSAMLID CreateByName(String Name)
		{
			if (Name == "BaseID")
				return new TElSAMLBaseIDElement();
			else if (Name == "NameID")
				return new TElSAMLNameIDElement();
			
			return null;
		}
	}
}
