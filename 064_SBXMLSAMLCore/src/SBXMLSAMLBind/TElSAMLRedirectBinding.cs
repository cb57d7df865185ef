/*
 * Encodes SAML request and response documents into redirect URLs, decodes them back, and does the
 * same for artifacts. Saving removes the root's signature elements, deflates the canonical XML,
 * and Base64- and URL-encodes it into one query parameter. It then appends RelayState and, when
 * signing is needed, SigAlg and a detached signature over the query string. Loading splits off the
 * base URL, parses the parameters, decodes and inflates the payload, stores RelayState and SigAlg
 * in fields and checks the signature. FURL, FRelayState and FSignatureAlg are inputs to saving and
 * outputs of loading, so an instance reused in both directions carries state across calls.
 */
using System;
using System.IO;

using SBUtils;
using SBXMLUtils;
using SBXMLSAMLCore;
using SBStringList;
using SBXMLCore;
using SBPublicKeyCrypto;
using SBEncoding;
using SBStrUtils;
using static SBUtils.__Global;
using static SBXMLUtils.__Global;
using static SBXMLSAMLCore.__Global;
using static SBEncoding.__Global;
using static SBStrUtils.__Global;
using static SBXMLSAMLBind.__Global;


namespace SBXMLSAMLBind
{
	public class TElSAMLRedirectBinding : TElSAMLBinding
	{
		/// <summary>
		/// Lets typed locals go to the object-based FreeAndNil by ref: the value is copied into an
		/// object local, freed, and the resulting reference is cast back into the caller's
		/// variable.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object O = Obj;
			SBUtils.__Global.FreeAndNil(ref O);
			Obj = (T)O;
		}

		/// <summary>
		/// Reads Input in 10240-byte chunks and writes each deflated chunk to Output. A zero-length
		/// EncodeData call after the loop writes out whatever the processor still returns once
		/// input is exhausted.
		/// </summary>
		private void CompressStream(Stream Input, Stream Output, int CompLevel)
		{
			TElSAMLCompressedProcessor Processor = null;
			byte[] Buf = null;
			int Count = 0;
			byte[] B = null;

			Processor = new TElSAMLCompressedProcessor();
			try
			{
				Processor.Deflated = true;
				Processor.CompressionLevel = CompLevel;
				Processor.Initialize(true);

				SetLength(ref Buf, 10240);
				do
				{
					Count = Input.Read(Buf, 0, Buf == null ? 0 : Buf.Length/*Count of: Buf*/);
					if (Count > 0)
					{
						B = Processor.EncodeData(Buf, 0, Count);
						Output.Write(B, 0, B == null ? 0 : B.Length/*Count of: B*/);
						ReleaseArray(ref B);
					}
				} while (Count > 0);
				B = Processor.EncodeData(Buf, 0, 0);
				Output.Write(B, 0, B == null ? 0 : B.Length/*Count of: B*/);
				ReleaseArray(ref B);
			}
			finally
			{
				FreeAndNil(ref Processor);
			}
		}

		/// <summary>
		/// Mirror of CompressStream without a closing call: each chunk read from Input is inflated
		/// and whatever DecodeData returns is written at once.
		/// </summary>
		private void DecompressStream(Stream Input, Stream Output)
		{
			TElSAMLCompressedProcessor Processor = null;
			byte[] Buf = null;
			byte[] B = null;
			int ECount = 0;
			int Count = 0;
			bool Comr = false;

			Processor = new TElSAMLCompressedProcessor();
			try
			{
				Processor.Deflated = true;
				Processor.Initialize(false);

				SetLength(ref Buf, 10240);
				do
				{
					Count = Input.Read(Buf, 0, Buf == null ? 0 : Buf.Length/*Count of: Buf*/);
					if (Count > 0)
					{
						B = Processor.DecodeData(Buf, 0, Count, ref ECount, ref Comr);
						Output.Write(B, 0, B == null ? 0 : B.Length/*Count of: B*/);
						ReleaseArray(ref B);
					}
				} while (Count > 0);
			}
			finally
			{
				FreeAndNil(ref Processor);
			}
		}

