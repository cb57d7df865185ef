/*
 * Declares the abstract base for timestamp elements in this XAdES model. Subclasses must supply
 * three things: the timestamp info, a check of that info, and obtaining a timestamp through a TSP
 * client, each taking an optional provider manager and provider. The one-argument CheckTimestamp
 * and Timestamp overloads pass null for both, so what happens without a provider is decided by the
 * subclass override. The nested MetaClass reports this type for runtime type lookup but refuses to
 * build instances.
 */
using System;
using System.Runtime.CompilerServices;
using SBUtils;
using SBConstants;
using SBX509;
using SBCustomCertStorage;
using SBTSPClient;
using SBASN1;
using SBRTL;
using SBCryptoProv;
using SBRDN;
using SBHashFunction;
using SBStringList;
using SBMessages;
using SBBlowfish;
using SBAES;
using SBASN1Tree;
using SBCrypto;
using SBXMLCore;
using SBXMLTransform;
using SBXMLDefs;

namespace SBXMLAdES
{
	public abstract class TElXMLCustomTimestamp : TElXMLAdESElement
	{
		public abstract TElClientTSPInfo GetTimestampInfo();
		public abstract bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov);
		public abstract int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov);
		/// <summary>
		/// Passes null manager and provider straight to the three-argument override, which alone
		/// decides how nulls are handled.
		/// </summary>
		public bool CheckTimestamp(TElClientTSPInfo Info)
		{
			return CheckTimestamp(Info, null, null);
		}

		public int Timestamp(TElCustomTSPClient TSPClient)
		{
			return Timestamp(TSPClient, null, null);
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		protected internal TElXMLCustomTimestamp(short AVersion) : base(AVersion)
		{
		}

		protected TElXMLCustomTimestamp(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		protected internal TElXMLCustomTimestamp(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLCustomTimestamp.MetaClass fInstance = new TElXMLCustomTimestamp.MetaClass();
			static public TElXMLCustomTimestamp.MetaClass Instance
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return typeof(TElXMLCustomTimestamp);
				}
			}

			/// <summary>
			/// Any factory call through this metaclass fails with a plain Exception, because the
			/// described type is abstract.
			/// </summary>
			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				throw new Exception("abstract method");
			}

			protected internal object @new(short AVersion)
			{
				throw new Exception("abstract method");
			}
		}

	}
}
