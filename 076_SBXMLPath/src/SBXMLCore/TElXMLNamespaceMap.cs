using System;
using SBUtils;

namespace SBXMLCore
{
	/// <summary>
	/// Ordered map of namespace prefixes to URIs, used to resolve the prefixes of XPath queries and
	/// to collect the declarations a message needs. The empty prefix stands for the default
	/// namespace.
	/// </summary>
	public class TElXMLNamespaceMap : TSBDisposableBase
	{
		protected System.Collections.ArrayList FPrefixes;
		protected System.Collections.ArrayList FURIs;

		public TElXMLNamespaceMap() : base()
		{
			FPrefixes = new System.Collections.ArrayList();
			FURIs = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			object o = FPrefixes;
			SBUtils.__Global.FreeAndNil(ref o);
			FPrefixes = null;
			o = FURIs;
			SBUtils.__Global.FreeAndNil(ref o);
			FURIs = null;
			base.Destroy();
		}

		protected int IndexOfPrefix(string Prefix)
		{
			if (Prefix == null)
				Prefix = "";
			for (int i = 0; i < FPrefixes.Count; i++)
			{
				if ((string)FPrefixes[i] == Prefix)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Adds the prefix, or points an existing one at the new URI; returns its index.
		/// </summary>
		public int AddNamespace(string Prefix, string URI)
		{
			int i = IndexOfPrefix(Prefix);
			if (i >= 0)
			{
				FURIs[i] = (URI != null) ? URI : "";
				return i;
			}
			FPrefixes.Add((Prefix != null) ? Prefix : "");
			return FURIs.Add((URI != null) ? URI : "");
		}

		/// <summary>
		/// Copies every pair of another map; an existing prefix takes the other map's URI only when
		/// Replace is set.
		/// </summary>
		public void Add(TElXMLNamespaceMap Map, bool Replace)
		{
			if (Map == null)
				return;
			for (int i = 0; i < Map.Count; i++)
			{
				if (Replace || (IndexOfPrefix(Map.get_Prefix(i)) < 0))
					AddNamespace(Map.get_Prefix(i), Map.get_URI(i));
			}
		}

		public void RemoveNamespace(string Prefix)
		{
			int i = IndexOfPrefix(Prefix);
			if (i >= 0)
			{
				FPrefixes.RemoveAt(i);
				FURIs.RemoveAt(i);
			}
		}

		public void Clear()
		{
			FPrefixes.Clear();
			FURIs.Clear();
		}

		/// <summary>
		/// The URI bound to the prefix, or "" when the prefix is not in the map.
		/// </summary>
		public string FindNamespace(string Prefix)
		{
			int i = IndexOfPrefix(Prefix);
			return (i >= 0) ? (string)FURIs[i] : "";
		}

		/// <summary>
		/// The first prefix bound to the URI, or "" when none is.
		/// </summary>
		public string FindPrefix(string URI)
		{
			for (int i = 0; i < FURIs.Count; i++)
			{
				if ((string)FURIs[i] == URI)
					return (string)FPrefixes[i];
			}
			return "";
		}

		public string get_Prefix(int Index)
		{
			return (string)FPrefixes[Index];
		}

		public string get_URI(int Index)
		{
			return (string)FURIs[Index];
		}

		public int Count
		{
			get { return FPrefixes.Count; }
		}
	}
}