		/// <summary>
		/// Builds the full redirect URL: FURL, then QS with the payload, then optional RelayState,
		/// SigAlg and Signature, in that order.
		/// </summary>
		private string Save(TElXMLDOMDocument Doc, String QS)
		{
			string result = null;
			MemoryStream Plain = default(MemoryStream);
			MemoryStream Stm = default(MemoryStream);
			TElXMLNamespaceMap NS = new TElXMLNamespaceMap();

			int I = 0;
			TElXMLNodeSet LNode = default(TElXMLNodeSet);
			int i = 0;
			bool CustomSig = false;

			try
			{
				NS.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
				// Only ds:Signature elements that are direct children of the root are found.
				// CustomSig records whether any were present, and that alone makes the URL get a
				// query-string signature even when FForceSign is off.
				LNode = Doc.DocumentElement.SelectNodes("ds:Signature", NS);
				CustomSig = LNode.Count > 0;
				I = LNode.Count - 1;
				i = 0;
				if (i <= I)
				{
					I++;
					do
					{
						LNode.get_NodeDefault(i).ParentNode.RemoveChild(LNode.get_NodeDefault(i));

						i++;
					} while (i != I);
				}
			}
			finally
			{
				FreeAndNil(ref LNode);
				FreeAndNil(ref NS);
			}

			Stm = new MemoryStream();
			try
			{
				// Only the root element is serialized, in canonical form, and DoXMLPrepared gets
				// that exact text before it is turned into UTF-8.
				string subject = Doc.DocumentElement.GetOuterXMLCanonical(0);

				DoXMLPrepared(subject);
				var bytes = StrToUTF8(subject);
				ReleaseString(ref subject);

				Stm.Write(bytes, 0, bytes == null ? 0 : bytes.Length);
				ReleaseArray(ref bytes);
				Stm.Position = 0;

				Plain = new MemoryStream();
				try
				{
					CompressStream(Stm, Plain, 9);

					Plain.Position = 0;
					// Stm is reused: it is emptied and then refilled with the Base64 text of the
					// compressed bytes, so StreamToStr reads only the encoded payload.
					Stm.SetLength(0);

					Base64EncodeStream(Plain, Stm);
					Stm.Position = 0;
				}
				finally
				{
					FreeAndNil(ref Plain);
				}

				string B64 = StreamToStr(Stm);
				// With FURL "U" and QS "SAMLRequest" this gives "U?SAMLRequest=" plus the
				// URL-encoded Base64.
				result = FURL + "?" + QS + "=" + URLEncode(B64);
				ReleaseString(ref B64);
			}
			finally
			{
				FreeAndNil(ref Stm);
			}

			if (FRelayState != null && FRelayState.Length > 0)
			{
				result = result + "&RelayState=" + URLEncode(FRelayState);
			}

			// The signed text S1 is everything after the first '?', so it covers the payload
			// parameter, RelayState (if any) and SigAlg in exactly this order. Load rebuilds the
			// same order to verify.
			if (CustomSig || FForceSign)
			{
				result = result + "&SigAlg=" + URLEncode(FSignatureAlg);
				string S1 = StringSubstring(result, StringIndexOf(result, '?') + 1);

				byte[] Sig;
				// An attached handler replaces the built-in Sign completely. With several
				// handlers, the delegate call returns the last one's result.
				if (FOnRedirectBinderSign != null)
					Sig = FOnRedirectBinderSign(this, S1, FSignatureAlg);
				else
				{
					Sig = Sign(S1);
				}
				ReleaseString(ref S1);

				result = result + "&Signature=" + URLEncode(Base64EncodeArray(Sig, false));
				ReleaseArray(ref Sig);
			}

			return result;
		}

