/*
 * Models CardDAV query filters as a tree of objects that read from and write to XML DOM elements.
 * A root filter holds prop-filters. Each prop-filter either marks its property as not defined or
 * holds text-match and param-filter children, and a param-filter holds at most one text-match.
 * LoadFromXML on each level checks the element name and attributes, builds child objects with
 * itself as parent and loads them recursively, returning false on input it rejects; SaveToXML
 * walks the same tree, creating and filling CardDAV-namespace child elements. Destroy tears the
 * tree down: root and prop filters free their lists, and a param-filter frees its text-match when
 * it owns it.
 */
using System;
using SBXMLUtils;
using SBUtils;
using System.Collections;
using SBStrUtils;
using System.IO;
using SBXMLDefs;
using SBXMLCore;
using System.Runtime.CompilerServices;

namespace SBWebDAVCommon{
	public partial class TElWebDAVTextMatchFilter : TElWebDAVFilter
	{
		/// <summary>
		/// Factory for this filter type, so code holding only a base MetaClass can construct the
		/// matching concrete filter with a given parent.
		/// </summary>
		public class MetaClass : TElWebDAVFilter.MetaClass
		{
			public override object @new(TElWebDAVFilter Parent)
			{
				return new TElWebDAVTextMatchFilter(Parent);
			}

			/// <summary>
			/// Single shared instance, created once by the static constructor and returned both by
			/// Instance and by GetMetaClass.
			/// </summary>
			internal static readonly MetaClass fInstance;
			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType { get { return typeof(TElWebDAVTextMatchFilter); } }

			static MetaClass() 
			{
				fInstance = new MetaClass();
			}
		}

		public TSBWebDAVFilterTextMatchCollation Collation {
			get{
				return FCollation;
			}
			set{
				FCollation = value;
			}
		}

		public TSBWebDAVFilterTextMatchType MatchType {
			get{
				return FMatchType;
			}
			set{
				FMatchType = value;
			}
		}

		public bool NegateCondition {
			get{
				return FNegateCondition;
			}
			set{
				FNegateCondition = value;
			}
		}

		public string Value {
			get{
				return FValue;
			}
			set{
				FValue = value;
			}
		}

		/// <summary>
		/// Returns the shared singleton rather than a new object, so every instance of this class
		/// reports the same MetaClass.
		/// </summary>
		public override TElWebDAVFilter.MetaClass GetMetaClass() {
			return MetaClass.fInstance;
		}

	}


	public partial class TElCardDavTextMatchFilter : TElWebDAVTextMatchFilter
	{
		public new class MetaClass : TElWebDAVTextMatchFilter.MetaClass
		{
			public override object @new(TElWebDAVFilter Parent)
			{
				return new TElCardDavTextMatchFilter(Parent);
			}

			/// <summary>
			/// Declared with new so this singleton hides, rather than replaces, the base text-match
			/// singleton.
			/// </summary>
			internal static readonly new MetaClass fInstance;
			public static new MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType { get { return typeof(TElCardDavTextMatchFilter); } }

			static MetaClass() 
			{
				fInstance = new MetaClass();
			}
		}

		public override TElWebDAVFilter.MetaClass GetMetaClass() {
			return MetaClass.fInstance;
		}

	}


	public partial class TElCardDavPropFilter : TElWebDAVFilter
	{
		public class MetaClass : TElWebDAVFilter.MetaClass
		{
			public override object @new(TElWebDAVFilter Parent)
			{
				return new TElCardDavPropFilter(Parent);
			}

			internal static readonly MetaClass fInstance;
			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType { get { return typeof(TElCardDavPropFilter); } }

			static MetaClass() 
			{
				fInstance = new MetaClass();
			}
		}

		public TSBWebDAVFilterTest Test {
			get{
				return FTest;
			}
			set{
				FTest = value;
			}
		}

