// Stand-in for the PDF object names and values of iText 7 (iText.Kernel.Pdf), which no registry
// here serves: only what part 040 calls (names, strings, numbers, W3C dates, PDF/A levels).
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace iText.Kernel.Pdf
{
	public abstract class PdfObject
	{
		public bool IsName() { return this is PdfName; }
		public bool IsString() { return this is PdfString; }
		public bool IsNumber() { return this is PdfNumber; }
	}

	public class PdfName : PdfObject
	{
		readonly string value;
		public PdfName(string value) { this.value = value; }
		public string GetValue() { return value; }

		public static readonly PdfName Type = new PdfName("Type"), Subtype = new PdfName("Subtype"), S = new PdfName("S"),
			EmbeddedFile = new PdfName("EmbeddedFile"), GTS_PDFA1 = new PdfName("GTS_PDFA1"), OutputIntent = new PdfName("OutputIntent"),
			OutputCondition = new PdfName("OutputCondition"), OutputConditionIdentifier = new PdfName("OutputConditionIdentifier"),
			RegistryName = new PdfName("RegistryName"), Info = new PdfName("Info"), Metadata = new PdfName("Metadata"), XML = new PdfName("XML");
	}

	public class PdfString : PdfObject
	{
		readonly string value;
		public PdfString(string value) { this.value = value; }
		public string GetValue() { return value; }
	}

	public class PdfNumber : PdfObject
	{
		readonly double value;
		public PdfNumber(double value) { this.value = value; }
		public double GetValue() { return value; }
	}

	public static class PdfDate
	{
		static readonly Regex Syntax = new Regex(@"^(?:D:)?(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?(?:([Zz])|([+-])(\d{2})'?(\d{2})?'?)?");

		/// <summary>A PDF date (D:YYYYMMDDHHmmSSOHH'mm') in the W3C form XMP takes; text that is no date comes back as is.</summary>
		public static string GetW3CDate(string d)
		{
			var m = Syntax.Match(d ?? "");
			if (!m.Success)
				return d;
			string r = m.Groups[1].Value;
			if (!m.Groups[2].Success) return r;
			r += "-" + m.Groups[2].Value;
			if (!m.Groups[3].Success) return r;
			r += "-" + m.Groups[3].Value;
			if (!m.Groups[4].Success) return r;
			r += "T" + m.Groups[4].Value + ":" + (m.Groups[5].Success ? m.Groups[5].Value : "00");
			if (m.Groups[6].Success) r += ":" + m.Groups[6].Value;
			if (m.Groups[7].Success) return r + "Z";
			if (m.Groups[8].Success) return r + m.Groups[8].Value + m.Groups[9].Value + ":" + (m.Groups[10].Success ? m.Groups[10].Value : "00");
			return r;
		}
	}

	/// <summary>A PDF/A part (1, 2, 3) and conformance (A, B, U).</summary>
	public class PdfAConformanceLevel
	{
		readonly string part, conformance;
		PdfAConformanceLevel(string part, string conformance) { this.part = part; this.conformance = conformance; }
		public string GetPart() { return part; }
		public string GetConformance() { return conformance; }

		public static readonly PdfAConformanceLevel PDF_A_1A = new PdfAConformanceLevel("1", "A"), PDF_A_1B = new PdfAConformanceLevel("1", "B"),
			PDF_A_2A = new PdfAConformanceLevel("2", "A"), PDF_A_2B = new PdfAConformanceLevel("2", "B"), PDF_A_2U = new PdfAConformanceLevel("2", "U"),
			PDF_A_3A = new PdfAConformanceLevel("3", "A"), PDF_A_3B = new PdfAConformanceLevel("3", "B"), PDF_A_3U = new PdfAConformanceLevel("3", "U");
	}
}