		/// <summary>
		/// Returns the decoded XML only when Decompress is true; otherwise it returns an empty
		/// string but still updates FURL, FRelayState and FSignatureAlg and still checks the
		/// signature.
		/// </summary>
		private string Load(string Input, String QS, bool Decompress)
		{
			String result = EmptyString;

			// Splits at the first '?'. FURL is overwritten before any parameter is checked, so it
			// changes even when loading later throws.
			int P = StringIndexOf(Input, '?');
			if (P < 0)
			{
				throw new EElSAMLError("Wrong redirect data format");
			}

			String SS = StringSubstring(Input, 0, P - 0);
			FURL = SS;

			String B64 = StringSubstring(Input, P + 1);
			try
			{
				TElStringList L = new TElStringList();
				try
				{
					ParseHTTPParameters(B64, L);

					String Data = L.Value(QS);
					if (StringIsEmpty(Data))
						throw new EElSAMLError("Wrong redirect data format");

					// qsqs is rebuilt from the raw, still URL-encoded parameter values, in the
					// order Save signs them: payload, RelayState, SigAlg.
					String qsqs = QS + '=' + Data;

					string S = URLDecode(Data, false);
					ReleaseString(ref Data);

					byte[] B = Base64DecodeArray(S);
					ReleaseString(ref S);

					if (Decompress)
					{
						MemoryStream Comp = new MemoryStream();
						try
						{
							Comp.Write(B, 0, B == null ? 0 : B.Length/*Count of: B*/);
							ReleaseArray(ref B);

							Comp.Position = 0;
							MemoryStream Stream = new MemoryStream();
							try
							{
								DecompressStream(Comp, Stream);

								Stream.Position = 0;
								result = StreamToStr(Stream);
							}
							finally
							{
								FreeAndNil(ref Stream);
							}
						}
						finally
						{
							FreeAndNil(ref Comp);
						}
					}

					// FRelayState keeps its previous value when the URL carries no RelayState.
					Data = L.Value("RelayState");
					if (!StringIsEmpty(Data))
					{
						qsqs = qsqs + "&RelayState=" + Data;
						FRelayState = URLDecode(Data, false);
						ReleaseString(ref Data);
					}

					Data = L.Value("SigAlg");
					qsqs = qsqs + "&SigAlg=" + Data;
					// FSignatureAlg always takes the URL's value, possibly empty, and later saves
					// reuse it.
					FSignatureAlg = URLDecode(Data, false);
					ReleaseString(ref Data);

					// A signature is demanded only when SigAlg is present; SigAlg without
					// Signature is a format error.
					if (!StringIsEmpty(FSignatureAlg))
					{
						Data = L.Value("Signature");
						if (!StringIsEmpty(Data))
						{
							B = Base64DecodeArray(URLDecode(Data, false));
							ReleaseString(ref Data);

							// A verify handler, when attached, decides alone; Verify and
							// FVerifySignatures are then not consulted.
							if (FOnRedirectBinderVerify != null)
							{
								if (!FOnRedirectBinderVerify(this, qsqs, FSignatureAlg, B))
									throw new EElSAMLError("Wrong redirect signature");
							}
							else if (!Verify(qsqs, B))
								throw new EElSAMLError("Wrong redirect signature");

							ReleaseArray(ref B);
						}
						else
							throw new EElSAMLError("Wrong redirect data format");
					}
				}
				finally
				{
					FreeAndNil(ref L);
				}
			}
			finally
			{
				ReleaseString(ref B64);
			}
			return result;
		}

		/// <summary>
		/// Needs FKeyMaterial. The first SignDetached call starts with a null buffer and reports
		/// the size in RLen; the buffer is sized to it, the second call fills it, and the last
		/// resize trims it to the length actually written.
		/// </summary>
		private byte[] Sign(string Input)
		{
			if (FKeyMaterial == null)
				throw new EElSAMLError("No key material set for signing procedure");

			TElPublicKeyCrypto PK = GetSignatureAlgorithm(FSignatureAlg);
			try
			{
				PK.KeyMaterial = FKeyMaterial;

				byte[] B = StrToUTF8(Input);
				int RLen = 0;
				byte[] Sign = null;
				PK.SignDetached(B, 0, B == null ? 0 : B.Length, ref Sign, 0, ref RLen);
				Array.Resize<byte>(ref Sign, RLen);

				PK.SignDetached(B, 0, B == null ? 0 : B.Length, ref Sign, 0, ref RLen);
				Array.Resize<byte>(ref Sign, RLen);

				ReleaseArray(ref B);
				return Sign;
			}
			finally
			{
				FreeAndNil(ref PK);
			}
		}