		/// <summary>
		/// When true, the filter stands for an is-not-defined test, and its sub-filters are neither
		/// loaded nor saved.
		/// </summary>
		public bool IsNotDefined {
			get{
				return FIsNotDefined;
			}
			set{
				FIsNotDefined = value;
			}
		}

		/// <summary>
		/// Counts the sub-filter list directly, so it is zero right after construction and grows
		/// with AddSubFilter or LoadFromXML.
		/// </summary>
		public int SubFilterCount {
			get {
				return GetSubFilterCount();
			}
		}
		
		/// <summary>
		/// Indexed by position in the sub-filter list; an out-of-range index yields null instead of
		/// throwing.
		/// </summary>
		[IndexerName("SubFilters")]
		public TElWebDAVFilter this[int Index] {
			get {
				return GetSubFilter(Index);
			}
		}

		public override TElWebDAVFilter.MetaClass GetMetaClass() {
			return MetaClass.fInstance;
		}
	}


	public partial class TElCardDavFilter : TElWebDAVFilter
	{
		public class MetaClass : TElWebDAVFilter.MetaClass
		{
			public object @new()
			{
				return new TElCardDavFilter();
			}

			internal static readonly MetaClass fInstance;
			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType { get { return typeof(TElCardDavFilter); } }

			static MetaClass() 
			{
				fInstance = new MetaClass();
			}
		}

		public TSBWebDAVFilterTest Test {
			get{
				return FTest;
			}
			set{
				FTest = value;
			}
		}

		public int PropFilterCount {
			get {
				return GetPropFilterCount();
			}
		}
		
		/// <summary>
		/// Indexed access to prop-filters; an index outside 0..Count-1 returns null.
		/// </summary>
		[IndexerName("PropFilters")]
		public TElCardDavPropFilter this[int Index] {
			get {
                return GetPropFilter(Index);
			}
		}

		public override TElWebDAVFilter.MetaClass GetMetaClass() {
			return MetaClass.fInstance;
		}
	}


	public partial class TElCardDavParamFilter : TElWebDAVFilter
	{
		public class MetaClass : TElWebDAVFilter.MetaClass
		{
			public override object @new(TElWebDAVFilter Parent)
			{
				return new TElCardDavParamFilter(Parent);
			}

			internal static readonly MetaClass fInstance;
			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType { get { return typeof(TElCardDavParamFilter); } }

			static MetaClass() 
			{
				fInstance = new MetaClass();
			}
		}

		public TElCardDavTextMatchFilter TextMatch {
			get{
				return FTextMatch;
			}
			set{
				FTextMatch = value;
			}
		}

		/// <summary>
		/// Controls whether Destroy frees the current TextMatch; the setter only stores the flag
		/// and frees nothing itself.
		/// </summary>
		public bool OwnTextMatch {
			get{
				return FOwnTextMatch;
			}
			set{
				FOwnTextMatch = value;
			}
		}

		public bool IsNotDefined {
			get{
				return FIsNotDefined;
			}
			set{
				FIsNotDefined = value;
			}
		}

		public override TElWebDAVFilter.MetaClass GetMetaClass() {
			return MetaClass.fInstance;
		}
	}





	public partial class TElWebDAVTextMatchFilter : TElWebDAVFilter
	{
		protected internal TSBWebDAVFilterTextMatchCollation FCollation;
		protected internal TSBWebDAVFilterTextMatchType FMatchType;
		protected internal bool FNegateCondition;
		protected internal string FValue;
		/// <summary>
		/// Namespace string: empty for the generic text-match, set by the CardDAV subclass
		/// constructor.
		/// </summary>
		protected internal string FNS;

		/// <summary>
		/// Defaults are a contains match with no negation and an empty value; collation is not
		/// assigned here, so it keeps the enum's default value.
		/// </summary>
		public TElWebDAVTextMatchFilter(TElWebDAVFilter Parent) : base(Parent){
			FMatchType = TSBWebDAVFilterTextMatchType.wdfmContains;
			FNegateCondition = false;
			FValue = SBStrUtils.__Global.EmptyString;
			FNS = SBStrUtils.__Global.EmptyString;
		}

