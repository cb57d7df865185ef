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

		protected internal TElCustomSAMLAdapter FSAMLAdapter;
		protected internal SBX509.TSBCertificateValidateEvent FOnCertificateValidate;

		/// <summary>The TLS client's check of the server certificate on an https connection.</summary>
		public event SBX509.TSBCertificateValidateEvent OnCertificateValidate
		{
			add { FOnCertificateValidate = (SBX509.TSBCertificateValidateEvent)Delegate.Combine(FOnCertificateValidate, value); }
			remove { FOnCertificateValidate = (SBX509.TSBCertificateValidateEvent)Delegate.Remove(FOnCertificateValidate, value); }
		}

		/// <summary>The SAML adapter each exchange is handed to (web single sign-on); null for none.</summary>
		public TElCustomSAMLAdapter SAMLAdapter
		{
			get { return FSAMLAdapter; }
			set { FSAMLAdapter = value; }
		}

		/// <summary>
		/// Request through the SAML adapter: each document and redirection is handed to it, and a
		/// request it queues at a document's end (a form POST to the IdP or back to the SP) is
		/// sent next, up to MaxRedirections exchanges.
		/// </summary>
		int AdapterRequest(string Method, string URL, Stream Body, long Size)
		{
			// only the last document reaches OutputStream; the pages of the exchange before it don't
			Stream Output = FOutputStream;
			FOutputStream = null;
			try
			{
				int Code = AdapterExchanges(Method, URL, Body, Size);
				if (Output != null)
					FResponseBody.WriteTo(Output);
				return Code;
			}
			finally
			{
				FOutputStream = Output;
			}
		}

		int AdapterExchanges(string Method, string URL, Stream Body, long Size)
		{
			long BodyStart = Body != null && Body.CanSeek ? Body.Position : 0;
			string CurrentURL = URL, CurrentMethod = Method, OldType = FRequestParameters.ContentType;
			try
			{
				for (int Exchanges = 0; ; Exchanges++)
				{
					TElHTTPSClientParams P = new TElHTTPSClientParams();
					P.URL = CurrentURL;
					P.RequestMethod = CurrentMethod == "POST" ? 2 : 0;
					FSAMLAdapter.HandlePerformExchange(P);
					FSAMLAdapter.Reset();
					int Code = DoRequest(CurrentMethod, CurrentURL, Body, Size);
					P.ServerStatusCode = Code;
					if (Exchanges >= FMaxRedirections)
						return Code;
					string Location = GetHeaderByName(FResponseHeaders, "Location");
					if ((Code == 301 || Code == 302 || Code == 303 || Code == 307 || Code == 308) && Location.Length > 0)
					{
						string NewURL = new Uri(new Uri(CurrentURL), Location).AbsoluteUri;
						bool Allow = true;
						if (FOnRedirection != null)
							FOnRedirection(this, CurrentURL, ref NewURL, ref Allow);
						P.NewURL = NewURL;
						P.AllowRedirection = Allow;
						FSAMLAdapter.HandleRedirection(P);
						if (!P.AllowRedirection)
							return Code;
						if (Code == 303 || ((Code == 301 || Code == 302) && CurrentMethod == "POST"))
						{
							CurrentMethod = "GET";
							Body = null;
							Size = 0;
						}
						else if (Body != null)
							Body.Position = BodyStart;
						CurrentURL = P.NewURL;
						continue;
					}
					FSAMLAdapter.HandleDocumentEnd(P);
					if (!P.DoReconnect)
						return Code;
					MemoryStream Queued = new MemoryStream();
					foreach (SBStreams.TElDataStream D in P.DataStreams)
						D.Stream.CopyTo(Queued);
					Queued.Position = 0;
					CurrentURL = new Uri(new Uri(CurrentURL), P.RelocationURL).AbsoluteUri;
					CurrentMethod = P.RequestMethod == 2 ? "POST" : "GET";
					FRequestParameters.ContentType = P.ContentType;
					Body = Queued;
					Size = Queued.Length;
					BodyStart = 0;
				}
			}
			finally
			{
				FRequestParameters.ContentType = OldType;
			}
		}
	}
}
