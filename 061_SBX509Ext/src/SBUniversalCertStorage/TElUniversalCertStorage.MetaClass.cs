namespace SBUniversalCertStorage
{
	public partial class TElUniversalCertStorage
	{
		public new class MetaClass : SBUniversalKeyStorage.TElUniversalKeyStorage.MetaClass
		{
			public override System.Type ActualType { get { return typeof(TElUniversalCertStorage); } }

			public override object @new() { return new TElUniversalCertStorage(); }
		}
	}
}
