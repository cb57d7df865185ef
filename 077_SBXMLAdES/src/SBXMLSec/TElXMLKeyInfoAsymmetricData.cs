/*
 * Declares the asymmetric-key kind of key info data. It adds no state or behaviour of its own to
 * TElXMLKeyInfoData and only takes part in its metaclass scheme. The nested MetaClass is one
 * shared instance that reports TElXMLKeyInfoAsymmetricData as its actual type. Its two @new
 * overloads build instances by passing the ownership flag, and optionally a crypto provider
 * manager and provider, straight to the matching constructors.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;
using SBUtils;
using SBCustomCertStorage;
using System.Security.Cryptography.X509Certificates;
using SBHashFunction;
using SBRandom;
using SBRSA;
using SBASN1Tree;
using SBASN1;
using SBDSA;
using SBCustomCertStorage;
using SBPEM;
using SBPublicKeyCrypto;
using SBConstants;
using SBX509;
using SBX509Ext;
using SBMessages;
using SBCryptoProv;
using SBConstants;
using SBOCSPCommon;
using SBOCSPClient;
using SBX509Ext;
using SBSymmetricCrypto;
using SBXMLCore;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Runtime.Versioning;
using System.Runtime.ExceptionServices;

namespace SBXMLSec
{
	#pragma warning disable 1591, 1573, 1572, 3021

	public class TElXMLKeyInfoAsymmetricData : TElXMLKeyInfoData
	{

		public class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			/// <summary>
			/// The single shared instance, returned by Instance and by GetMetaClass on every object
			/// of this class.
			/// </summary>
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass() : base() {
			}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoAsymmetricData);
				}
			}

			public override object @new(bool AOwnResources)  {
				return new TElXMLKeyInfoAsymmetricData(AOwnResources);
			}

			/// <summary>
			/// Factory used when a specific provider manager and provider must back the new object.
			/// </summary>
			public override object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)  {
				return new TElXMLKeyInfoAsymmetricData(AOwnResources, Manager, Prov);
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass() {
			return MetaClass.Instance;
		}

		public TElXMLKeyInfoAsymmetricData(bool AOwnResources) : base(AOwnResources) {
		}

		public TElXMLKeyInfoAsymmetricData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov) {
		}
	}

	#pragma warning restore 1591, 1573, 1572, 3021
}
