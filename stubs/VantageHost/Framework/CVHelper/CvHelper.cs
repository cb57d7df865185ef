// Stand-in for the host's code-validation helper (Evritra.Vantage.Utilities.CVHelper.Validation):
// signed XML, signed packages and file hashes. Trust rests on one certificate named by the
// setting VANTAGE_TRUSTED_CERT (a PEM file); with no such certificate nothing is trusted.
// Signed XML is checked with SignedXml (enveloped signature over the whole document); signed
// packages (cab, exe) are checked by osslsigncode (Debian package osslsigncode) against that
// certificate. Hashes are SHA-256 in hex.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.Vantage.Utilities.CVHelper.Validation
{
	public static class CvHelper
	{
		public const string TrustedCertSetting = "VANTAGE_TRUSTED_CERT";

		private static bool _bypass;

		/// <summary>
		/// The stand-in never bypasses validation.
		/// </summary>
		public static bool ShouldBypassCv()
		{
			return false;
		}

		public static void SetBypassCv(bool bypass)
		{
			_bypass = bypass;
		}

		private static string TrustedCertPath => Environment.GetEnvironmentVariable(TrustedCertSetting);

		public static bool IsXmlStringTrusted(string xml, out string debugInfo)
		{
			try
			{
				var certPath = TrustedCertPath;
				if (string.IsNullOrEmpty(certPath) || !File.Exists(certPath))
				{
					debugInfo = "no trusted certificate";
					return false;
				}
				if (string.IsNullOrEmpty(xml))
				{
					debugInfo = "empty xml";
					return false;
				}
				var doc = new XmlDocument { PreserveWhitespace = true };
				doc.LoadXml(xml);
				var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
				if (signatures.Count != 1)
				{
					debugInfo = "not signed";
					return false;
				}
				var signedXml = new SignedXml(doc);
				signedXml.LoadXml((XmlElement)signatures[0]);
				// Only an enveloped signature over the whole document counts.
				if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "")
				{
					debugInfo = "signature does not cover the document";
					return false;
				}
				using (var cert = new X509Certificate2(certPath))
				{
					if (!signedXml.CheckSignature(cert, true))
					{
						debugInfo = "signature does not match the trusted certificate";
						return false;
					}
				}
				debugInfo = string.Empty;
				return true;
			}
			catch (Exception e)
			{
				debugInfo = e.Message;
				return false;
			}
		}

		public static bool IsAssemblyTrusted(string path, out string debugInfo)
		{
			try
			{
				var certPath = TrustedCertPath;
				if (string.IsNullOrEmpty(certPath) || !File.Exists(certPath))
				{
					debugInfo = "no trusted certificate";
					return false;
				}
				if (!File.Exists(path))
				{
					debugInfo = "file not found: " + path;
					return false;
				}
				var info = new ProcessStartInfo("osslsigncode", $"verify -in \"{Evritra.VantageService.Utilities.CabUtil.Cab.NativePath(path)}\" -CAfile \"{certPath}\"")
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				};
				using (var process = Process.Start(info))
				{
					var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
					process.WaitForExit();
					debugInfo = output.Trim().Split('\n').LastOrDefault();
					return process.ExitCode == 0;
				}
			}
			catch (Exception e)
			{
				debugInfo = e.Message;
				return false;
			}
		}

		/// <summary>
		/// False for a missing file or hash; the hex compare ignores case.
		/// </summary>
		public static bool CheckFileHash(string path, string hash)
		{
			try
			{
				if (string.IsNullOrEmpty(hash) || !File.Exists(path))
				{
					return false;
				}
				using (var sha = SHA256.Create())
				using (var stream = File.OpenRead(path))
				{
					var hex = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
					return string.Equals(hex, hash, StringComparison.OrdinalIgnoreCase);
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
