/*
 * Wraps a WS-Security BinarySecurityToken element and moves X.509 certificates between it and
 * certificate storages. Every accessor reads or writes the loaded XML element: Data is the
 * element's text, and ValueType and EncodingType are its attributes. TokenType is not stored; it
 * is derived from those two attributes each time it is read. The Set* methods serialize
 * certificates as a single X.509 certificate, a PKCS#7 signed-data message or a PKIPath sequence,
 * then Base64-encode the result and set matching type attributes. ExtractCertificates reads
 * TokenType and sends the decoded bytes to the matching parser.
 */
using System;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;
using SBCustomCertStorage;
using SBX509;
using SBUtils;
using SBPKCS7;
using SBASN1Tree;
namespace SBXMLWSSCore
{
	public class TElXMLWSSEBinarySecurityToken : TElXMLWSSEBaseToken
	{
		
		/// <summary>
		/// Loads the single certificate held by an X509v3 token into the caller's Cert object. If
		/// the decoded data is empty, Cert is left untouched and no error is raised. The decoded
		/// buffer is released even when LoadFromBuffer throws.
		/// </summary>
		protected internal void ExtractCertificate(TElX509Certificate Cert)
		{
			byte[] Data;
			if (TokenType != TSBXMLWSSETokenType.X509v3) throw new EElXMLWSSError(729352, "Invalid value type");
			// The local Data shadows the property, so this.Data is needed to read the element
			// text.
			Data = SBXMLUtils.__Global.ConvertFromBase64String(this.Data);
			try {
				if ((Data != null ? Data.Length : 0) > 0)
					Cert.LoadFromBuffer(Data, 0, (Data != null ? Data.Length : 0));
			} finally { SBUtils.__Global.ReleaseArray(ref Data); }
		}

		/// <summary>
		/// Adds the certificates of a PKCS7 token to CertStorage. Empty data returns before any
		/// message object is created. Certificates are exported only when LoadFromBuffer returns 0
		/// and the content is signed-data; a load error or any other content type adds nothing and
		/// raises no error.
		/// </summary>
		protected internal void ExtractCertificatesFromPKCS7(TElCustomCertStorage CertStorage)
		{
			byte[] Data;
			TElPKCS7Message PKCS7;
			int Result;
			if (TokenType != TSBXMLWSSETokenType.PKCS7) throw new EElXMLWSSError(729352, "Invalid value type");
			Data = SBXMLUtils.__Global.ConvertFromBase64String(this.Data);
			if ((Data != null ? Data.Length : 0) == 0) return;
			PKCS7 = new TElPKCS7Message();
			try {
				Result = PKCS7.LoadFromBuffer(Data);
				if ((Result == 0) && (PKCS7.ContentType == TSBPKCS7ContentType.ctSignedData))
					PKCS7.SignedData.Certificates.ExportTo(CertStorage);
			} finally { object obj = PKCS7;
			SBUtils.__Global.FreeAndNil(ref obj);
			PKCS7 = (TElPKCS7Message)obj;
			SBUtils.__Global.ReleaseArray(ref Data); }
		}

