using System;
using System.Text;
using SBXMLCore;
using SBXMLDefs;
using SBOfficeCommon;

namespace SBOfficeXMLCore
{
	/// <summary>
	/// Part-name helpers of the package model (part URIs, relationship part names, split-part
	/// piece names) and the attribute reader of the manifest classes.
	/// </summary>
	public static partial class __Global
	{
		public static readonly TElXMLAlgorithmURI oxpsSignatureDefinitionsNamespace = new TElXMLAlgorithmURI("http://schemas.microsoft.com/xps/2005/06/signature-definitions");

		/// <summary>The XPS document namespace, the Microsoft one first, then the ECMA-388 one.</summary>
		public static readonly TElXMLAlgorithmURI oxpsNamespace = new TElXMLAlgorithmURI("http://schemas.microsoft.com/xps/2005/06", "http://schemas.openxps.org/oxps/v1.0");

		public static readonly TElXMLAlgorithmURI ooxmlTransformRelationship = new TElXMLAlgorithmURI("http://schemas.openxmlformats.org/package/2006/RelationshipTransform");

		public const string OpenOfficeManifestNamespace = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0";

		/// <summary>Part names compare case-insensitively (ASCII).</summary>
		public static int ComparePartURI(string URI1, string URI2)
		{
			return string.Compare(URI1 ?? "", URI2 ?? "", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Forward slashes, one leading slash, no trailing slash ("" and "/" give "/").</summary>
		public static string NormalizePartURI(string URI)
		{
			string S = (URI ?? "").Replace('\\', '/');
			while (S.Contains("//"))
				S = S.Replace("//", "/");
			if (S.Length == 0 || S[0] != '/')
				S = "/" + S;
			if (S.Length > 1 && S[S.Length - 1] == '/')
				S = S.Substring(0, S.Length - 1);
			return S;
		}

		/// <summary>Percent-encodes (UTF-8) the characters a part URI may not hold as they are.</summary>
		public static string ConvertPartIRIToURI(string IRI)
		{
			StringBuilder Sb = new StringBuilder();
			foreach (byte B in Encoding.UTF8.GetBytes(IRI ?? ""))
			{
				if (B > 0x7F || B <= 0x20 || B == (byte)'"' || B == (byte)'<' || B == (byte)'>' || B == (byte)'{' || B == (byte)'}' || B == (byte)'|' || B == (byte)'^' || B == (byte)'`')
					Sb.Append('%').Append(B.ToString("X2"));
				else
					Sb.Append((char)B);
			}
			return Sb.ToString();
		}

		public static string ConvertPartURIToIRI(string URI)
		{
			return Uri.UnescapeDataString(URI ?? "");
		}

		/// <summary>The extension of the last segment, without the dot; "" when it has none.</summary>
		public static string GetPartURIExtension(string URI)
		{
			string S = URI ?? "";
			string Name = S.Substring(S.LastIndexOf('/') + 1);
			int I = Name.LastIndexOf('.');
			return I < 0 ? "" : Name.Substring(I + 1);
		}

		/// <summary>The folder of a part, without the trailing slash: "/word/document.xml" gives "/word", "/a.xml" gives "".</summary>
		public static string GetPartURIPath(string URI)
		{
			string S = URI ?? "";
			int I = S.LastIndexOf('/');
			return I <= 0 ? "" : S.Substring(0, I);
		}

		/// <summary>The query of a part URI ("ContentType=..." of "/a.xml?ContentType=..."), or "".</summary>
		public static string GetPartURIQueryComponent(string URI)
		{
			int I = (URI ?? "").IndexOf('?');
			return I < 0 ? "" : URI.Substring(I + 1);
		}

		public static string RemovePartURIQueryComponent(string URI)
		{
			int I = (URI ?? "").IndexOf('?');
			return I < 0 ? (URI ?? "") : URI.Substring(0, I);
		}

		/// <summary>The value of Name in a query "a=1&amp;b=2", or "".</summary>
		public static string GetValueFromQueryComponent(string Query, string Name)
		{
			foreach (string Pair in (Query ?? "").Split('&'))
				if (Pair.StartsWith(Name + "=", StringComparison.OrdinalIgnoreCase))
					return Uri.UnescapeDataString(Pair.Substring(Name.Length + 1));
			return "";
		}

		/// <summary>The relationships part of a part: "/word/document.xml" gives "/word/_rels/document.xml.rels", the root "/_rels/.rels".</summary>
		public static string GetRelationshipURI(string URI)
		{
			string S = NormalizePartURI(URI);
			if (S == "/")
				return "/_rels/.rels";
			int I = S.LastIndexOf('/');
			return S.Substring(0, I) + "/_rels/" + S.Substring(I + 1) + ".rels";
		}

		/// <summary>Resolves a relative reference against a folder ("", "/" or "/word").</summary>
		public static string ResolveRelativePartURI(string BaseURI, string RelativeURI)
		{
			string Rel = (RelativeURI ?? "").Replace('\\', '/');
			int Q = Rel.IndexOfAny(new char[] { '#', '?' });
			if (Q >= 0)
				Rel = Rel.Substring(0, Q);
			string Full = Rel.StartsWith("/") ? Rel : (BaseURI ?? "").TrimEnd('/') + "/" + Rel;
			System.Collections.Generic.List<string> Segs = new System.Collections.Generic.List<string>();
			foreach (string Seg in Full.Split('/'))
			{
				if (Seg.Length == 0 || Seg == ".")
					continue;
				if (Seg == "..")
				{
					if (Segs.Count > 0)
						Segs.RemoveAt(Segs.Count - 1);
				}
				else
					Segs.Add(Seg);
			}
			return "/" + string.Join("/", Segs.ToArray());
		}

		/// <summary>The reference from a folder (BasePath) to a part, as a relationship target holds it.</summary>
		public static string GetRelativePartURI(string URI, string BasePath)
		{
			string[] Target = NormalizePartURI(URI).Substring(1).Split('/');
			string B = NormalizePartURI(BasePath);
			string[] Base = B == "/" ? new string[0] : B.Substring(1).Split('/');
			int Common = 0;
			while (Common < Base.Length && Common < Target.Length - 1 && ComparePartURI(Base[Common], Target[Common]) == 0)
				Common++;
			StringBuilder Sb = new StringBuilder();
			for (int i = Common; i < Base.Length; i++)
				Sb.Append("../");
			for (int i = Common; i < Target.Length; i++)
				Sb.Append(Target[i]).Append(i < Target.Length - 1 ? "/" : "");
			return Sb.ToString();
		}

		/// <summary>The name of a piece of a split (interleaved) part: "[0].piece", "[3].last.piece".</summary>
		public static string FormatLogicalItemSuffixName(int Index, bool Last, bool LowerCase)
		{
			string S = "[" + Index.ToString() + "]" + (Last ? ".last" : "") + ".piece";
			return LowerCase ? S : S.ToUpperInvariant();
		}

		/// <summary>The first "rIdN" that no relationship of the set holds.</summary>
		public static string GenerateUniqueIdForRelationship(TElOfficeOpenXMLRelationships Relationships)
		{
			int N = Relationships.Count + 1;
			while (Relationships.GetRelationshipById("rId" + N.ToString()) != null)
				N++;
			return "rId" + N.ToString();
		}

		public static string GetManifestAttribute(TElXMLDOMElement Element, string Name)
		{
			return Element.GetAttributeNS(OpenOfficeManifestNamespace, Name);
		}

		public static string EncodeXMLNameSimple(string Name)
		{
			return System.Xml.XmlConvert.EncodeLocalName(Name ?? "");
		}

		public static string DecodeXMLName(string Name)
		{
			return System.Xml.XmlConvert.DecodeName(Name ?? "");
		}

		public static TSBOfficeOpenXMLDocumentType GetOpenXMLDocumentTypeFromContentType(string ContentType)
		{
			switch (ContentType)
			{
				case "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml":
				case "application/vnd.ms-word.document.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.Document;
				case "application/vnd.openxmlformats-officedocument.wordprocessingml.template.main+xml":
				case "application/vnd.ms-word.template.macroEnabledTemplate.main+xml":
					return TSBOfficeOpenXMLDocumentType.DocumentTemplate;
				case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml":
				case "application/vnd.ms-excel.sheet.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.Spreadsheet;
				case "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml":
				case "application/vnd.ms-excel.template.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.SpreadsheetTemplate;
				case "application/vnd.ms-excel.addin.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.SpreadsheetAdd;
				case "application/vnd.ms-excel.sheet.binary.macroEnabled.main":
					return TSBOfficeOpenXMLDocumentType.SpreadsheetBinary;
				case "application/vnd.openxmlformats-officedocument.presentationml.presentation.main+xml":
				case "application/vnd.ms-powerpoint.presentation.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.Presentation;
				case "application/vnd.openxmlformats-officedocument.presentationml.template.main+xml":
				case "application/vnd.ms-powerpoint.template.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.PresentationTemplate;
				case "application/vnd.openxmlformats-officedocument.presentationml.slideshow.main+xml":
				case "application/vnd.ms-powerpoint.slideshow.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.PresentationShow;
				case "application/vnd.ms-powerpoint.addin.macroEnabled.main+xml":
					return TSBOfficeOpenXMLDocumentType.PresentationAdd;
				case "application/vnd.ms-package.xps-fixeddocumentsequence+xml":
				case "application/vnd.ms-package.xps-fixeddocument+xml":
					return TSBOfficeOpenXMLDocumentType.OOXPS;
			}
			return TSBOfficeOpenXMLDocumentType.Unknown;
		}
	}
}
