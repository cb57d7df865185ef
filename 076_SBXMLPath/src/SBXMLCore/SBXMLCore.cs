/*
 * Declares abstract bases for objects that load from and save to XML DOM elements and for
 * formatters that build DOM output, plus small internal holders and an attribute comparer. A
 * custom element keeps one DOM element reference, which Clear and Destroy set to null. The
 * one-argument SaveToXML passes a null formatter to the derived two-argument SaveToXML. Each
 * holder class releases its strings in Destroy before calling the base Destroy.
 */
using System.Collections;
using SBUtils;


#pragma warning disable 219, 168
namespace SBXMLCore
{
	public abstract class TElXMLCustomFormatter : TSBDisposableBase
	{
		public abstract void AppendElement(TElXMLDOMElement Parent, TElXMLDOMElement Child);

		public abstract TElXMLDOMElement AppendElement(TElXMLDOMElement Parent, TElXMLCustomElement Child, TElXMLDOMDocument Document);

		public abstract void AppendElementWithText(TElXMLDOMElement Parent, TElXMLDOMElement Child, string ChildText, short ChildTextType);

		/// <summary>
		/// Plain text (text type 0).
		/// </summary>
		public void AppendElementWithText(TElXMLDOMElement Parent, TElXMLDOMElement Child, string ChildText)
		{
			// Text type 0 is passed to the abstract four-argument overload.
			AppendElementWithText(Parent, Child, ChildText, 0);
		}

		public abstract void AppendText(TElXMLDOMElement Parent, string Text, short TextType);

		public abstract void InsertBefore(TElXMLDOMElement Parent, TElXMLDOMNode ChildRef, TElXMLCustomElement Child, TElXMLDOMDocument Document);

		public abstract void Clear();

		public abstract void Push(TElXMLDOMElement Element);

		public abstract void Pop();
	}

	public abstract class TElXMLCustomElement : TSBDisposableBase
	{
		protected TElXMLDOMElement FXMLElement;
		public TElXMLCustomElement() : base()
		{
			FXMLElement = null;
		}

		public override void Destroy()
		{
			FXMLElement = null;
			base.Destroy();
		}

		public virtual void Clear()
		{
			FXMLElement = null;
		}

		public abstract void LoadFromXML(TElXMLDOMElement Element);

		public abstract TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter);

		public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document)
		{
			// The derived implementation receives a null Formatter through this overload.
			return SaveToXML(Document, (TElXMLCustomFormatter)null);
		}
		public TElXMLDOMElement XMLElement { get {
			return FXMLElement;
		}
		set {
			FXMLElement = value;
		} }
	}

	internal class tRandomData : TSBDisposableBase
	{
		internal string s1;
		internal string s2;

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref s1);
			SBUtils.__Global.ReleaseString(ref s2);
			base.Destroy();
		}
	}

	internal class tRandomData2 : tRandomData
	{
		internal string s3;

		public override void Destroy()
		{
			// s3 is released first, then the base Destroy releases s1 and s2.
			SBUtils.__Global.ReleaseString(ref s3);
			base.Destroy();
		}
	}

	internal class TPushedData : TSBDisposableBase
	{
		internal string Data;
		internal string Marker;
		internal int Pos;
		internal int LastPos;
		internal int StoredPos;

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref Data);
			SBUtils.__Global.ReleaseString(ref Marker);
			base.Destroy();
		}
	}

	internal class TAttCmp : System.Collections.IComparer
	{
		/// <summary>
		/// Both items must be TElXMLDOMAttr, because a null from the as casts fails at the Prefix
		/// reads. Attributes with the xmlns prefix sort first.
		/// </summary>
		public int Compare(object Item1, object Item2)
		{
			TElXMLDOMAttr a;
			TElXMLDOMAttr c;
			string n;
			string s;
			int aq;
			a = Item1 as TElXMLDOMAttr;
			c = Item2 as TElXMLDOMAttr;
			n = a.Prefix;
			s = c.Prefix;
			// If the prefixes differ, namespace URIs decide with an ordinal comparison. Equal
			// prefixes, including two xmlns attributes, fall through to the local name.
			if (!(n == s))
			{
				if (n == "xmlns")
				{
					aq = -1;
				}
				else
				{
					if (s == "xmlns")
					{
						aq = 1;
					}
					else
						aq = string.CompareOrdinal(a.NamespaceURI, c.NamespaceURI);
				}
			}
			else
				aq = 0;
			SBUtils.__Global.ReleaseString(ref n);
			SBUtils.__Global.ReleaseString(ref s);
			// For example, xmlns:b and xmlns:a have the same prefix, so aq is 0 and comparing "b"
			// with "a" orders xmlns:a first.
			if (aq == 0)
			{
				aq = string.CompareOrdinal(a.LocalName, c.LocalName);
			}
			return aq;
		}
	} // TAttCmp

} // namespace SBXMLCore
#pragma warning restore 219, 168
