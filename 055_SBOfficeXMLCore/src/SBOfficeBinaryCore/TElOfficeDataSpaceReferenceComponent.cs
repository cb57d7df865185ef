using System;

namespace SBOfficeBinaryCore
{
	/// <summary>A reference component of a data-space map entry: type (0 stream, 1 storage) and name.</summary>
	public class TElOfficeDataSpaceReferenceComponent
	{
		public uint ReferenceComponentType;
		public string ReferenceComponent = "";
	}
}
