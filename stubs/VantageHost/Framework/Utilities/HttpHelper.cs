// Stand-in for the host's HTTP helper (Evritra.VantageService.Utilities.HttpHelper): conditional
// GET of an XML document by ETag, and download of a file checked against its SHA-256 hash.
using System;
using System.IO;
using System.Net;
using System.Text;
using Evritra.Vantage.Utilities.CVHelper.Validation;

namespace Evritra.VantageService.Utilities
{
	public static class HttpHelper
	{
		/// <summary>
		/// Sends the ETag as If-None-Match. Returns null when the server answers 304 (etag stays)
		/// or on any failure; on 200 returns the body and sets etag to the server's new value.
		/// </summary>
		public static string GetXmlString(string url, ref string etag)
		{
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				if (!string.IsNullOrEmpty(etag))
				{
					request.Headers[HttpRequestHeader.IfNoneMatch] = etag;
				}
				using (var response = (HttpWebResponse)request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					var body = reader.ReadToEnd();
					etag = response.Headers[HttpResponseHeader.ETag];
					return body;
				}
			}
			catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotModified)
			{
				return null;
			}
			catch (Exception e)
			{
				LogUtil.Logger.Warn("GetXmlString " + url + " failed: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// A file already at savePath with the right hash is kept. A download whose hash does not
		/// match is deleted and gives false.
		/// </summary>
		public static bool Download(string url, string savePath, string hash)
		{
			try
			{
				if (CvHelper.CheckFileHash(savePath, hash))
				{
					return true;
				}
				var folder = Path.GetDirectoryName(savePath.Replace('\\', Path.DirectorySeparatorChar));
				if (!string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
				}
				using (var client = new WebClient())
				{
					client.DownloadFile(url, savePath);
				}
				if (CvHelper.CheckFileHash(savePath, hash))
				{
					return true;
				}
				LogUtil.Logger.Warn("Hash mismatch for " + url);
				File.Delete(savePath);
			}
			catch (Exception e)
			{
				LogUtil.Logger.Warn("Download " + url + " failed: " + e.Message);
			}
			return false;
		}
	}
}
