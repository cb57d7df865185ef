namespace SBXMLAdES {

	using System;
	using System.Collections;

	using SBUtils;
	using SBStringList;
	using SBASN1Tree;
	using SBPKCS7;
	using SBTSPClient;

	using SBXMLCore;
	using SBXMLDefs;
	using SBXMLSec;

//
// Global definitions
//

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public partial class __Global {
#if KEPT_OUT_REPEAT // repeat of a member of SBXMLAdES.__Global; the copy built is 077_SBXMLAdES/src/SBXMLAdES/SBXMLAdES.Unit.cs
	public const short XAdES = 1;
	public const short XAdES_BES = 2;
	public const short XAdES_EPES = 3;
	public const short XAdES_T = 4;
	public const short XAdES_C = 5;
	public const short XAdES_X = 6;
	public const short XAdES_X_L = 7;
	public const short XAdES_A = 8;
	
	public const short XAdES_v1_1_1 = 1;
	public const short XAdES_v1_2_2 = 2;
	public const short XAdES_v1_3_2 = 3;

	public const short xqtNone = 1;
	public const short xqtOIDAsURN = 2;
	public const short xqtOIDAsURI = 3;

	public const short xemDER = 1;
	public const short xemCER = 2;
	public const short xemBER = 3;
	public const short xemPER = 4;
	public const short xemXER = 5;

	public const short xrtByName = 1;
	public const short xrtByKey = 2;

	/// <summary>
	/// Maps the signed-properties namespace back to a version constant. Any namespace that is not
	/// recognised falls back to v1.1.1 rather than failing.
	/// </summary>
	public static short GetXAdESVersion(string NamespaceURI) 	{
		if (NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#")
			return XAdES_v1_1_1;
		else if (NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#")
			return XAdES_v1_2_2;
		else if (NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#")
			return XAdES_v1_3_2;
		else
			return XAdES_v1_1_1;
	}

	public static string GetXAdESNamespaceURI(short Version) {
		switch (Version) {
			case XAdES_v1_1_1:
				return "http://uri.etsi.org/01903/v1.1.1#";

			case XAdES_v1_2_2:
				return "http://uri.etsi.org/01903/v1.2.2#";

			case XAdES_v1_3_2:
				return "http://uri.etsi.org/01903/v1.3.2#";

			default:
				return "http://uri.etsi.org/01903/v1.1.1#";
		}
	}

	/// <summary>
	/// For v1.3.2 the reference type URI has no version segment, unlike the earlier versions.
	/// </summary>
	public static string GetXAdESReferenceType(short Version) {
		switch (Version) {
			case XAdES_v1_1_1:
				return "http://uri.etsi.org/01903/v1.1.1#SignedProperties";

			case XAdES_v1_2_2:
				return "http://uri.etsi.org/01903/v1.2.2#SignedProperties";

			case XAdES_v1_3_2:
				return "http://uri.etsi.org/01903#SignedProperties";

			default:
				return "http://uri.etsi.org/01903/v1.1.1#SignedProperties";
		}
	}
#endif

	/// <summary>
	/// Writes the value as xsd:dateTime with milliseconds and a "Z" suffix, for example
	/// "2004-03-07T09:05:03.007Z". The fields are taken as they are, with no conversion to UTC, so
	/// the caller must pass a UTC value for the suffix to be true.
	/// </summary>
	internal static string DateTimeToXMLString(DateTime Value) {
		ushort Year;
		ushort Month;
		ushort Day;
		string Date;
		string StrYear;
		string StrMonth;
		string StrDay;
		string Time;
		string StrHour;
		string StrMin;
		string StrSec;
		string StrMSec;


		Year = (ushort)Value.Year;
		Month = (ushort)Value.Month;
		Day = (ushort)Value.Day;

		// Month and day are already below 100. The modulo only bounds them to two digits for the
		// padding below.
		Month %= 100;
		Day %= 100;

		StrYear = Year.ToString();
		StrMonth = Month.ToString();
		StrDay = Day.ToString();

		// The year is padded to four digits, so year 33 becomes "0033". Time fields are padded to
		// two digits and milliseconds to three.
		while (StrYear.Length < 4)
			StrYear = "0" + StrYear;

		if (StrMonth.Length == 1)
			StrMonth = "0" + StrMonth;

		if (StrDay.Length == 1)
			StrDay = "0" + StrDay;

		Date = StrYear + "-" + StrMonth + "-" + StrDay;

		StrHour = Value.Hour.ToString();
		StrMin = Value.Minute.ToString();
		StrSec = Value.Second.ToString();
		StrMSec = Value.Millisecond.ToString();

		if (StrHour.Length == 1)
			StrHour = "0" + StrHour;

		if (StrMin.Length == 1)
			StrMin = "0" + StrMin;

		if (StrSec.Length == 1)
			StrSec = "0" + StrSec;

		while (StrMSec.Length < 3)
			StrMSec = "0" + StrMSec;

		Time = StrHour + ":" + StrMin + ":" + StrSec + "." + StrMSec + "Z";

		return Date + "T" + Time;
	}

	internal static DateTime XMLStringToDateTime(string Value) {
		ushort Year;
		ushort Month;
		ushort Day;

		ushort Hour;
		ushort Min;
		ushort Sec;
		ushort MSec;

		string Date, Time;

		int p;
		bool neg;

		DateTime result;

		// An empty or null input gives DateTime.MinValue instead of an exception. Malformed
		// non-empty input throws from Convert.ToUInt16 or the DateTime constructor.
		if (((Value)?.Length ?? 0) == 0)
		{
			result = DateTime.MinValue;
			return result;
		}

		// Each scan starts at index 1, not 0, so a first character equal to the separator is taken
		// as part of the field. If no separator is found, p ends past the string, the field takes
		// everything, and the rest becomes empty.
		p = 1;

		while ((p < ((Value)?.Length ?? 0)) && (Value[p] != '-'))
			p++;

		p++;

		Year = Convert.ToUInt16(Value.Substring(0,p - 1));
		Date = Value.Substring(p, ((Value)?.Length ?? 0) - p);

		p = 1;

		while ((p < ((Date)?.Length ?? 0)) && (Date[p] != '-'))
			p++;

		p++;

		Month = Convert.ToUInt16(Date.Substring(0, p - 1));
		Date = Date.Substring(p, ((Date)?.Length ?? 0) - p);

		p = 1;
		
		while ((p < ((Date)?.Length ?? 0)) && (Date[p] != 'T'))
			p++;

		p++;

		Day = Convert.ToUInt16(Date.Substring(0, p - 1));
		Date = Date.Substring(p, ((Date)?.Length ?? 0) - p);

		p = 1;

		while ((p < ((Date)?.Length ?? 0)) && (Date[p] != ':'))
			p++;

		p++;

		Hour = Convert.ToUInt16(Date.Substring(0, p - 1));
		Date = Date.Substring(p, ((Date)?.Length ?? 0) - p);

		p = 1;

		while ((p < ((Date)?.Length ?? 0)) && (Date[p] != ':'))
			p++;

		p++;

		Min = Convert.ToUInt16(Date.Substring(0, p - 1));
		Date = Date.Substring(p, ((Date)?.Length ?? 0) - p);

		p = 1;

		// The seconds field stops at a fraction, a zone designator or an offset sign, whichever
		// comes first. Without an end marker it runs to the end of the string.
		while ((p < ((Date)?.Length ?? 0)) && (Date[p] != 'Z') && (Date[p] != '+') && (Date[p] != '-') && (Date[p] != '.'))
			p++;

		p++;

		Sec = Convert.ToUInt16(Date.Substring(0, p - 1));

		// Time keeps the terminator itself ('.', 'Z', '+' or '-'), so the checks below can look at
		// Time[0]. It is empty when no zone or fraction follows.
		Time = Date.Substring(p - 1, ((Date)?.Length ?? 0)-p + 1);

		MSec = 0;

		if ((((Time)?.Length ?? 0) > 0) && (Time[0] == '.')) {
			p = 1;

			while ((p < ((Time)?.Length ?? 0)) && (Time[p] != 'Z') && (Time[p] != '+') && (Time[p] != '-') && (Time[p] != '.'))
				p++;

			p++;

			Date = Time.Substring(1, p - 2);
			Time = Time.Substring(p - 1, ((Time)?.Length ?? 0) - p + 1);

			// The fraction is scaled to milliseconds by padding or cutting to three digits. For
			// example, ".5" gives 500 and ".12345" gives 123.
			while (Date.Length < 3)
				Date += "0";

			if (Date.Length > 3)
				Date = Date.Substring(0, 3);

			MSec = Convert.ToUInt16(Date);
		}

		// The DateTime is built before the offset is applied. Its Kind stays Unspecified, even
		// though the value is UTC once the offset has been applied.
		result = new DateTime(Year, Month, Day, Hour, Min, Sec, MSec);

		if ((((Time)?.Length ?? 0) == 0) || (Time[0] == 'Z'))
			return result;

		// A '+' offset is subtracted and a '-' offset added, which turns local time into UTC. For
		// example, "10:00:00+02:00" gives 08:00.
		neg = Time[0] == '+';

		// The offset hour starts after the sign, and the scan begins at 2 so the hour has at least
		// one digit. The minutes must follow a ':'. If there is no ':', Substring(p, ...) with p
		// past the end throws.
		p = 2;

		while ((p < ((Time)?.Length ?? 0)) && (Time[p] != ':'))
			p++;

		p++;

		Hour = Convert.ToUInt16(Time.Substring(1, p - 2));

		Min = Convert.ToUInt16(Time.Substring(p, ((Time)?.Length ?? 0) - p));

		if (neg)
			result -= new TimeSpan(Hour, Min, 0);
		else
			result += new TimeSpan(Hour, Min, 0);

		return result;
	}

#if KEPT_OUT_REPEAT // repeat of a member of SBXMLAdES.__Global; the copy built is 077_SBXMLAdES/src/SBXMLAdES/SBXMLAdES.Unit.cs
	/// <summary>
	/// Builds the timestamp class that matches the version, loads it, and appends it to the list.
	/// Only after a successful Add does the list own the object. On failure the new object is freed
	/// and the exception rethrown.
	/// </summary>
	internal static void LoadTimestamp(TElXMLCustomTimestampList TimestampList, TElXMLDOMElement Element, short Version, string Name) {
		TElXMLTimestamp TS;
		TElXMLTimestamp_v1_2_2 TS2;
		TElXMLGenericTimestamp TS3;
		object Obj;

		// An unknown version throws here, whereas GetXAdESNamespaceURI falls back to v1.1.1.
		switch (Version) 		{
			case XAdES_v1_1_1:
				TS = new TElXMLTimestamp(Version, Name);
				try {
					TS.LoadFromXML(Element);
					TimestampList.Add(TS);
				}
				catch {
					Obj = TS;
					SBUtils.__Global.FreeAndNil(ref Obj);
					TS = Obj as TElXMLTimestamp;
					throw;
				}
				break;

			case XAdES_v1_2_2:
				TS2 = new TElXMLTimestamp_v1_2_2(Version, Name);
				try {
					TS2.LoadFromXML(Element);
					TimestampList.Add(TS2);
				}
				catch {
					Obj = TS2;
					SBUtils.__Global.FreeAndNil(ref Obj);
					TS2 = Obj as TElXMLTimestamp_v1_2_2;
					throw;
				}
				break;

			case XAdES_v1_3_2:
				TS3 = new TElXMLGenericTimestamp(Version, Name);
				try 				{
					TS3.LoadFromXML(Element);
					TimestampList.Add(TS3);
				}
				catch {
					Obj = TS3;
					SBUtils.__Global.FreeAndNil(ref Obj);
					TS3 = Obj as TElXMLGenericTimestamp;
					throw;
				}
				break;

			default:
				throw new EElXMLAdESError("XAdES version not supported.");
		}
	}

	/// <summary>
	/// Expects MessageImprint to be exactly SEQUENCE { AlgorithmIdentifier SEQUENCE, OCTET STRING
	/// digest }. Returns the hash algorithm for its OID and fills DigestData. Returns 0 and leaves
	/// DigestData untouched when the structure does not match or the algorithm cannot be processed.
	/// </summary>
	internal static int ParseTimestampMessageImprint(TElClientTSPInfo Info, ref byte[] DigestData)
	{
		TElASN1ConstrainedTag MessageImprint;
		TElASN1ConstrainedTag miParms;
		byte[] oid = null;
		byte[] _params = null;
		int retcode;
		object Obj;

		int result = 0;

		MessageImprint = new TElASN1ConstrainedTag();
		try {
			if ((MessageImprint.LoadFromBuffer(Info.MessageImprint)) && (MessageImprint.Count == 1) &&
				MessageImprint.GetField(0).CheckType(0x30,true))
			{
				miParms = MessageImprint.GetField(0) as TElASN1ConstrainedTag;
				if ((miParms.Count == 2) && miParms.GetField(0).CheckType(0x30,true) &&
					miParms.GetField(1).CheckType(0x04,false))
				{
					retcode = SBPKCS7.__Global.ProcessAlgorithmIdentifier(miParms.GetField(0), ref oid, ref _params, false);
					if (retcode == 0) {
						result = SBConstants.__Global.GetHashAlgorithmByOID(oid);
						DigestData = ((miParms.GetField(1)) as TElASN1SimpleTag).Content;
					}
				}
			}
		}
		finally {
			// The parsed tree is always freed. DigestData keeps the Content array taken from it.
			Obj = MessageImprint;
			SBUtils.__Global.FreeAndNil(ref Obj);
			MessageImprint = Obj as TElASN1ConstrainedTag;
		}

		return result;
	}
#endif
}

#if KEPT_OUT_REPEAT // repeat; the copy built is 077_SBXMLAdES/src/SBXMLAdES
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class Unit : __Global {
		public Unit() {
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public abstract class TElXMLAdESElement : TElXMLCustomElement {
		protected internal string FName;
		protected internal string FNamespaceURI;
		protected internal short FVersion;

		/// <summary>
		/// Only the name is copied. The version and namespace keep the values this instance was
		/// built with.
		/// </summary>
		public virtual void Assign(TElXMLAdESElement Source) {
			FName = Source.FName;
		}

		public abstract bool IsEmpty();
		
		public TElXMLAdESElement(short AVersion) : this(AVersion, "") {
		}

		/// <summary>
		/// The namespace is fixed from the version at construction. LoadFromXML rejects elements
		/// from any other namespace.
		/// </summary>
		public TElXMLAdESElement(short AVersion, string AName) {
			FVersion = AVersion;
			FName = AName;
			FNamespaceURI = __Global.GetXAdESNamespaceURI(FVersion);
		}

		public virtual TElXMLAdESElement.MetaClass GetMetaClass() {
			return TElXMLAdESElement.MetaClass.instance;
		}

	public short XAdESVersion { get { return FVersion; } }
		/*опубликованные метаклассы*/
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class MetaClass {
		protected internal MetaClass() {
		}
		public static MetaClass Instance { get { return instance; } }
		internal static readonly MetaClass instance = new MetaClass();
			public virtual System.Type ActualType { get { return typeof(TElXMLAdESElement); } }

			public virtual Object @new(short AVersion, string AName) {
				throw new System.Exception("Abstract Class");
			}

			public virtual Object @new(short AVersion) {
				throw new System.Exception("Abstract Class");
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLAnyType : TElXMLAdESElement {
		protected TElXMLDOMNode FValue;

		/// <summary>
		/// The previous node is freed before the new one is stored. After the assignment this
		/// object owns the node passed in.
		/// </summary>
		protected void SetValue(TElXMLDOMNode Value) {
			object Obj = FValue;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FValue = Obj as TElXMLDOMNode;
			FValue = Value;
		}

		public override void Assign(TElXMLAdESElement Source) 		{
			if (Source as TElXMLAnyType == null) 			{
                throw new EElXMLAdESError("Invalid type cast");
			}

			// The source value is deep-cloned, so the two elements never share a DOM node.
			base.Assign(Source);
			object Obj = FValue;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FValue = Obj as TElXMLDOMNode;
			if ((Source as TElXMLAnyType).FValue != null)
				FValue = (Source as TElXMLAnyType).FValue.CloneNode(true);
		}

		public override void Clear() 		{
			base.Clear();
			object Obj = FValue;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FValue = Obj as TElXMLDOMNode;
		}

		public override bool IsEmpty() {
			return (FValue == null);
		}

		/// <summary>
		/// The local name is compared without regard to case, but the namespace must match exactly.
		/// The element is deep-cloned, so FValue stays valid independently of the source document.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element) 		{
			Clear();

			if (Element == null) 
			{
                throw new EElXMLAdESError("No XML element available.");
			}
			if ((!(Element as TElXMLDOMElement != null) ||
				SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI) 
			{
                throw new EElXMLAdESError("Invalid XML element.");
			}

			FXMLElement = Element;
			FValue = Element.CloneNode(true);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) 		{
			TElXMLDOMNode RootNode;
			TElXMLDOMElement E;

			if (Document == null) 
			{
                throw new EElXMLAdESError("No XML document available.");
			}

			// With a name, a fresh element is created and only the children of the stored node are
			// copied into it, so the stored root's own name and attributes are replaced. With an
			// empty name, the stored node is cloned whole. With neither a name nor a value, null
			// is returned.
			if (((FName)?.Length ?? 0) > 0) 
			{
				E = Document.CreateElementNS(FNamespaceURI, FName);
				if (FValue != null) 
				{
					RootNode = FValue.FirstChild;
					while (RootNode != null) 
					{
						E.AppendChild(RootNode.CloneNode(true, Document));
						RootNode = RootNode.NextSibling;
					}
				}
			}
			else
			if (FValue != null)
				E = FValue.CloneNode(true, Document) as TElXMLDOMElement;
			else
				E = null;

			FXMLElement = E;

			return E;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() {
			return TElXMLAnyType.MetaClass.instance;
		}
	
	public TElXMLAnyType(short AVersion) : base(AVersion) {
	}

	public TElXMLAnyType(short AVersion, string AName) : base(AVersion, AName) {
	}

	public TElXMLDOMNode Value { get { return FValue; } set { SetValue(value); } }
		/*опубликованные метаклассы*/
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class MetaClass : TElXMLAdESElement.MetaClass {
		protected internal MetaClass() {
		}
		public static new MetaClass Instance { get { return instance; } }
		internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElXMLAnyType); } }

			public override Object @new(short AVersion, string AName) {
				return new TElXMLAnyType(AVersion, AName);
			}

			public override Object @new(short AVersion) {
				return new TElXMLAnyType(AVersion);
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLAnyTypeList {
		protected ArrayList FItems;

		protected int GetCount() {
			return FItems.Count;
		}

		protected TElXMLAnyType GetItem(int Index) {
			if (Index >= 0 && Index < Count)
				return FItems[Index] as TElXMLAnyType;
			else
                throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		public TElXMLAnyTypeList() {
			FItems = new ArrayList();
		}

		/// <summary>
		/// Each item is deep-copied into a new element of the given version. The source items are
		/// not shared.
		/// </summary>
		public void Assign(TElXMLAnyTypeList Source, short AVersion) 
		{
			Clear();
			for (int i = 0; i <= Source.FItems.Count - 1; i++)
			{
				var t = new TElXMLAnyType(AVersion);
				t.Assign(Source.FItems[i] as TElXMLAnyType);
				FItems.Add(t);
			}
		}

		/// <summary>
		/// Adding null is ignored and gives -1 instead of an index.
		/// </summary>
		public int Add(TElXMLAnyType AItem) {
			if (AItem != null)
				return FItems.Add(AItem);
			else
				return -1;
		}

		/// <summary>
		/// Insert has no bounds or null check of its own, unlike Add and Delete.
		/// </summary>
		public void Insert(int Index, TElXMLAnyType AItem) {
			FItems.Insert(Index, AItem);
		}

		public void Delete(int Index) {
			if (Index >= 0 && Index < Count)
				FItems.RemoveAt(Index);
			else
                throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		public void Clear() {
			FItems.Clear();
		}

		public int Count {
			get {
				return GetCount();
			}
		}

		public TElXMLAnyType this[int Index] {
			get {
				return GetItem(Index);
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLObjectIdentifier : TElXMLAdESElement {
		
        protected string FDescription;
		protected TElStringList FDocumentationReferences;
		protected string FIdentifier;
		protected short FIdentifierQualifier;

		/// <summary>
		/// Qualifier 1, 2 and 3 correspond to xqtNone, xqtOIDAsURN and xqtOIDAsURI.
		/// </summary>
		public TElXMLObjectIdentifier(short AVersion) : this(AVersion, "ObjectIdentifier") 		{
		}

		public TElXMLObjectIdentifier(short AVersion, string AName) : base(AVersion, AName) 		{
			FIdentifier = "";
			FIdentifierQualifier = 1;
			FDescription = "";
			FDocumentationReferences = new TElStringList();
		}

		public override void Assign(TElXMLAdESElement Source) 		{
			if (Source as TElXMLObjectIdentifier == null)
			{
                throw new EElXMLAdESError("Invalid type cast");
			}

			base.Assign(Source);

			FIdentifier = (Source as TElXMLObjectIdentifier).FIdentifier;
			FIdentifierQualifier = (Source as TElXMLObjectIdentifier).FIdentifierQualifier;
			FDescription = (Source as TElXMLObjectIdentifier).FDescription;
			FDocumentationReferences.Text = (Source as TElXMLObjectIdentifier).FDocumentationReferences.Text;
		}
		
		public override void Clear() 		{
			base.Clear();

			FIdentifier = "";
			FIdentifierQualifier = 1;
			FDescription = "";
			FDocumentationReferences.Clear();
		}

		public override bool IsEmpty() {
			String s;
			s = FIdentifier;
			return ( ((s)?.Length ?? 0) == 0) &&(((s = FDescription)?.Length ?? 0) == 0) &&(FDocumentationReferences.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element) 		{
			TElXMLDOMElement E;
			TElXMLDOMNode E2;
			string Q;

			Clear();

			if (Element == null)
			{
                throw new EElXMLAdESError("No XML element available.");
			}
			if ((!(Element as TElXMLDOMElement != null) ||
				SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI) 
			{
                throw new EElXMLAdESError("Invalid XML element.");
			}

			FXMLElement = Element;

			E = SBXMLSec.__Global.FindChildElementXAdES(Element, "Identifier", FNamespaceURI);

			if (E != null) 
			{
				FIdentifier = SBXMLSec.__Global.GetStrictTextFromXMLElement(E);

				// Qualifier values are matched without regard to case or surrounding spaces. A
				// missing attribute means no qualifier, and any other value throws.
				Q = E["Qualifier"].Trim().ToLower();
				
				if (((Q)?.Length ?? 0) == 0)
					FIdentifierQualifier = 1;
				else
				if (Q == "oidasurn")
					FIdentifierQualifier = 2;
				else
				if (Q == "oidasuri")
					FIdentifierQualifier = 3;
				else
                    throw new EElXMLAdESError("Qualifier type not supported.");
			}
			
			E = SBXMLSec.__Global.FindChildElementXAdES(Element, "Description", FNamespaceURI);

			if (E != null) 
			{
				FDescription = SBXMLSec.__Global.GetStrictTextFromXMLElement(E);
			}

			E = SBXMLSec.__Global.FindChildElementXAdES(Element, "DocumentationReferences", FNamespaceURI);

			if (E != null) 
			{
				E2 = E.FirstChild;
				while (E2 != null) 
				{
					// Only element children named DocumentationReference, compared without regard
					// to case, are collected. Text and other nodes are skipped.
					if (E2.NodeType == 1 && SBUtils.__Global.LowerCase(E2.LocalName) == "documentationreference")
						FDocumentationReferences.Add(SBXMLSec.__Global.GetStrictTextFromXMLElement(E2 as TElXMLDOMElement));
					E2 = E2.NextSibling;
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
			TElXMLDOMElement E;
			TElXMLDOMElement E1;
			TElXMLDOMElement E2;
			int i;

			if (Document == null)
			{
                throw new EElXMLAdESError("No XML document available.");
			}

			E = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = E;

			// Identifier is always written, even when empty. Description and
			// DocumentationReferences are written only when present.
			E1 = Document.CreateElementNS(FNamespaceURI, "Identifier");
			switch (FIdentifierQualifier) 			{
				case 1:
					break;

				case 2:
					E1["Qualifier"] = "OIDAsURN";
					break;

				case 3:
					E1["Qualifier"] = "OIDAsURI";
					break;

				default:
                    throw new EElXMLAdESError("Qualifier type not supported.");
			}

			if (Formatter != null)
				Formatter.AppendElementWithText(E, E1, FIdentifier, 0);
			else {
				SBXMLSec.__Global.AddTextToXMLElement(FIdentifier, E1);
				E.AppendChild(E1);
			}

			if (((FDescription)?.Length ?? 0) > 0) 
			{
				E1 = Document.CreateElementNS(FNamespaceURI, "Description");

				if (Formatter != null)
					Formatter.AppendElementWithText(E, E1, FDescription, 0);
				else {
					SBXMLSec.__Global.AddTextToXMLElement(FDescription, E1);
					E.AppendChild(E1);
				}
			}

			if (FDocumentationReferences.Count > 0) 
			{
				E1 = Document.CreateElementNS(FNamespaceURI, "DocumentationReferences");
				// The formatter is pushed so that the nested references get one more level of
				// indentation. It is popped before the container is appended to E.
				if (Formatter != null)
					Formatter.Push(E);

				for (i = 0; i <= FDocumentationReferences.Count - 1; i++) 
				{
					E2 = Document.CreateElementNS(FNamespaceURI, "DocumentationReference");

					if (Formatter != null)
						Formatter.AppendElementWithText(E1, E2, FDocumentationReferences.get_Strings(i), 0);
					else {
						SBXMLSec.__Global.AddTextToXMLElement(FDocumentationReferences.get_Strings(i), E2);
						E1.AppendChild(E2);
					}
				}

				if (Formatter != null) {
					Formatter.Pop();
					Formatter.AppendElement(E, E1);
				}
				else
					E.AppendChild(E1);
			}

			return E;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() {
			return TElXMLObjectIdentifier.MetaClass.instance;
		}
	
	public string Description { get { return FDescription; } set { FDescription = value; } }
	
	public TElStringList DocumentationReferences { get { return FDocumentationReferences; } }
	
	public string Identifier { get { return FIdentifier; } set { FIdentifier = value; } }
	
	public short IdentifierQualifier { get { return FIdentifierQualifier; } set { FIdentifierQualifier = value; } }
		/*опубликованные метаклассы*/
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class MetaClass : TElXMLAdESElement.MetaClass {
		protected internal MetaClass() {
		}
		public static new MetaClass Instance { get { return instance; } }
		internal static new readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType { get { return typeof(TElXMLObjectIdentifier); } }

			public override Object @new(short AVersion, string AName) {
				return new TElXMLObjectIdentifier(AVersion, AName);
			}

			public override Object @new(short AVersion) {
				return new TElXMLObjectIdentifier(AVersion);
			}
		}
	}
#endif
}