		/// <summary>
		/// When FVerifySignatures is off, any signature is accepted without touching the key.
		/// Otherwise only pkvrSuccess counts as valid.
		/// </summary>
		private bool Verify(string Input, byte[] Sign)
		{
			if (!FVerifySignatures)
				return true;

			if (FKeyMaterial == null)
				throw new EElSAMLError("No key material set for signing procedure");

			TElPublicKeyCrypto PK = GetSignatureAlgorithm(FSignatureAlg);
			try
			{
				PK.KeyMaterial = FKeyMaterial;

				byte[] B = StrToUTF8(Input);
				TSBPublicKeyVerificationResult Ret = PK.VerifyDetached(B, 0, B == null ? 0 : B.Length, Sign, 0, Sign == null ? 0 : Sign.Length/*Count of: Sign*/);
				bool result = Ret == TSBPublicKeyVerificationResult.pkvrSuccess;
				ReleaseArray(ref B);
				return result;
			}
			finally
			{
				FreeAndNil(ref PK);
			}
		}

		/// <summary>
		/// Picks the hash value and key type from FSignatureAlg, in two passes over the same URIs.
		/// Any URI outside the list throws in the first pass. The caller owns the returned object
		/// and must free it.
		/// </summary>
		private TElPublicKeyCrypto GetSignatureAlgorithm(String Alg)
		{
			int HA = 0;

			if (StringEquals(FSignatureAlg, "http://www.w3.org/2000/09/xmldsig#dsa-sha1")) HA = 28929;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2009/xmldsig11#dsa-sha256")) HA = 28932;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2000/09/xmldsig#rsa-sha1")) HA = 28929;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2007/05/xmldsig-more#rsa-sha224")) HA = 28935;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")) HA = 28932;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384")) HA = 28933;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512")) HA = 28934;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-ripemd160")) HA = 28937;
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2007/05/xmldsig-more#rsa-whirlpool")) HA = 28941;
			else
				throw new EElSAMLError("Unknown signing algorithm");

			TElPublicKeyCrypto result;

			// DSA URIs yield a DSA object, the rest an RSA object. The hash value set in the first
			// pass is then assigned to whichever object was created.
			if (StringEquals(FSignatureAlg, "http://www.w3.org/2000/09/xmldsig#dsa-sha1") || StringEquals(FSignatureAlg, "http://www.w3.org/2009/xmldsig11#dsa-sha256"))
			{
				result = new TElDSAPublicKeyCrypto();
			}
			else if (StringEquals(FSignatureAlg, "http://www.w3.org/2000/09/xmldsig#rsa-sha1") ||
				StringEquals(FSignatureAlg, "http://www.w3.org/2007/05/xmldsig-more#rsa-sha224") ||
				StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256") ||
				StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384") ||
				StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512") ||
				StringEquals(FSignatureAlg, "http://www.w3.org/2001/04/xmldsig-more#rsa-ripemd160") ||
				StringEquals(FSignatureAlg, "http://www.w3.org/2007/05/xmldsig-more#rsa-whirlpool"))
			{
				result = new TElRSAPublicKeyCrypto();
			}
			else
				throw new EElSAMLError("Unknown signing algorithm");

			result.HashAlgorithm = HA;
			return result;
		}

		private void SetRelayState(String Value)
		{
			// The limit counts string characters. Null passes the check and is stored.
			if (Value != null && Value.Length > 80)
			{
				throw new EElSAMLError("Relay state must not exceed 80 bytes");
			}

			FRelayState = Value;
		}

