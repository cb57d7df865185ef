using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509Ext;

namespace SBTSPCommon
{
	/// <summary>
	/// The content of a timestamp token (TSTInfo) that clients read and servers fill: the time,
	/// serial number, accuracy, nonce and the authority's name.
	/// </summary>
	[ToolboxItem(false)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElTSPInfo : TSBDisposableBase
	{
		protected internal byte[] FNonce;
		protected internal DateTime FTime;
		protected internal byte[] FSerialNumber;
		protected internal bool FAccuracySet;
		protected internal int FAccuracySec;
		protected internal int FAccuracyMilli;
		protected internal int FAccuracyMicro;
		protected internal TElGeneralName FTSAName;
		protected internal bool FTSANameSet;

		public TElTSPInfo() : base()
		{
			FNonce = SBUtils.__Global.EmptyArray();
			FSerialNumber = SBUtils.__Global.EmptyArray();
			FTSAName = new TElGeneralName();
		}

		public override void Destroy()
		{
			if (FTSAName != null)
				FTSAName.Dispose();
			FTSAName = null;
			base.Destroy();
		}

		public virtual TElTSPInfo.MetaClass GetMetaClass()
		{
			return TElTSPInfo.MetaClass.instance;
		}

		public virtual byte[] Nonce
		{
			get { return FNonce; }
			set { FNonce = SBUtils.__Global.CloneArray(value); }
		}

		public DateTime Time
		{
			get { return FTime; }
		}

		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
		}

		public bool AccuracySet
		{
			get { return FAccuracySet; }
		}

		public int AccuracySec
		{
			get { return FAccuracySec; }
		}

		public int AccuracyMilli
		{
			get { return FAccuracyMilli; }
		}

		public int AccuracyMicro
		{
			get { return FAccuracyMicro; }
		}

		public virtual TElGeneralName TSAName
		{
			get { return FTSAName; }
		}

		public bool TSANameSet
		{
			get { return FTSANameSet; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();

			protected internal MetaClass()
			{
			}

			public static MetaClass Instance { get { return instance; } }

			public virtual Type ActualType { get { return typeof(TElTSPInfo); } }

			public virtual object @new()
			{
				return new TElTSPInfo();
			}
		}

		/// <summary>
		/// The class-reference record of TElTSPInfo, parent of its descendants' records.
		/// </summary>
		[ComVisible(false)]
		[CLSCompliant(false)]
		public class TElTSPInfoClass : SecureBlackbox.System.TClassReference
		{
			internal static new TElTSPInfoClass Instance;

			public TElTSPInfoClass()
			{
				FInstanceTypeHandle = typeof(TElTSPInfo).TypeHandle;
			}

			static TElTSPInfoClass()
			{
				Instance = new TElTSPInfo.TElTSPInfoClass();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElTSPInfo).TypeHandle);
			}

			public virtual object CreateInstance()
			{
				return new TElTSPInfo();
			}
		}
	}
}
