/*
 * Defines a claimed-role element as a TElXMLAnyType with the default element name ClaimedRole and
 * no added state. TElXMLSignerRole creates these while loading, and TElXMLClaimedRolesList.AddText
 * creates one for each text value. The nested MetaClass is a shared factory that reports this
 * type.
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
	public class TElXMLClaimedRole : TElXMLAnyType
	{
		/// <summary>
		/// The shorter constructors default the name to ClaimedRole and SupportedV141 to false.
		/// </summary>
		public TElXMLClaimedRole(short AVersion) : this(AVersion, "ClaimedRole", false) {}

		public TElXMLClaimedRole(short AVersion, string AName) : this(AVersion, AName, false) {}

		public TElXMLClaimedRole(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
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
					return typeof(TElXMLClaimedRole);
				}
			}

			public object @new(short AVersion)
			{
				return new TElXMLClaimedRole(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLClaimedRole(AVersion, AName);
			}

			/// <summary>
			/// Only this overload overrides the base factory; the other two are extra helpers.
			/// </summary>
			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLClaimedRole(AVersion, AName, SupportedV141);
			}
		}
	}

}