		/// <summary>
		/// Defaults: empty URL and relay state, the DEFLATE URL-encoding URI, the DSA-SHA1
		/// signature URI, no forced signing and verification on.
		/// </summary>
		public TElSAMLRedirectBinding()
		{
			FURL = EmptyString;
			FEncoding = "urn:oasis:names:tc:SAML:2.0:bindings:URL-Encoding:DEFLATE";
			FRelayState = EmptyString;
			FSignatureAlg = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
			FForceSign = false;
			FVerifySignatures = true;
		}

		public override void Destroy()
		{
			ReleaseString(ref FURL);
			ReleaseString(ref FEncoding);
			ReleaseString(ref FRelayState);
			ReleaseString(ref FSignatureAlg);
		}

		/// <summary>
		/// Classifies a URL with a throwaway binding. It tries SAMLRequest, then SAMLResponse, then
		/// an artifact; the first one that loads without throwing wins. Verification is off, so a
		/// bad signature does not stop detection.
		/// </summary>
		public static TSBSAMLDataType Detect(string Buf, out string Proto)
		{
			String S = null;
			TSBSAMLDataType Result = TSBSAMLDataType.sdtNone;

			Proto = EmptyString;

			TElSAMLRedirectBinding Binding = new TElSAMLRedirectBinding();
			try
			{
				Binding.VerifySignatures = false;

				try
				{
					S = Binding.Load(Buf, "SAMLRequest", true);
					Result = TSBSAMLDataType.sdtRequest;
				}
				catch (Exception) { }

				if (Result == TSBSAMLDataType.sdtNone)
				{
					try
					{
						S = Binding.Load(Buf, "SAMLResponse", true);
						Result = TSBSAMLDataType.sdtResponse;
					}
					catch (Exception) { }
				}

				if (Result == TSBSAMLDataType.sdtNone)
				{
					try
					{
						var ArtRes = Binding.LoadArtifact(Buf);
						ReleaseArray(ref ArtRes);
						Result = TSBSAMLDataType.sdtArtifact;
					}
					catch (Exception) { }
				}

				// Proto is filled only for request or response payloads that are not empty. It is
				// the root element's local name.
				if (S != null && S.Length > 0 && (Result == TSBSAMLDataType.sdtRequest || Result == TSBSAMLDataType.sdtResponse))
				{
					TElXMLDOMDocument Doc = new TElXMLDOMDocument();
					try
					{
						TElXMLDOMElement Root = null;
						// If parsing the string as an element throws, the same text is loaded
						// again through the document's stream loader from its raw bytes.
						try
						{
							Root = ParseElementFromXMLString(S, Doc);
						}
						catch (Exception)
						{
							MemoryStream MS = new MemoryStream();
							try
							{
								byte[] B = BytesOfString(S);
								MS.Write(B, 0, B == null ? 0 : B.Length/*Count of: B*/);
								MS.Position = 0;
								ReleaseArray(ref B);

								Doc.LoadFromStream(MS);
								Root = Doc.DocumentElement;
							}
							finally
							{
								FreeAndNil(ref MS);
							}
						}

						if (Root != null)
							Proto = Root.LocalName;
					}
					finally
					{
						FreeAndNil(ref Doc);
					}
				}
			}
			finally
			{
				FreeAndNil(ref Binding);
				ReleaseString(ref S);
			}

			return Result;
		}

		public override string GetName()
		{
			return "Redirect";
		}

		public override string SaveRequest(TElXMLDOMDocument Doc)
		{
			return Save(Doc, "SAMLRequest");
		}

		public override string SaveResponse(TElXMLDOMDocument Doc)
		{
			return Save(Doc, "SAMLResponse");
		}

