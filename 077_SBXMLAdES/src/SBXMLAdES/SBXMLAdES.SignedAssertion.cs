/*
 * Defines a signed-assertion element as a TElXMLAnyType whose default element name is
 * SignedAssertion. It adds no state and inherits loading, saving and copying from its base. Its
 * MetaClass keeps one shared instance that reports this type and creates objects from a version, a
 * name and SupportedV141.
 */
using System;
using SBXMLCore;
using SBASN1Tree;
using SBASN1;
using SBUtils;
using SBStrUtils;
using SBX509;
using SBPKCS7;
using SBXMLDefs;
using SBHTTPSClient;
using SBTSPClient;
using TimeSpan = System.TimeSpan;
using SBOCSPCommon;
using SBXMLSec;

namespace SBXMLAdES
{
	public class TElXMLSignedAssertion : TElXMLAnyType
	{
		/// <summary>
		/// The shorter constructors fill in SignedAssertion as the name and false for
		/// SupportedV141.
		/// </summary>
		public TElXMLSignedAssertion(short AVersion) : this(AVersion, "SignedAssertion", false) {}
		
		public TElXMLSignedAssertion(short AVersion, string AName) : this(AVersion, AName, false) {}
		
		public TElXMLSignedAssertion(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public class MetaClass : TElXMLAnyType.MetaClass
		{
			internal static readonly MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public MetaClass() : base()
			{
			}

			new public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSignedAssertion);
				}
			}

			public object @new(short AVersion)
			{
				return new TElXMLSignedAssertion(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLSignedAssertion(AVersion, AName);
			}

			/// <summary>
			/// Only this overload overrides the base factory; the other two are extra helpers.
			/// </summary>
			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSignedAssertion(AVersion, AName, SupportedV141);
			}
		}
	}

}
