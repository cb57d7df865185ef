/*
 * Defines the qualifier element for commitment type indications: a TElXMLAnyType subclass that
 * only fixes the default element name, plus a singleton metaclass whose @new overloads build
 * instances.
 */
using System.Runtime.CompilerServices;

using SBUtils;
namespace SBXMLAdES {
using System;

using SBXMLCore;
using SBXMLDefs;

public class TElXMLCommitmentTypeQualifier : TElXMLAnyType {
	/// <summary>
	/// TElXMLCommitmentTypeIndication.LoadFromXML calls this form once per qualifier child, giving
	/// the name "CommitmentTypeQualifier" and false for the V141 flag.
	/// </summary>
	public TElXMLCommitmentTypeQualifier(short AVersion) : this(AVersion, "CommitmentTypeQualifier", false) {}
	public TElXMLCommitmentTypeQualifier(short AVersion, string AName) : this(AVersion, AName, false) {}
	public TElXMLCommitmentTypeQualifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141) {}
	public override TElXMLAdESElement.MetaClass GetMetaClass() {
		return TElXMLCommitmentTypeQualifier.MetaClass.fInstance;
	}
	public class MetaClass : TElXMLAnyType.MetaClass {
		/// <summary>
		/// The static constructor creates it once, so GetMetaClass and Instance return the same
		/// object.
		/// </summary>
		internal static readonly TElXMLCommitmentTypeQualifier.MetaClass fInstance;
		public MetaClass() {}
		public static TElXMLCommitmentTypeQualifier.MetaClass Instance {
			get {
				return fInstance;
			}
		}
		public override Type ActualType {
			get {
				return typeof(TElXMLCommitmentTypeQualifier);
			}
		}
		static MetaClass() {
			fInstance = new TElXMLCommitmentTypeQualifier.MetaClass();
		}
		public object @new(short AVersion) {
			return new TElXMLCommitmentTypeQualifier(AVersion);
		}
		public object @new(short AVersion, string AName) {
			return new TElXMLCommitmentTypeQualifier(AVersion, AName);
		}
		/// <summary>
		/// Only this overload overrides the base metaclass, so callers holding the base type can
		/// still create qualifiers.
		/// </summary>
		public override object @new(short AVersion, string AName, bool SupportedV141) {
			return new TElXMLCommitmentTypeQualifier(AVersion, AName, SupportedV141);
		}
	}
}
}
