/*
 * Models the XAdES EncapsulatedOCSPValue element as an encapsulated PKI data element that adds
 * only a default element name and its own metaclass. The metaclass is one shared instance, created
 * in its static constructor and returned by GetMetaClass. Its @new overloads build instances
 * through the same constructor chain as direct construction.
 */
using System;
using SBXMLDefs;

namespace SBXMLAdES
{
/// <summary>
/// This class represents an encapsulated OCSP data.
/// </summary>
public class TElXMLEncapsulatedOCSPValue : TElXMLEncapsulatedPKIData
{
    /// <summary>
    /// Defaults the element name to EncapsulatedOCSPValue; the two-argument form then passes false
    /// for SupportedV141.
    /// </summary>
    public TElXMLEncapsulatedOCSPValue( short AVersion ) : this( AVersion, "EncapsulatedOCSPValue" )
    {
		;
    }

    public TElXMLEncapsulatedOCSPValue( short AVersion, string AName ) : this( AVersion, AName, false )
    {
	}

    public TElXMLEncapsulatedOCSPValue( short AVersion, string AName, bool SupportedV141 ) : base( AVersion, AName, SupportedV141 )
    {
	}


	public override TElXMLAdESElement.MetaClass GetMetaClass()
	{
		return MetaClass.fInstance;
	}
    
	
	public class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
	{
		internal static readonly MetaClass fInstance;

		public MetaClass()
		{
			;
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
				return typeof(TElXMLEncapsulatedOCSPValue);
			}
		}


		static MetaClass()
		{
			fInstance = new MetaClass();
		}

		public object @new( short AVersion )
		{
			return new TElXMLEncapsulatedOCSPValue( AVersion );
		}

		public object @new( short AVersion, string AName )
		{
			return new TElXMLEncapsulatedOCSPValue( AVersion, AName );
		}

		public override object @new( short AVersion, string AName, bool SupportedV141 )
		{
			return new TElXMLEncapsulatedOCSPValue( AVersion, AName, SupportedV141 );
		}
	}
	
}
}
