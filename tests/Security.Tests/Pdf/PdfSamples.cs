using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Security.Tests.Pdf
{
	/// <summary>
	/// Small PDF files for the tests: a classic one written here with a correct xref table, and one
	/// with an object stream and a compressed xref stream with a PNG predictor, as qpdf writes it.
	/// </summary>
	public static class PdfSamples
	{
		public static byte[] Build(string Trailer, params string[] Objects)
		{
			var sb = new StringBuilder("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
			var offsets = new List<int>();
			for (int i = 0; i < Objects.Length; i++)
			{
				offsets.Add(sb.Length);
				sb.Append(i + 1).Append(" 0 obj\n").Append(Objects[i]).Append("\nendobj\n");
			}
			int xref = sb.Length;
			sb.Append("xref\n0 ").Append(Objects.Length + 1).Append("\n0000000000 65535 f \n");
			foreach (int o in offsets)
				sb.Append(o.ToString("D10")).Append(" 00000 n \n");
			sb.Append("trailer\n<< /Size ").Append(Objects.Length + 1).Append(" /Root 1 0 R ").Append(Trailer).Append(" >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			return Encoding.GetEncoding(28591).GetBytes(sb.ToString());
		}

		public static byte[] OnePage(string Text = "Hello PDF")
		{
			string content = "BT /F1 12 Tf 20 100 Td (" + Text + ") Tj ET";
			return Build("/Info << /Producer (test) >>",
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
				"<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
		}

		/// <summary>
		/// OnePage as qpdf writes it with --object-streams=generate (PDF 1.5).
		/// </summary>
		public static byte[] ObjectStreams()
		{
			return Convert.FromBase64String(
				"JVBERi0xLjUKJb/3ov4KMSAwIG9iago8PCAvVHlwZSAvT2JqU3RtIC9MZW5ndGggMTc0IC9GaWx0ZXIgL0ZsYXRlRGVjb2RlIC9O" +
				"IDQgL0ZpcnN0IDIwID4+CnN0cmVhbQp4nE2OXQuCMBSG7/sV7z/YpvYFsguFCCII6y68WDpEEA03o/59ZxuL2Dkw2PM+7xJwpEgz" +
				"ZNjusIbYi1Weg11Upw29cFRgt89Tg5XKqmHqIKUnymkZLQTYqW8N7iRwbB3pIPixo9WjNdgE4Vm3vSqmN8U4nYSHrV1sJjAWV9pM" +
				"y9yQyFkOZAkXQT91gJRu/hpjYaGM9jg76uGlbd8osOvysJ50vIgxj1HsC9QmSCRlbmRzdHJlYW0KZW5kb2JqCjYgMCBvYmoKPDwg" +
				"L0xlbmd0aCA0OCAvRmlsdGVyIC9GbGF0ZURlY29kZSA+PgpzdHJlYW0KeJxzClHQdzNUMDRSCElTMDJQMDQwUAhJUdDwSM3JyVcI" +
				"cHHTVAjJUnANAQC7Qwm7ZW5kc3RyZWFtCmVuZG9iago3IDAgb2JqCjw8IC9UeXBlIC9YUmVmIC9MZW5ndGggMzIgL0ZpbHRlciAv" +
				"RmxhdGVEZWNvZGUgL0RlY29kZVBhcm1zIDw8IC9Db2x1bW5zIDQgL1ByZWRpY3RvciAxMiA+PiAvVyBbIDEgMiAxIF0gL0luZm8g" +
				"PDwgL1Byb2R1Y2VyICh0ZXN0KSA+PiAvUm9vdCAyIDAgUiAvU2l6ZSA4IC9JRCBbPDRlNmZlYzI1Y2EzMzRlMzRjNDFjMTJmM2Y4" +
				"NTc5MWE1Pjw0ZTZmZWMyNWNhMzM0ZTM0YzQxYzEyZjNmODU3OTFhNT5dID4+CnN0cmVhbQp4nGNiAAImRgZ+EPGJgQnIY0Qi/jMq" +
				"/AWyyhgALh4DqgplbmRzdHJlYW0KZW5kb2JqCnN0YXJ0eHJlZgo0MDcKJSVFT0YK");
		}

		public static MemoryStream Writable(byte[] Data)
		{
			var ms = new MemoryStream();
			ms.Write(Data, 0, Data.Length);
			ms.Position = 0;
			return ms;
		}
	}
}