		/// <summary>
		/// The artifact bytes become a string through StringOfBytes and are URL-encoded directly:
		/// no Base64, no compression and never a signature.
		/// </summary>
		public override string SaveArtifact(byte[] Artifact)
		{
			string result = FURL + "?SAMLart=" + URLEncode(StringOfBytes(Artifact));

			if (FRelayState != null && FRelayState.Length > 0)
			{
				result = result + "&RelayState=" + URLEncode(FRelayState);
			}

			return result;
		}

		public override string LoadRequest(string Request)
		{
			return Load(Request, "SAMLRequest", true);
		}

		public override string LoadResponse(string Response)
		{
			return Load(Response, "SAMLResponse", true);
		}

		public override byte[] LoadArtifact(string Artifact)
		{
			// Unlike Load, this requires exactly one '?'. For example, "a?b" passes but "a?b?c" is
			// rejected.
			string[] SA = StringSplit(Artifact, '?');
			if (SA == null || SA.Length != 2)
			{
				throw new EElSAMLError("Wrong redirect data format");
			}

			FURL = SA[0];

			String B64 = SA[1];

			byte[] Result;
			TElStringList L = new TElStringList();
			try
			{
				ParseHTTPParameters(B64, L);

				String Data = L.Value("SAMLart");
				if (StringIsEmpty(Data))
					throw new EElSAMLError("Wrong redirect data format");

				// The decoded parameter string is turned back into bytes, mirroring StringOfBytes
				// in SaveArtifact.
				Result = BytesOfString(URLDecode(Data, false));
				ReleaseString(ref Data);

				Data = L.Value("RelayState");
				if (!StringIsEmpty(Data))
				{
					FRelayState = URLDecode(Data, false);
					ReleaseString(ref Data);
				}
			}
			finally
			{
				FreeAndNil(ref L);
			}

			ReleaseString(ref B64);
			return Result;
		}

		public String URL
		{
			get { return FURL; }
			set { FURL = value; }
		}

		public String Encoding
		{
			get { return FEncoding; }
			set { FEncoding = value; }
		}

		public String RelayState
		{
			get { return FRelayState; }
			// Goes through SetRelayState so the length limit is enforced on every assignment.
			set { SetRelayState(value); }
		}

		public String SignatureAlg
		{
			get { return FSignatureAlg; }
			set { FSignatureAlg = value; }
		}

		public bool ForceSign
		{
			get { return FForceSign; }
			set { FForceSign = value; }
		}

		public TElPublicKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { FKeyMaterial = value; }
		}

		public bool VerifySignatures
		{
			get { return FVerifySignatures; }
			set { FVerifySignatures = value; }
		}

		public event TSBSAMLRedirectBinderSign OnRedirectBinderSign
		{
			// Handlers are combined into one multicast delegate. Save calls it in place of the
			// key-based signing.
			add { FOnRedirectBinderSign = (TSBSAMLRedirectBinderSign)Delegate.Combine(FOnRedirectBinderSign, value); }
			remove { FOnRedirectBinderSign = (TSBSAMLRedirectBinderSign)Delegate.Remove(FOnRedirectBinderSign, value); }
		}

		public event TSBSAMLRedirectBinderVerify OnRedirectBinderVerify
		{
			// When set, Load uses the handler's boolean result in place of Verify. With several
			// handlers, the last one's result counts.
			add { FOnRedirectBinderVerify = (TSBSAMLRedirectBinderVerify)Delegate.Combine(FOnRedirectBinderVerify, value); }
			remove { FOnRedirectBinderVerify = (TSBSAMLRedirectBinderVerify)Delegate.Remove(FOnRedirectBinderVerify, value); }
		}

		/// <summary>
		/// State shared by Save and Load: loading overwrites the URL, relay state and algorithm
		/// that a later save on the same instance will use.
		/// </summary>
		string FURL;
		string FEncoding;
		string FRelayState;
		string FSignatureAlg;
		bool FForceSign;
		TElPublicKeyMaterial FKeyMaterial;
		bool FVerifySignatures;
		TSBSAMLRedirectBinderSign FOnRedirectBinderSign;
		TSBSAMLRedirectBinderVerify FOnRedirectBinderVerify;
	}
}
