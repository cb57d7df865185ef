using System;
using System.IO;

using SBHTTPSCommon;

namespace SBHTTPSClient
{
	public partial class TElHTTPSClient
	{
		/// <summary>
		/// Posts the parts as one multipart body: multipart/form-data for hmpFormData, else
		/// multipart/related with the start part's Content-ID, its start-info and type (RFC 2387).
		/// </summary>
		public int PostMultipart(string URL, TSBHTTPMultipartMode Mode, string StartID, string StartInfo, string RelatedType, TElHTTPMultipartList Parts)
		{
			string Boundary = "----SBBoundary" + Guid.NewGuid().ToString("N");
			MemoryStream Body = new MemoryStream();
			for (int i = 0; i < Parts.Count; i++)
			{
				TElHTTPMultipartPart Part = Parts[i];
				string Head = "--" + Boundary + "\r\n";
				if (!string.IsNullOrEmpty(Part.ContentType))
					Head += "Content-Type: " + Part.ContentType + "\r\n";
				if (!string.IsNullOrEmpty(Part.ContentTransferEncoding))
					Head += "Content-Transfer-Encoding: " + Part.ContentTransferEncoding + "\r\n";
				if (!string.IsNullOrEmpty(Part.ContentID))
					Head += "Content-ID: <" + Part.ContentID + ">\r\n";
				WriteAscii(Body, Head + "\r\n");
				if (Part.Stream != null)
					Part.Stream.CopyTo(Body);
				WriteAscii(Body, "\r\n");
			}
			WriteAscii(Body, "--" + Boundary + "--\r\n");
			string Type;
			if (Mode == TSBHTTPMultipartMode.hmpFormData)
				Type = "multipart/form-data";
			else
			{
				Type = "multipart/related";
				if (!string.IsNullOrEmpty(RelatedType))
					Type += "; type=\"" + RelatedType + "\"";
				if (!string.IsNullOrEmpty(StartID))
					Type += "; start=\"<" + StartID + ">\"";
				if (!string.IsNullOrEmpty(StartInfo))
					Type += "; start-info=\"" + StartInfo + "\"";
			}
			string OldType = FRequestParameters.ContentType;
			FRequestParameters.ContentType = Type + "; boundary=\"" + Boundary + "\"";
			try
			{
				Body.Position = 0;
				return Request("POST", URL, Body, Body.Length);
			}
			finally
			{
				FRequestParameters.ContentType = OldType;
			}
		}
	}
}