		/// <summary>
		/// Adds the certificates of an X509PKIPathv1 token to CertStorage, in the order they appear
		/// in the sequence. The data must parse as exactly one top-level tag of type 48 (an ASN.1
		/// SEQUENCE); otherwise the method returns without adding anything.
		/// </summary>
		protected internal void ExtractCertificatesFromPKIPath(TElCustomCertStorage CertStorage)
		{
			TElASN1ConstrainedTag Cert;
			TElASN1ConstrainedTag seq;
			TElX509Certificate x509cert;
			byte[] Data;
			int Result;
			int i;
			if (TokenType != TSBXMLWSSETokenType.X509PKIPathv1) throw new EElXMLWSSError(729352, "Invalid value type");
			Data = SBXMLUtils.__Global.ConvertFromBase64String(this.Data);
			if ((Data != null ? Data.Length : 0) == 0) return;
			// One certificate object is reused to load every element, and it is freed in the
			// finally block.
			x509cert = new TElX509Certificate(null);
			Cert = TElASN1ConstrainedTag.CreateInstance();
			try {
				Result = Cert.LoadFromBufferSingle(Data);
				// Returning here still runs the finally block, so the tag, the certificate and the
				// buffer are all freed.
				if ((Result == -1) || (Cert.Count != 1) || (!Cert.GetField(0).CheckType(48, true)))
					return;
				seq = ((TElASN1ConstrainedTag)Cert.GetField(0));
				for (i = 0; i <= seq.Count - 1; i++)
				{
					// Two-pass save: the first call, with an empty buffer, reports the needed size
					// in Result; the buffer is then resized and the second call fills it. The
					// decoded input buffer is reused for this.
					Result = 0;
					try {
						SBUtils.__Global.SetLength(ref Data, Result);
						seq.GetField(i).SaveToBuffer(ref Data, ref Result);
						SBUtils.__Global.SetLength(ref Data, Result);
						seq.GetField(i).SaveToBuffer(ref Data, ref Result);
						x509cert.LoadFromBuffer(Data);
						CertStorage.Add(x509cert, true);
					} catch (Exception E) { 
						// A failure on one element goes to DefaultExceptionHandler. If the handler
						// returns false, that element is skipped and the loop moves on to the next
						// one.
						if (SBUtils.__Global.DefaultExceptionHandler(E)) 
							throw;
					}
				} /* for */
			} finally { object obj = Cert;
			SBUtils.__Global.FreeAndNil(ref obj);
			Cert = (TElASN1ConstrainedTag)obj;
			obj = x509cert;
			SBUtils.__Global.FreeAndNil(ref obj);
			x509cert = (TElX509Certificate)obj;
			SBUtils.__Global.ReleaseArray(ref Data); }
		}

		/// <summary>
		/// Replaces the token content with a PKIPath: a SEQUENCE that holds the DER form of each
		/// certificate in storage order, from index 0 upward. An empty storage gives an empty
		/// sequence. Setting ValueType and EncodingType at the end makes TokenType report
		/// X509PKIPathv1.
		/// </summary>
		protected internal void SetCertificatesToPKIPath(TElCustomCertStorage CertStorage)
		{
			TElX509Certificate cert;
			TElASN1ConstrainedTag seq;
			TElASN1SimpleTag tag;
			byte[] certData = null;
			int length;
			int i;
			int end;
			seq = TElASN1ConstrainedTag.CreateInstance();
			try {
				seq.TagId = 48;
				end = CertStorage.Count - 1;
				for (i = 0; i <= end; i++)
				{
					tag = (TElASN1SimpleTag)(seq.GetField(seq.AddField(false)));
					// With no header of its own, the tag emits the raw certificate bytes, which
					// are already a complete DER element.
					tag.WriteHeader = false;
					cert = CertStorage.get_Certificates(i);
					// certData is reused for every certificate, so each tag gets its own clone
					// rather than the shared buffer.
					SBUtils.__Global.SetLength(ref certData, cert.CertificateSize);
					SBUtils.__Global.SBMove(cert.CertificateBinary, 0, certData, 0, (certData != null ? certData.Length : 0));
					tag.Content = SBUtils.__Global.CloneArray(certData);
				} /* for */
				// Same two-pass save as in the extraction method: measure with length 0, resize,
				// then write.
				length = 0;
				seq.SaveToBuffer(ref certData, ref length);
				SBUtils.__Global.SetLength(ref certData, length);
				seq.SaveToBuffer(ref certData, ref length);
				SBUtils.__Global.SetLength(ref certData, length);
				this.Data = SBXMLUtils.__Global.ConvertToBase64String(certData);
				this.ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1";
				this.EncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
			} finally { object obj = seq;
			SBUtils.__Global.FreeAndNil(ref obj);
			seq = (TElASN1ConstrainedTag)obj;
			SBUtils.__Global.ReleaseArray(ref certData); }
		}

		/// <summary>
		/// Data, EncodingType and ValueType all require a loaded element. The Data accessors throw
		/// code 729347; the attribute accessors throw 729348.
		/// </summary>
		protected internal string GetData()
		{
			if (FXMLElement == null) throw new EElXMLWSSError(729347, "Element is not loaded");
			return SBXMLUtils.__Global.GetTextFromXMLElement(FXMLElement);
		}

		protected internal string GetEncodingType()
		{
			if (FXMLElement == null) throw new EElXMLWSSError(729348, "BinarySecurityToken is not loaded");
			return FXMLElement.get_AttribStrings("EncodingType");
		}