		public override void Destroy(){
			SBUtils.__Global.ReleaseString(ref FValue);
			SBUtils.__Global.ReleaseString(ref FNS);
			base.Destroy();
		}
		/// <summary>
		/// Attributes are read in order (collation, negate-condition, match-type), and each field
		/// is assigned as soon as it parses, so a false return part-way may leave earlier fields
		/// already changed.
		/// </summary>
		public override bool LoadFromXML(TElXMLDOMElement Element){
			TElXMLDOMAttr aAttr;

			bool result = false;

			if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "text-match")) return result;

			// A missing collation attribute keeps the current collation; an unrecognised one
			// throws instead of returning false.
			aAttr = Element.GetAttributeNode("collation");

			if (aAttr != null) {
				if (SBStrUtils.__Global.StringEquals(aAttr.Value, "i;unicode-casemap")) {
					FCollation = TSBWebDAVFilterTextMatchCollation.wdfcUnicode;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "i;ascii-casemap")) {
					FCollation = TSBWebDAVFilterTextMatchCollation.wdfcAscii;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "i;octet")) {
					FCollation = TSBWebDAVFilterTextMatchCollation.wdfcOctet;
				} else throw new EElWebDAVError(178692, "Precondition error");
			}

			// Only the exact values yes and no are accepted; any other value makes the load fail,
			// while an absent attribute keeps the current setting.
			aAttr = Element.GetAttributeNode("negate-condition");

			if (aAttr != null) {
				if (SBStrUtils.__Global.StringEquals(aAttr.Value, "yes")) {
					FNegateCondition = true;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "no")) {
					FNegateCondition = false;
				} else return result;
			}

			// An absent match-type keeps the current one, which is contains after construction; an
			// unrecognised value makes the load fail.
			aAttr = Element.GetAttributeNode("match-type");

			if (aAttr != null) {
				if (SBStrUtils.__Global.StringEquals(aAttr.Value, "contains")) {
					FMatchType = TSBWebDAVFilterTextMatchType.wdfmContains;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "equals")) {
					FMatchType = TSBWebDAVFilterTextMatchType.wdfmEquals;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "starts-with")) {
					FMatchType = TSBWebDAVFilterTextMatchType.wdfmStartsWith;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "ends-with")) {
					FMatchType = TSBWebDAVFilterTextMatchType.wdfmEndsWith;
				} else return result;
			}

			 // The filter's match text is the element's whole text content, read only after all
			 // attributes have been accepted.
			 FValue = Element.TextContent;

			return true;
		}

		/// <summary>
		/// Example: Ascii collation, StartsWith, no negation and value Smith give
		/// collation="i;ascii-casemap", match-type="starts-with" and text Smith, with no
		/// negate-condition attribute.
		/// </summary>
		public override void SaveToXML(TElXMLDOMElement Element){
			string s = null;

			switch (FCollation){
				case TSBWebDAVFilterTextMatchCollation.wdfcUnicode :
					s = "i;unicode-casemap";
					break;
				case TSBWebDAVFilterTextMatchCollation.wdfcAscii :
					s = "i;ascii-casemap";
					break;
				case TSBWebDAVFilterTextMatchCollation.wdfcOctet :
					s = "i;octet";
					break;
			}

			Element.SetAttribute("collation", s);
			SBUtils.__Global.ReleaseString(ref s);

			// negate-condition is written only when true; loading treats an absent attribute as
			// keeping the current value, which is false after construction.
			if (FNegateCondition) Element.SetAttribute("negate-condition", "yes");

			switch (FMatchType){
				case TSBWebDAVFilterTextMatchType.wdfmContains :
					s = "contains";
					break;
				case TSBWebDAVFilterTextMatchType.wdfmEquals :
					s = "equals";
					break;
				case TSBWebDAVFilterTextMatchType.wdfmStartsWith :
					s = "starts-with";
					break;
				case TSBWebDAVFilterTextMatchType.wdfmEndsWith :
					s = "ends-with";
					break;
			}

			// match-type is always written, even for contains, the value the constructor uses when
			// the attribute is absent.
			Element.SetAttribute("match-type", s);
			SBUtils.__Global.ReleaseString(ref s);

			Element.TextContent = FValue;
		}

	}


	public partial class TElCardDavTextMatchFilter : TElWebDAVTextMatchFilter
	{

		/// <summary>
		/// Runs after the base constructor, so it replaces the base defaults with Unicode collation
		/// and the CardDAV namespace.
		/// </summary>
		public TElCardDavTextMatchFilter(TElWebDAVFilter Parent) : base(Parent){
			FCollation = TSBWebDAVFilterTextMatchCollation.wdfcUnicode;
			FNS = "urn:ietf:params:xml:ns:carddav";
		}

		public override void Destroy(){
			base.Destroy();
		}

	}


	public partial class TElCardDavPropFilter : TElWebDAVFilter
	{
		protected internal TSBWebDAVFilterTest FTest;
		/// <summary>
		/// Holds the text-match and param-filter children in document order; this object frees them
		/// in Destroy.
		/// </summary>
		protected internal System.Collections.ArrayList FSubFilters;
		protected internal bool FIsNotDefined;

		/// <summary>
		/// Children are appended to the existing list, and children loaded before a failing one
		/// stay in the list when false is returned.
		/// </summary>
		public override bool LoadFromXML(TElXMLDOMElement Element){
			TElXMLDOMAttr aAttr;
			TElXMLDOMNode aNode;
			TElWebDAVFilter aFilter;

			bool result = false;

			if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "prop-filter")) return result;

			// The name attribute is required; without it the load fails before test or children
			// are read.
			aAttr = Element.GetAttributeNode("name");

			if (aAttr != null) {
				FName = aAttr.Value;
			} else return result;

			// Only anyof and allof are accepted; without the attribute the current test, anyof
			// after construction, is kept.
			aAttr = Element.GetAttributeNode("test");

			if (aAttr != null) {
				if (SBStrUtils.__Global.StringEquals(aAttr.Value, "anyof")) {
					FTest = TSBWebDAVFilterTest.wdftAnyOf;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "allof")) {
					FTest = TSBWebDAVFilterTest.wdftAllOf;
				} else return result;
			}

			// When is-not-defined is present, no children are read at all, so any text-match or
			// param-filter alongside it is ignored.
			if (SBXMLUtils.__Global.FindElementByName(Element, "is-not-defined", "urn:ietf:params:xml:ns:carddav") != null) {
				FIsNotDefined = true;
			} else {
				// Non-element nodes such as whitespace text are skipped, but any element outside
				// the CardDAV namespace, or with another local name, fails the whole load.
				for (aNode = Element.FirstChild; aNode != null; aNode = aNode.NextSibling)
				if (aNode is TElXMLDOMElement) {
					if (SBStrUtils.__Global.StringEquals(aNode.NamespaceURI, "urn:ietf:params:xml:ns:carddav")) {
						// A text-match child is built as the CardDAV text-match type, so it gets the
						// CardDAV default collation.
						if (SBStrUtils.__Global.StringEquals(aNode.LocalName, "text-match")) aFilter = new TElCardDavTextMatchFilter(this); 
						else if (SBStrUtils.__Global.StringEquals(aNode.LocalName, "param-filter")) aFilter = new TElCardDavParamFilter(this);
						else return result;

						// A child that fails to load is freed here because it was never added to
						// the list, and so Destroy would not reach it.
						if (!aFilter.LoadFromXML(aNode as TElXMLDOMElement)) {
							{ object TempObject = aFilter; SBUtils.__Global.FreeAndNil(ref TempObject); aFilter = (TElWebDAVFilter)TempObject; }
							return result;
						}

						FSubFilters.Add(aFilter);
					} else return result;
				}
			}

			return true;
		}

		/// <summary>
		/// The test attribute is written only for allof, because anyof is what loading assumes when
		/// the attribute is absent.
		/// </summary>
		public override void SaveToXML(TElXMLDOMElement Element){
			Element.SetAttribute("name", FName);

			if (FTest == TSBWebDAVFilterTest.wdftAllOf) Element.SetAttribute("test", "allof");
			TElXMLDOMDocument aDocument;

			// Mirrors loading: is-not-defined replaces all children, so sub-filters are not saved
			// when the flag is set.
			if (FIsNotDefined) {
				aDocument = Element.OwnerDocument;
				Element.AppendChild(aDocument.CreateElementNS("urn:ietf:params:xml:ns:carddav", "is-not-defined"));
			} else {
				TElWebDAVFilter aFilter;

				TElXMLDOMElement aNode;

				// With an empty list, stop is -1 and the do-while is skipped; with three children,
				// stop is 2 and the loop runs for i = 0, 1, 2.
				int i = 0;
				int stop = FSubFilters.Count - 1;
				if (i <= stop)
				do {
					aDocument = Element.OwnerDocument;
					// Any text-match subclass, CardDAV or generic, is written as text-match; any
					// other sub-filter type besides a param-filter throws.
					if (FSubFilters[i] as TElWebDAVFilter is TElWebDAVTextMatchFilter)
						aNode = aDocument.CreateElementNS("urn:ietf:params:xml:ns:carddav", "text-match");
					else if (FSubFilters[i] as TElWebDAVFilter is TElCardDavParamFilter)
						aNode = aDocument.CreateElementNS("urn:ietf:params:xml:ns:carddav", "param-filter"); 
					else throw new System.Exception("Internal error");

					// The child element is attached first and then filled by the sub-filter's own
					// SaveToXML.
					Element.AppendChild(aNode);

					aFilter = FSubFilters[i] as TElWebDAVFilter;
					aFilter.SaveToXML(aNode);
					i ++;
				} while (i != stop + 1);
			}
		}

		protected internal TElWebDAVFilter GetSubFilter(int Index) {
			if ((Index >= 0) && (Index < FSubFilters.Count)) return FSubFilters[Index] as TElWebDAVFilter;
			else return null;
		}

		protected internal int GetSubFilterCount() {
			return FSubFilters.Count;
		}

		/// <summary>
		/// The filter takes over the added sub-filter and frees it in Destroy; the return value is
		/// its index in the list.
		/// </summary>
		public int AddSubFilter(TElWebDAVFilter Filter) {
			return FSubFilters.Add(Filter);
		}

		/// <summary>
		/// Only removes the entry from the list without freeing it; out-of-range indexes are
		/// ignored.
		/// </summary>
		public void RemoveSubFilter(int Index) {
			if (Index >= 0 && Index < FSubFilters.Count) FSubFilters.RemoveAt(Index);
		}


		public TElCardDavPropFilter(TElWebDAVFilter Parent) : base(Parent){
			FTest = TSBWebDAVFilterTest.wdftAnyOf;
			FSubFilters = new ArrayList();
			FIsNotDefined = false;

		}

		/// <summary>
		/// Frees every sub-filter first, then the list, and only then calls the base Destroy.
		/// </summary>
		public override void Destroy(){
			int i = 0;
			int stop = FSubFilters.Count - 1;
			if (i <= stop)
			do {
				(FSubFilters[i] as TElWebDAVFilter).Free();
				i ++;
			} while (i != stop + 1);
			{ object TempObject = FSubFilters; SBUtils.__Global.FreeAndNil(ref TempObject); FSubFilters = (System.Collections.ArrayList)TempObject; }
			base.Destroy();
		}
	}


	public partial class TElCardDavFilter : TElWebDAVFilter
	{
		protected internal TSBWebDAVFilterTest FTest;
		protected internal System.Collections.ArrayList FPropFilters;

		/// <summary>
		/// Like the prop-filter load, prop-filters are appended to the existing list and stay there
		/// if a later one fails.
		/// </summary>
		public override bool LoadFromXML(TElXMLDOMElement Element){
			TElXMLDOMAttr aAttr;
			TElXMLDOMNode aNode;
			TElCardDavPropFilter aFilter;

			bool result = false;

			if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "filter")) return result;

			aAttr = Element.GetAttributeNode("test");

			if (aAttr != null) {
				if (SBStrUtils.__Global.StringEquals(aAttr.Value, "anyof")) {
					FTest = TSBWebDAVFilterTest.wdftAnyOf;
				} else if (SBStrUtils.__Global.StringEquals(aAttr.Value, "allof")) {
					FTest = TSBWebDAVFilterTest.wdftAllOf;
				} else return result;
			}

			// Non-element nodes are skipped; only CardDAV prop-filter elements are accepted, and
			// any other element fails the load.
			for (aNode = Element.FirstChild; aNode != null; aNode = aNode.NextSibling)
			if (aNode is TElXMLDOMElement) {
				if (SBStrUtils.__Global.StringEquals(aNode.NamespaceURI, "urn:ietf:params:xml:ns:carddav")) {
					if (SBStrUtils.__Global.StringEquals(aNode.LocalName, "prop-filter")) aFilter = new TElCardDavPropFilter(this); 
					else return result;

					// A prop-filter that fails is freed here, because it has not yet been added to
					// the list that Destroy frees.
					if (!aFilter.LoadFromXML(aNode as TElXMLDOMElement)) {
						{ object TempObject = aFilter; SBUtils.__Global.FreeAndNil(ref TempObject); aFilter = (TElCardDavPropFilter)TempObject; }
						return result;
					}

					FPropFilters.Add(aFilter);
				} else return result;
			}

			return true;
		}

		public override void SaveToXML(TElXMLDOMElement Element){
			// As with the prop-filter, anyof is left implicit and only allof is written.
			if (FTest == TSBWebDAVFilterTest.wdftAllOf) Element.SetAttribute("test", "allof");
			TElXMLDOMDocument aDocument;
			TElCardDavPropFilter aFilter;
			TElXMLDOMElement aNode;

			// Every entry gets a prop-filter element; an empty list (stop -1) writes only the
			// optional test attribute.
			int i = 0;
			int stop = FPropFilters.Count - 1;
			if (i <= stop)
			do {
				aDocument = Element.OwnerDocument;
				aNode = aDocument.CreateElementNS("urn:ietf:params:xml:ns:carddav", "prop-filter");

				Element.AppendChild(aNode);

				aFilter = FPropFilters[i] as TElCardDavPropFilter;
				aFilter.SaveToXML(aNode);
				i ++;
			} while (i != stop + 1);
		}

		protected internal TElCardDavPropFilter GetPropFilter(int Index) {
			if ((Index >= 0) && (Index < FPropFilters.Count)) return FPropFilters[Index] as TElCardDavPropFilter;
			else return null;
		}

		protected internal int GetPropFilterCount() {
			return FPropFilters.Count;
		}

		public int AddPropFilter(TElCardDavPropFilter PropFilter) {
			return FPropFilters.Add(PropFilter);
		}

		/// <summary>
		/// Removes without freeing, so the caller takes over the removed prop-filter.
		/// </summary>
		public void RemovePropFilter(int Index) {
			if (Index >= 0 && Index < FPropFilters.Count) FPropFilters.RemoveAt(Index);
		}

		/// <summary>
		/// The root has no parent, so it passes null to the base constructor.
		/// </summary>
		public TElCardDavFilter() : base(null) {
			FTest = TSBWebDAVFilterTest.wdftAnyOf;
			FPropFilters = new ArrayList();
		}

		public override void Destroy() {
			int i = 0;
			int stop = FPropFilters.Count - 1;
			if (i <= stop)
			do {
				(FPropFilters[i] as TElCardDavPropFilter).Free();
				i ++;
			} while (i != stop + 1);
			{ object TempObject = FPropFilters; SBUtils.__Global.FreeAndNil(ref TempObject); FPropFilters = (System.Collections.ArrayList)TempObject; }
			base.Destroy();
		}
	}


	public partial class TElCardDavParamFilter : TElWebDAVFilter
	{
		protected internal bool FIsNotDefined;
		protected internal TElCardDavTextMatchFilter FTextMatch;
		/// <summary>
		/// True by default, so a text-match created during loading is freed with this filter.
		/// </summary>
		protected internal bool FOwnTextMatch;

		public TElCardDavParamFilter(TElWebDAVFilter Parent) : base(Parent){
			FTextMatch = null;
			FIsNotDefined = false;
			FOwnTextMatch = true;
		}

		public override void Destroy(){
			if (FOwnTextMatch) { object TempObject = FTextMatch; SBUtils.__Global.FreeAndNil(ref TempObject); FTextMatch = (TElCardDavTextMatchFilter)TempObject; }
			base.Destroy();
		}

		/// <summary>
		/// A param-filter with neither is-not-defined nor a text-match counts as empty.
		/// </summary>
		protected internal override bool IsEmpty() {
			return !FIsNotDefined && FTextMatch == null;
		}

		/// <summary>
		/// The name attribute is required; after that, is-not-defined wins over any text-match.
		/// </summary>
		public override bool LoadFromXML(TElXMLDOMElement Element){
			TElXMLDOMAttr aAttr;
			TElXMLDOMElement aElement;
			bool result = false;

			if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "param-filter")) return result;

			aAttr = Element.GetAttributeNode("name");

			if (aAttr != null) {
				FName = aAttr.Value;
			} else return result;

			if (SBXMLUtils.__Global.FindElementByName(Element, "is-not-defined", "urn:ietf:params:xml:ns:carddav") != null) {
				FIsNotDefined = true; 
				result = true;
			} else {
				
				aElement = SBXMLUtils.__Global.FindElementByName(Element, "text-match", "urn:ietf:params:xml:ns:carddav");
				// No text-match and no is-not-defined is still a successful load of an empty
				// param-filter; example: a bare param-filter with only a name returns true.
				result = aElement == null;

				// Here result is false, so if the text-match load throws, the exception is
				// swallowed, the partly built text-match is freed, TextMatch becomes null, and the
				// method returns false.
				if (aElement != null) {
					FTextMatch = new TElCardDavTextMatchFilter(this);
					try {
						result = FTextMatch.LoadFromXML(aElement);
						if (!result) {
							{ object TempObject = FTextMatch; SBUtils.__Global.FreeAndNil(ref TempObject); FTextMatch = (TElCardDavTextMatchFilter)TempObject; }
						}
					} catch (System.Exception ) {
						{ object TempObject = FTextMatch; SBUtils.__Global.FreeAndNil(ref TempObject); FTextMatch = (TElCardDavTextMatchFilter)TempObject; }
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Writes is-not-defined, or else the text-match if one is set; with neither, only the name
		/// attribute is emitted.
		/// </summary>
		public override void SaveToXML(TElXMLDOMElement Element){
			TElXMLDOMDocument aDocument;

			aDocument = Element.OwnerDocument;

			Element.SetAttribute("name", FName);
			TElXMLDOMElement aElement;

			if (FIsNotDefined) {
				Element.AppendChild(aDocument.CreateElementNS("urn:ietf:params:xml:ns:carddav", "is-not-defined"));
			} else if (FTextMatch != null) {  
				aElement = aDocument.CreateElementNS("urn:ietf:params:xml:ns:carddav", "text-match");
				FTextMatch.SaveToXML(aElement);
				Element.AppendChild(aElement);
			}
		}
	}
}
