/*
 * Signs XML documents with an enveloped XAdES signature, using a certificate and private key held
 * on a PKCS#11 token. The caller works through a fixed sequence: Init, SetPKCS11Dll,
 * OpenPKCS11Storage, then GetSlots and SetActiveSlot, OpenSession, SetPin and Login, then
 * GetCertificates and SetSigningCertificate, and finally Potpisig2bDokumentFile. The methods share
 * state through the instance fields: the storage, the open session, the chosen slot, the PIN, the
 * signing certificate and the test-mode flag. Most methods report success as a bool, and slot and
 * certificate numbers passed in from outside are 1-based.
 */
using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;


using SBCustomCertStorage;
using SBX509;
using SBPKCS11CertStorage;
using SBPKCS11Base;
using SBXMLCore;
using SBXMLSec;
using SBXMLSig;
using SBXMLTransform;
using SBXMLAdESIntf;

namespace _cyrilio.PotpisivanjeDEV
{
    public class g2bpotpis
    {
        
        /// <summary>
        /// Init passes this key to the library's global license setting.
        /// </summary>
        private String LicenseKey = "YOUR_SECUREBLACKBOX_LICENSE_KEY";
        
        /// <summary>
        /// Stays null until SetSigningCertificate succeeds; it feeds both the KeyInfo and the XAdES
        /// signing-certificate list.
        /// </summary>
        private TElX509Certificate signingcert;
        
        /// <summary>
        /// Stored by SetPin, read by Login and returned as is by GetPin.
        /// </summary>
        private String userpin = "";
        
        /// <summary>
        /// The same storage object serves the whole life of the instance: SetPKCS11Dll closes it
        /// and retargets it, and OpenPKCS11Storage reopens it.
        /// </summary>
        private TElPKCS11CertStorage _PKCS11CertStorage = new TElPKCS11CertStorage();

        /// <summary>
        /// Assigned by OpenSession and cleared by SetPKCS11Dll, so Login fails, returning false,
        /// until a session has been opened again.
        /// </summary>
        private TElPKCS11SessionInfo _Session = null;
        
        /// <summary>
        /// Holds a 1-based slot number, so the default of 0 means that no slot has been chosen yet.
        /// </summary>
        private int slotIdx = 0;
        
        /// <summary>
        /// Chooses which signature-policy identifier and policy hash are written into the XAdES
        /// properties.
        /// </summary>
        private Boolean testmode = false;

        public bool Init()
        {
            SBUtils.__Global.SetLicenseKey(LicenseKey);

            return true;
        }

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public String TestCOM(String test)
        {
            return test;
        }


        /// <summary>
        /// Both mode setters return the flag's new value, so this one always returns true and
        /// SetProductionMode always returns false.
        /// </summary>
        public bool SetTestMode()
        {
            testmode = true;
            return testmode;
        }

        public bool SetProductionMode()
        {
            testmode = false;
            return testmode;
        }

         
        /// <summary>
        /// Drops the session reference and closes the storage before swapping the DLL, which means
        /// OpenPKCS11Storage and OpenSession must be called again afterwards. Any exception makes
        /// it return false.
        /// </summary>
        public bool SetPKCS11Dll(String dllname)
        {
            try
            {
                _Session = null;

                _PKCS11CertStorage.Close();
                
                _PKCS11CertStorage.DLLName = dllname;

                
                return true;
            }
            catch
            {
                return false;
            }
        }
		

        public bool OpenPKCS11Storage()
        {
            _PKCS11CertStorage.Open();
            return true;
        }

