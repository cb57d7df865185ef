using System;
using System.Collections.Generic;
using System.IO;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>A DataSpaceMapEntry (MS-OFFCRYPTO 2.1.6.1): the components a data space applies to, and its name.</summary>
	public class TElOfficeDataSpaceMapEntry : TElOfficeBinaryObject
	{
		private readonly List<TElOfficeDataSpaceReferenceComponent> FComponents = new List<TElOfficeDataSpaceReferenceComponent>();

		public string DataSpaceName = "";

		public int Add(TElOfficeDataSpaceReferenceComponent Component)
		{
			FComponents.Add(Component);
			return FComponents.Count - 1;
		}

		public TElOfficeDataSpaceReferenceComponent this[int Index]
		{
			get { return FComponents[Index]; }
		}

		/// <summary>Written with its leading length field, which counts the whole entry.</summary>
		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			MemoryStream Body = new MemoryStream();
			GetBytes32(Body, (uint)FComponents.Count);
			foreach (TElOfficeDataSpaceReferenceComponent C in FComponents)
			{
				GetBytes32(Body, C.ReferenceComponentType);
				WriteUnicodeLPP4(Body, C.ReferenceComponent);
			}
			WriteUnicodeLPP4(Body, DataSpaceName);
			GetBytes32(Stream, (uint)Body.Length + 4);
			Body.WriteTo(Stream);
		}
	}
}