		/// <summary>
		/// The encoding must be Base64Binary for any known type. Both the X509v1 and X509v3 value
		/// types map to X509v3. Any other combination is Unknown; for example, a PKCS7 value type
		/// with no EncodingType attribute yields Unknown, so extraction then does nothing.
		/// </summary>
		protected internal TSBXMLWSSETokenType GetTokenType()
		{
			string VT;
			string ET;
			TSBXMLWSSETokenType result;
			VT = ValueType;
			ET = EncodingType;
			try {
				if (((VT == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v1") || (VT == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3")) && (ET == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
					result = TSBXMLWSSETokenType.X509v3;
				else
					if ((VT == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#PKCS7") && (ET == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
						result = TSBXMLWSSETokenType.PKCS7;
					else
						if ((VT == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1") && (ET == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
							result = TSBXMLWSSETokenType.X509PKIPathv1;
						else result = TSBXMLWSSETokenType.Unknown;
				return result;
			} finally { SBUtils.__Global.ReleaseString(ref VT);
			SBUtils.__Global.ReleaseString(ref ET); }
		}

		protected internal string GetValueType()
		{
			if (FXMLElement == null) throw new EElXMLWSSError(729348, "BinarySecurityToken is not loaded");
			return FXMLElement.get_AttribStrings("ValueType");
		}

		protected internal void SetData(string Value)
		{
			if (FXMLElement == null) throw new EElXMLWSSError(729347, "Element is not loaded");
			FXMLElement.TextContent = Value;
		}

		protected internal void SetEncodingType(string Value)
		{
			if (FXMLElement == null) throw new EElXMLWSSError(729348, "BinarySecurityToken is not loaded");
			FXMLElement.set_AttribStrings("EncodingType", Value);
		}

		protected internal void SetValueType(string Value)
		{
			if (FXMLElement == null) throw new EElXMLWSSError(729348, "BinarySecurityToken is not loaded");
			FXMLElement.set_AttribStrings("ValueType", Value);
		}
		/// <summary>
		/// The parameterless constructors use "BinarySecurityToken" as the element name. The
		/// ParentElement overloads pass the parent to the base constructor.
		/// </summary>
		public TElXMLWSSEBinarySecurityToken() : this("BinarySecurityToken")
		{
		}

		public TElXMLWSSEBinarySecurityToken(string AName) : base(AName)
		{
		}

		public TElXMLWSSEBinarySecurityToken(TElXMLDOMElement ParentElement) : this(ParentElement, "BinarySecurityToken")
		{
		}

		public TElXMLWSSEBinarySecurityToken(TElXMLDOMElement ParentElement, string AName) : base(ParentElement, AName)
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
		}

		/// <summary>
		/// Dispatches on TokenType. An Unknown token adds nothing. For X509v3, a temporary
		/// certificate receives the data, is added to CertStorage, and is freed afterwards.
		/// </summary>
		public void ExtractCertificates(TElCustomCertStorage CertStorage)
		{
			TElX509Certificate cert;
			TSBXMLWSSETokenType Switch_0 = TokenType;
			if (Switch_0 == TSBXMLWSSETokenType.X509v3)
			{
				cert = new TElX509Certificate(null);
				try {
					ExtractCertificate(cert);
					CertStorage.Add(cert, true);
				} finally { object obj = cert;
				SBUtils.__Global.FreeAndNil(ref obj);
				cert = (TElX509Certificate)obj; }
			}
			
			else if (Switch_0 == TSBXMLWSSETokenType.PKCS7)
				ExtractCertificatesFromPKCS7(CertStorage);
			else if (Switch_0 == TSBXMLWSSETokenType.X509PKIPathv1)
				ExtractCertificatesFromPKIPath(CertStorage);
		}

		/// <summary>
		/// Writes the certificate's CertificateSize bytes as Base64 and marks the token as X509v3.
		/// Each setter needs a loaded element, so on an unloaded token the Data assignment throws
		/// before the types are set.
		/// </summary>
		public void SetCertificate(TElX509Certificate Cert)
		{
			byte[] certData = null;
			SBUtils.__Global.SetLength(ref certData, Cert.CertificateSize);
			SBUtils.__Global.SBMove(Cert.CertificateBinary, 0, certData, 0, Cert.CertificateSize);
			this.Data = SBXMLUtils.__Global.ConvertToBase64String(certData);
			SBUtils.__Global.ReleaseArray(ref certData);
			this.ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
			this.EncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
		}

		/// <summary>
		/// For PKCS7 or PKIPath, the certificate goes into a temporary memory storage so the
		/// multi-certificate writers can be reused. Any other value, X509v3 and Unknown included,
		/// writes the plain single-certificate form.
		/// </summary>
		public void SetCertificate(TElX509Certificate Cert, TSBXMLWSSETokenType TokenType)
		{
			TElMemoryCertStorage certs;
			switch (TokenType)
			{
				case TSBXMLWSSETokenType.PKCS7:
				case TSBXMLWSSETokenType.X509PKIPathv1:
					certs = new TElMemoryCertStorage(null);
					try {
						certs.Add(Cert, false);
						if (TokenType == TSBXMLWSSETokenType.PKCS7)
							SetCertificates(certs);
						else
							SetCertificatesToPKIPath(certs);
					} finally { object obj = certs;
					SBUtils.__Global.FreeAndNil(ref obj);
					certs = (TElMemoryCertStorage)obj; }
					break;

				default:
					SetCertificate(Cert);
					break;

			}
		}

		/// <summary>
		/// Builds a PKCS#7 signed-data message that carries the storage's certificates, with the
		/// inner content type set to data. It is saved with the measure-then-write pattern and
		/// stored with the PKCS7 value type.
		/// </summary>
		public void SetCertificates(TElCustomCertStorage CertStorage)
		{
			TElPKCS7Message pkcs7;
			byte[] certData = null;
			int length;
			pkcs7 = new TElPKCS7Message();
			try {
				pkcs7.ContentType = TSBPKCS7ContentType.ctSignedData;
				CertStorage.ExportTo(pkcs7.SignedData.Certificates);
				pkcs7.SignedData.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
				length = 0;
				pkcs7.SaveToBuffer(ref certData, ref length);
				SBUtils.__Global.SetLength(ref certData, length);
				pkcs7.SaveToBuffer(ref certData, ref length);
				SBUtils.__Global.SetLength(ref certData, length);
				this.Data = SBXMLUtils.__Global.ConvertToBase64String(certData);
				this.ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#PKCS7";
				this.EncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
			} finally { object obj = pkcs7;
			SBUtils.__Global.FreeAndNil(ref obj);
			pkcs7 = (TElPKCS7Message)obj;
			SBUtils.__Global.ReleaseArray(ref certData); }
		}

		/// <summary>
		/// X509v3 takes only the certificate at index 0, and an empty storage leaves the token
		/// unchanged. Any other value except X509PKIPathv1, PKCS7 and Unknown included, produces a
		/// PKCS#7 message.
		/// </summary>
		public void SetCertificates(TElCustomCertStorage CertStorage, TSBXMLWSSETokenType TokenType)
		{
			switch (TokenType)
			{
				case TSBXMLWSSETokenType.X509PKIPathv1:
					SetCertificatesToPKIPath(CertStorage);
					break;

				case TSBXMLWSSETokenType.X509v3:
					if (CertStorage.Count > 0)
						SetCertificate(CertStorage.get_Certificates(0));
					break;

				default:
					SetCertificates(CertStorage);
					break;

			}
		}

		public string Data
		{
			get { return GetData(); }
			set { SetData(value); }
		}

		public string EncodingType
		{
			get { return GetEncodingType(); }
			set { SetEncodingType(value); }
		}

		public string ValueType
		{
			get { return GetValueType(); }
			set { SetValueType(value); }
		}

		/// <summary>
		/// Read-only, because the type follows from ValueType and EncodingType. Set those through
		/// the Set* methods instead.
		/// </summary>
		public TSBXMLWSSETokenType TokenType
		{
			get { return GetTokenType(); }
		}

		public override TElXMLWSSEElement.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public new class MetaClass : TElXMLWSSEBaseToken.MetaClass
		{
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass()
			{
			}

			public new static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElXMLWSSEBinarySecurityToken); }
			}

			public object @new()
			{
				return new TElXMLWSSEBinarySecurityToken();
			}

			public override object @new(string AName)
			{
				return new TElXMLWSSEBinarySecurityToken(AName);
			}

			public object @new(TElXMLDOMElement ParentElement)
			{
				return new TElXMLWSSEBinarySecurityToken(ParentElement);
			}

			public override object @new(TElXMLDOMElement ParentElement, string AName)
			{
				return new TElXMLWSSEBinarySecurityToken(ParentElement, AName);
			}
		}
	}
}
