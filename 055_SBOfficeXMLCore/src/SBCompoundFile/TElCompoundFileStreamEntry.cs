using System;
using OpenMcdf;

namespace SBCompoundFile
{
	/// <summary>A stream entry; Stream opens its data (a new stream object on each call).</summary>
	public class TElCompoundFileStreamEntry : TElCompoundFileCustomEntry
	{
		private CfbStream FCreated;

		protected internal TElCompoundFileStreamEntry(TElCompoundFileStorage Storage, TElCompoundFileStorageEntry Parent, string Name, CfbStream Created)
			: base(Storage, Parent, Name)
		{
			FCreated = Created;
		}

		public TElCompoundFileVirtualStream Stream
		{
			get
			{
				CfbStream S = FCreated ?? FParent.FCFStorage.OpenStream(FName);
				FCreated = null;
				return new TElCompoundFileVirtualStream(S);
			}
		}
	}
}