        /// <summary>
        /// Builds one line per slot, joined by "\n", with a token-present marker on each. Line k
        /// describes slot k-1, which matches the 1-based number that SetActiveSlot expects. With
        /// zero slots it returns an empty string.
        /// </summary>
        public String GetSlots()
        {
            int slotcount = _PKCS11CertStorage.Module.SlotCount;

            String[] rt = new String[slotcount];

            for (int i = 0; i < slotcount; i++)
                {
                SBPKCS11Base.TElPKCS11SlotInfo slotInfo = _PKCS11CertStorage.Module.get_Slot(i);
                if (slotInfo.TokenPresent)
                    {
                    rt[i] = slotInfo.SlotDescription + " (token present)";
                    }
                else
                    {
                    rt[i] = slotInfo.SlotDescription + " (no token)";
                    }
                }

            if (slotcount > 0)
            {
                return String.Join("\n", rt);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Stores the number without any check; it is first used by OpenSession and IsPinNeeded,
        /// which subtract one from it.
        /// </summary>
        public bool SetActiveSlot(int slotindex)
        {
            try
            {
                slotIdx = slotindex;
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Tries to open the session in the mode the slot reports. If that fails on a writable
        /// slot, it retries once read-only; an exception from the retry is not caught. If the slot
        /// is already read-only, a failure returns false.
        /// </summary>
        public bool OpenSession()
        {
            int slotidx = slotIdx - 1;

            bool ro = _PKCS11CertStorage.Module.get_Slot(slotidx).ReadOnly;
            try
                {
                _Session = _PKCS11CertStorage.OpenSession(slotidx, ro);
                return true;
                }
            catch 
                {
                if (ro)
                    {
                    return false;
                    }
                _Session = _PKCS11CertStorage.OpenSession(slotidx, true);
                return true;
                }
        }


        /// <summary>
        /// Uses the same 1-based slot conversion as OpenSession.
        /// </summary>
        public bool IsPinNeeded()
        {
            int slotidx = slotIdx - 1;
            return _PKCS11CertStorage.Module.get_Slot(slotidx).PinNeeded();
        }
        
        /// <summary>
        /// Returns one tab-separated line per certificate, joined by "\n", in the order serial,
        /// subject, issuer, valid-to date, private-key flag and key usages. An empty string means
        /// there are no certificates.
        /// </summary>
        public String GetCertificates()
        {
            int certscount = _PKCS11CertStorage.Count;

            String[] rt = new String[certscount];

            for (int j = 0; j < _PKCS11CertStorage.Count; j++)
            {
                TElX509Certificate x509cert = this._PKCS11CertStorage.get_Certificates(j);

                String[] row = new String[6];

                row[0] = SBUtils.__Global.BeautifyBinaryString(SBUtils.__Global.BinaryToString(x509cert.SerialNumber), ' ');
                // When the common name is empty, the organization is used instead; the issuer is
                // handled the same way.
                row[1] = x509cert.SubjectName.CommonName;
                if (row[1] == "") { row[1] = x509cert.SubjectName.Organization; }

                row[2] = x509cert.IssuerName.CommonName;
                if (row[2] == "") { row[2] = x509cert.IssuerName.Organization; }

                row[3] = x509cert.ValidTo.ToShortDateString();

                if (x509cert.PrivateKeyExists) {
                    row[4] = "Yes";
                } else {
                    row[4] = "No";
                }

                // Both slots are always joined, so the usage column reads
                // "NonRepudiation;DigitalSignature", ";DigitalSignature" or ";" when neither usage
                // is set.
                String[] exu = new String[2];

                if (x509cert.Extensions.KeyUsage.NonRepudiation)
                    {
                    exu[0] = "NonRepudiation";
                    }
                else
                    {
                    exu[0] = "";
                    }
                
                if (x509cert.Extensions.KeyUsage.DigitalSignature)
                    {
                    exu[1] = "DigitalSignature";
                    }
                else
                    {
                    exu[1] = "";
                    }

                row[5] = String.Join(";", exu);
                
                rt[j] = String.Join("\t", row);
            }

            if (certscount > 0)
            {
                return String.Join("\n", rt);
            }
            else
            {
                return "";
            }
        }
        
        /// <summary>
        /// Expects a 1-based index matching the line order of GetCertificates, so i=1 selects
        /// certificate 0. The field is assigned only after the lookup succeeds, so on failure the
        /// previous certificate stays in place.
        /// </summary>
        public bool SetSigningCertificate(int i)
        {
            try
            {
                int certidx = i - 1;
                TElX509Certificate x509cert = this._PKCS11CertStorage.get_Certificates(certidx);
                signingcert = x509cert;
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Uses the PIN stored by SetPin. A missing session or a rejected PIN makes it return
        /// false.
        /// </summary>
        public bool Login()
        {
            try
            {
            _Session.Login(1, userpin);
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        
        public bool SetPin(String pin)
        {
            userpin = pin;
            return true;
        }
		
        public String GetPin()
        {
            return userpin;
        }

        /// <summary>
        /// Loads the input file, signs the parsed document in memory and writes the result to
        /// outfile, creating or overwriting it. Exceptions are not caught, so true is returned only
        /// when every step has completed.
        /// </summary>
        public bool Potpisig2bDokumentFile(String infile, String outfile)
        {
            TElXMLDOMDocument XMLDoc = new TElXMLDOMDocument();

            System.IO.FileStream in_stream = null;
            System.IO.FileStream out_stream = null;

            in_stream = new System.IO.FileStream(infile, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            XMLDoc.LoadFromStream(in_stream, "", true);

            TElXMLDOMDocument signeddoc = Potpisig2bDokumentSBB(XMLDoc);

            out_stream = new System.IO.FileStream(outfile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);

            signeddoc.SaveToStream(out_stream, 0, "");

            out_stream.Close();

            in_stream.Close();

            return true;
        }   
        

        /// <summary>
        /// Signs the given document in place and returns that same instance. It expects a signing
        /// certificate to be set and the document to contain b2g:RequestHeader and b2g:Content
        /// elements; the first match of each is referenced. Both references use the same C14N
        /// transform settings.
        /// </summary>
        public TElXMLDOMDocument Potpisig2bDokumentSBB(TElXMLDOMDocument XML_Doc)
        {
            TElXMLReferenceList XMLRef_list = new TElXMLReferenceList();
            TElXMLReference Reqheader_ref = new TElXMLReference();
            TElXMLReference Content_ref = new TElXMLReference();
            TElXMLReference SigP_ref = new TElXMLReference();
            TElXMLReference CertRefs = new TElXMLReference();

            TElXMLSigner xsigner = new TElXMLSigner();

            TElXAdESSigner xadessigner = new TElXAdESSigner();

            TElXMLKeyInfoX509Data keyinfo = new TElXMLKeyInfoX509Data(false);

            String ds = "http://www.w3.org/2001/04/xmlenc#sha256";
            TElXMLNamespaceMap ns = new TElXMLNamespaceMap();
            // The "b2g" prefix lets the XPath queries below find the header and content elements
            // by namespace.
            ns.AddNamespace("b2g", "http://www.carina.hr/b2g/v1.0.0#");

            xsigner.References = XMLRef_list;

            xsigner.SignatureMethod = 0;

            //namjestavom SignatureType property-a stavljamo enveloped signature...
            xsigner.SignatureType = 4;

            //namjestamo kanonikalizaciju
            xsigner.CanonicalizationMethod = 3;
            xsigner.SignatureMethod = 2;

            //definiranje parametara za KeyInfo
            keyinfo.IncludeKeyValue = true;
            keyinfo.IncludeDataParams = 8;
            keyinfo.Certificate = signingcert;
            xsigner.KeyData = keyinfo;

            //xml signature properties
            String spId = "";
            if (testmode)
            {
                spId = "http://www.carina.hr/b2gtest/politika_uporabe_el._potpisa_za_test.pdf";
            }
            else
            {
                spId = "http://www.carina.hr/e-carina/pravila_uporabe_el_potpisa_v1_0.pdf";
            }

            // The policy identifier and the policy hash must come from the same branch of
            // testmode, otherwise the policy reference would point at one document while carrying
            // the hash of the other.
            xadessigner.PolicyId.SigPolicyId.Identifier = spId;
            xadessigner.PolicyId.SigPolicyHash.DigestMethod = ds;
            
            Encoding ascii = Encoding.ASCII;

            if (testmode)
            {
                xadessigner.PolicyId.SigPolicyHash.DigestValue = SBUtils.__Global.BytesOfString(SBEncoding.__Global.Base64DecodeString("jQoItxOcrjJdSK5slPjykzVpoYsP0z1I2aE20TJmwng="));
            }
            else
            {
                xadessigner.PolicyId.SigPolicyHash.DigestValue = SBUtils.__Global.BytesOfString(SBEncoding.__Global.Base64DecodeString("+YPJxi6GuF4YNG9XQoW4uhBpD4icSqKTyOn1x88saLc="));
            }
            
            xadessigner.XAdESVersion = 3;

            DateTime n = DateTime.UtcNow;

            // The signing time is truncated to whole minutes and set one minute back, with the
            // minute clamped at zero. For example, 14:37:52 UTC becomes 14:36:00, and 14:00:30
            // becomes 14:00:00.
            xadessigner.SigningTime = new DateTime(n.Year, n.Month, n.Day, n.Hour, Math.Max(n.Minute - 1, 0), 00);

            //this sets SigningCertificates property 
            xadessigner.SigningCertificates = new TElMemoryCertStorage();
            xadessigner.SigningCertificates.Add(signingcert, false);

            //production places...
            xadessigner.ProductionPlace.CountryName = "Hrvatska";
            xadessigner.ProductionPlace.City = "Zagreb";
            xadessigner.ProductionPlace.PostalCode = "10000";

            xadessigner.Included = 2;

            xadessigner.SigningCertificatesDigestMethod = 3;

            xsigner.XAdESProcessor = xadessigner;

            // The XAdES properties are generated here, before any reference is added or digested.
            xadessigner.Generate();

            //// Request Header referenca ////
            Reqheader_ref.URI = "#RequestHeaderId";
            Reqheader_ref.URINode = XML_Doc.SelectNodes("//b2g:RequestHeader", ns).get_Node(0);
            Reqheader_ref.DigestMethod = 3;
            
            TElXMLC14NTransform ed_headertransform = new TElXMLC14NTransform();
            ed_headertransform.CanonicalizationMethod = 3;

            Reqheader_ref.TransformChain.Add(ed_headertransform);

            XMLRef_list.Add(Reqheader_ref);

            //// Content referenca ////
            Content_ref.URI = "#ContentId";
            Content_ref.URINode = XML_Doc.SelectNodes("//b2g:Content", ns).get_Node(0);
            Content_ref.DigestMethod = 3;

            TElXMLC14NTransform ed_contenttransform = new TElXMLC14NTransform();
            ed_contenttransform.CanonicalizationMethod = 3;

            Content_ref.TransformChain.Add(ed_contenttransform);

            XMLRef_list.Add(Content_ref);
            
            
            // These assignments override the earlier KeyInfo settings, so the KeyInfo that is
            // finally written has IncludeKeyValue set to false.
            keyinfo.IncludeKeyValue = false;
            keyinfo.IncludeDataParams = 8;
            keyinfo.Certificate = signingcert;


            xsigner.KeyData = keyinfo;

            //ovo doda references... referanca na rubriku 1 i 2;

            xsigner.UpdateReferencesDigest();

            ////// SIGNED PROPERTIES  referenca ////
            SigP_ref.RefType = "http://uri.etsi.org/01903#SignedProperties";
            // This URI must match the SignedProperties ID assigned below.
            SigP_ref.URI = "#SignedPropertiesId";

            SigP_ref.DigestMethod = 3;
            TElXMLC14NTransform ed_sigproptransform = new TElXMLC14NTransform();
            ed_sigproptransform.CanonicalizationMethod = 3;

            SigP_ref.TransformChain.Add(ed_sigproptransform);


            xadessigner.QualifyingProperties.SignedProperties.ID = "SignedPropertiesId";
            xadessigner.QualifyingProperties.XAdESPrefix = "xades";
            // The target must match the Signature ID assigned after GenerateSignature; if one is
            // changed, the other has to change with it.
            xadessigner.QualifyingProperties.Target = "#SignatureId";
            
            //samo generira Signature, ali ne i SignatureValue
            xsigner.GenerateSignature();

            xsigner.Signature.ID = "SignatureId";

            // These settings act on the Signature that GenerateSignature produced, so they must
            // come after that call.
            xsigner.Signature.SignedInfo.SigPropRef.DigestMethod = 3;
            TElXMLC14NTransform SigPropRef_transform = new TElXMLC14NTransform();
            SigPropRef_transform.CanonicalizationMethod = 3;
            xsigner.Signature.SignedInfo.SigPropRef.TransformChain.Add(SigPropRef_transform);


            xsigner.Signature.SignatureValue.ID = "SignatureValueId";

            //ovdje svaki put "lovi" dokument root element iz XML_Doc i namjesta u xsigner.Save(ref XMLNode);
            TElXMLDOMNode XMLNode = XML_Doc.DocumentElement;
            // The signature is saved under the document's root element. That is what makes it
            // enveloped, and it is why XML_Doc itself comes back modified.
            xsigner.Save(ref XMLNode);

            return XML_Doc;
        }
    }
}
