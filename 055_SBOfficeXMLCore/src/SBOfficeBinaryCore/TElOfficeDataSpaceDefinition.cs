using System;
using System.Collections.Generic;
using System.IO;
using SBOfficeCommon;

namespace SBOfficeBinaryCore
{
	/// <summary>A DataSpaceDefinition stream (MS-OFFCRYPTO 2.1.7): the transforms a data space applies, in order.</summary>
	public class TElOfficeDataSpaceDefinition : TElOfficeBinaryObject
	{
		private readonly List<string> FTransformReferences = new List<string>();

		public int Add(string TransformReference)
		{
			FTransformReferences.Add(TransformReference);
			return FTransformReferences.Count - 1;
		}

		public override void SaveToStream(Stream Stream)
		{
			if (Stream == null) throw new EElOfficeWriteError(733956, "No Stream Available");
			GetBytes32(Stream, 8);
			GetBytes32(Stream, (uint)FTransformReferences.Count);
			foreach (string T in FTransformReferences)
				WriteUnicodeLPP4(Stream, T);
		}
	}
}
