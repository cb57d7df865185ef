/*
 * Signs and checks SAML XML elements as the XML-signature kind of security handler. Protect wraps
 * one element in an enveloped XML signature with a single reference to it, and can move the new
 * Signature element to just after the saml:Issuer child. Unprotect finds the signature in an
 * incoming tree and checks it with either the configured certificate or the X509 data the message
 * carries, then can also check the references and the certificate. Both paths use the certificate,
 * storage and method codes set through the properties. Three events let a caller adjust or swap
 * the signer, verifier or validator before use; this class does not free an object a handler swaps
 * in.
 */
using System;
using SBX509;
using System.Collections.Generic;
using System.Linq;
using SBCertValidator;
using SBCustomCertStorage;
using SBXMLCore;
using SBXMLSec;
using SBXMLSig;
using SBXMLTransform;

namespace SBXMLSAMLCore
{
	public class TElSAMLSignatureHandler : TElSAMLSecurityHandler
	{
		/// <summary>
		/// Certificate and storage are put into the signature's X509 key info when signing; when
		/// verifying, a set certificate replaces any key the message carries.
		/// </summary>
		protected TElCustomCertStorage FCertStorage;
		protected TElX509Certificate FCertificate;
		/// <summary>
		/// Cleared at the start of each Unprotect call and set only to the message of an exception
		/// caught there.
		/// </summary>
		protected String FVerificationResult;
		protected Boolean FValidateCertificate;
		protected Boolean FValidateReferences;
		
		/// <summary>
		/// When true, Protect moves the signature to just after a SAML 2.0 Issuer child, if Elem
		/// has one.
		/// </summary>
		protected Boolean FSignatureAfterIssuer;

		/// <summary>
		/// The three codes are passed unchanged to the signer and the reference; the
		/// canonicalization code also picks the reference's canonicalization transform.
		/// </summary>
		protected Int16 FCanonicalizationMethod;
		protected Int16 FSignatureMethod;
		protected Int16 FDigestMethod;
		
		/// <summary>
		/// Each handler gets the object by ref and may swap it; a swapped-in object is used from
		/// then on and is never freed by this class.
		/// </summary>
		protected TSBSAMLCertValidatorPreparedEvent FOnValidatorPrepared;
		protected TSBSAMLXMLSignerPreparedEvent FOnXMLSignerPrepared;
		protected TSBSAMLXMLVerifierPreparedEvent FOnXMLVerifierPrepared;
		
		/// <summary>
		/// Defaults: references are checked, the certificate is not validated unless the key comes
		/// from the message, and the signature is placed after Issuer.
		/// </summary>
		public TElSAMLSignatureHandler() : base()
		{
			FValidateCertificate = false;
			FValidateReferences = true;
			FCanonicalizationMethod = 3;
			FSignatureAfterIssuer = true;
			FSignatureMethod = 2;
			FDigestMethod = 1;
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Passes the reference as an object to the shared FreeAndNil routine and writes back, cast
		/// to T, whatever that routine leaves in it.
		/// </summary>
		private static void FreeAndNil<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			Obj = (T)Temp;
		}

		/// <summary>
		/// Signs Elem in place and returns the node that Signer.Save wrote into, cast to an
		/// element, or null if it is not one.
		/// </summary>
		public override TElXMLDOMElement Protect(TElXMLDOMDocument Document, TElXMLDOMElement Elem)
		{
		  TElXMLReferenceList Refs;
		  TElXMLReference Ref;
		  TElXMLKeyInfoX509Data KeyInfo;
			TElXMLDOMNode Result;
		  String ElemId;
		  SBXMLSig.TElXMLSigner Signer, NewSigner;
			Boolean IsSignerFreeNeeded = true;
			
			Signer = new TElXMLSigner();
			try
			{
				Signer.CanonicalizationMethod = FCanonicalizationMethod;
				Signer.SignatureMethod = FSignatureMethod;
				
				Refs = new TElXMLReferenceList();
				try
				{
					Ref = new TElXMLReference();
					// The enveloped-signature transform comes first, so the signature being added
					// inside Elem is left out of the digest before canonicalization.
					Ref.TransformChain.Add(new TElXMLEnvelopedSignatureTransform());
					Ref.TransformChain.AddCanonicalizationTransform(FCanonicalizationMethod);
					Ref.URINode = Elem;
					Ref.DigestMethod = FDigestMethod;

					// Picks the reference URI: an existing id becomes "#id"; a root element whose
					// parent is the document gets "" for the whole document; any other element
					// gets a new ID attribute.
					ElemId = SBXMLUtils.__Global.GetElementId(Elem);
					if (ElemId != null && ElemId.Length > 0)
						Ref.URI = "#" + ElemId;
					else if (Elem.ParentNode is TElXMLDOMDocument)
						Ref.URI = "";
					else
					{
						// Example: if the generator returns 12345, Elem gets ID="id-12345" and the
						// reference URI is "#id-12345".
						Elem.set_AttribStrings("ID", "id-" + SBStrUtils.__Global.IntToStr(SBRandom.__Global.SBRndGenerate(Int32.MaxValue)));
						Ref.URI = "#" + Elem.get_AttribStrings("ID");
					}
					SBUtils.__Global.ReleaseString(ref ElemId);

					Refs.Add(Ref);

					Signer.References = Refs;
					
					KeyInfo = new TElXMLKeyInfoX509Data(false);
					try
					{
						KeyInfo.IncludeDataParams = 8;
						KeyInfo.IncludeKeyValue = false;
						KeyInfo.CertStorage = FCertStorage;
						KeyInfo.Certificate = FCertificate;
						Signer.KeyData = KeyInfo;

						// A handler that swaps the signer has the original freed at once; the
						// replacement is used as is, without the references and key info set above
						// being copied to it.
						NewSigner = Signer;
						if (FOnXMLSignerPrepared != null)
						{
							FOnXMLSignerPrepared(this, ref NewSigner);
							if (NewSigner != Signer)
							{
								FreeAndNil(ref Signer);
								Signer = NewSigner;
								IsSignerFreeNeeded = false;
							}
						}

						Result = Elem;
						// Save writes the signature that Sign builds over the digests taken here
						Signer.UpdateReferencesDigest();
						if (FLicensed) Signer.SignLicensed(); else Signer.Sign();
						Signer.Save(ref Result);
						// The signature is cloned in just after Issuer and the original Save wrote
						// is then removed, so Elem ends with one Signature.
						if (FSignatureAfterIssuer)
						{
							var issuer = SBXMLUtils.__Global.FindChildElement(Elem, "Issuer", "urn:oasis:names:tc:SAML:2.0:assertion", "saml");
							if (issuer != null)
							{
								Elem.InsertBefore(Signer.Signature.XMLElement.CloneNode(true), issuer.NextSibling);
								Elem.RemoveChild(Signer.Signature.XMLElement);
							}
						}
					}
					finally
					{
						// KeyData is cleared once the key info is freed, so the signer holds no
						// reference to the freed object.
						FreeAndNil(ref KeyInfo);
						Signer.KeyData = null;
					}
				}
				finally
				{
					FreeAndNil(ref Refs);
				}

			}
			finally
			{
				// Only a signer made here is freed; a handler's replacement is left to its owner.
				if (IsSignerFreeNeeded)
					FreeAndNil(ref Signer);
			}

			return Result as TElXMLDOMElement;
		}
		
		/// <summary>
		/// Returns true only if every check that applies passes; any exception becomes false, with
		/// its message in VerificationResult.
		/// </summary>
		public override Boolean Unprotect(TElXMLDOMDocument Document, TElXMLDOMElement Input, out TElXMLDOMElement Output)
		{
		  TElXMLVerifier Verifier, NewVerifier;
		  TElXMLKeyInfoX509Data KeyInfo;
		  TSBCertificateValidity CertValidity = default(TSBCertificateValidity);
			TElX509Certificate CheckedCert;
			TElCustomCertStorage CheckedCertStorage;
			Int32 UntrustedReason = 0;
			
			Boolean Result;
			Boolean IsVerifierFreeNeeded, IsValidatorFreeNeeded, KeyFromMessage;

		  FVerificationResult = SBStrUtils.__Global.EmptyString;
			TElXMLDOMNode SignedNode, CurrentNode;

			SignedNode = Input;
			Output = null;
			IsVerifierFreeNeeded = true;
			IsValidatorFreeNeeded = true;
			Verifier = new TElXMLVerifier();
			try
			{
				IsVerifierFreeNeeded = true;
				NewVerifier = Verifier;
				// This first event call happens for every message; when a Certificate is set, the
				// handler is called a second time below.
				if (FOnXMLVerifierPrepared != null)
				{
					FOnXMLVerifierPrepared(this, ref NewVerifier);
					if (NewVerifier != Verifier)
					{
						FreeAndNil(ref Verifier);
						Verifier = NewVerifier;
						IsVerifierFreeNeeded = false;
					}
				}
				try
				{
					// Climbs from Input until it reaches a Signature or AuthSignature element, a
					// non-element, or a node with no parent. Example: from an assertion in a
					// document the climb ends at the document, so SignedNode stays Input.
					CurrentNode = SignedNode;
					while ((CurrentNode is TElXMLDOMElement) && ((CurrentNode as TElXMLDOMElement).LocalName != "Signature") &&
						((CurrentNode as TElXMLDOMElement).LocalName != "AuthSignature") && (CurrentNode.ParentNode != null))
						CurrentNode = CurrentNode.ParentNode;

					if (!(CurrentNode is TElXMLDOMDocument)) SignedNode = CurrentNode;
					if (SignedNode is TElXMLDOMDocument)
					{
						CurrentNode = (SignedNode as TElXMLDOMDocument).DocumentElement;
					}
					else
					{
						CurrentNode = SignedNode;
					}

					// Fails without loading anything unless the node is a Signature or
					// AuthSignature element or FindElementByName finds an XML-DSig Signature
					// element from it.
					if (!(CurrentNode is TElXMLDOMElement) || (((CurrentNode as TElXMLDOMElement).LocalName != "Signature") &&
						((CurrentNode as TElXMLDOMElement).LocalName != "AuthSignature") && 
						(SBXMLUtils.__Global.FindElementByName(CurrentNode as TElXMLDOMElement, "Signature", "http://www.w3.org/2000/09/xmldsig#") == null)))
					{
						Result = false;
					}
					else
					{
						Verifier.Load(CurrentNode as TElXMLDOMElement);
						// With no certificate or key given, the key is the one the message carries: it is
						// taken from the message's X509Data only, and that certificate is validated below
						KeyFromMessage = (FCertificate == null) && (Verifier.KeyData == null) && (Verifier.HMACKey == null);
						// Each "as" cast yields null for key info entries that are not X509 data,
						// so the loop stops on the first X509Data entry or runs out.
						for (int i = 0; KeyFromMessage && (Verifier.KeyData == null) && (i < Verifier.Signature.KeyInfo.Count); i++)
							Verifier.KeyData = Verifier.Signature.KeyInfo[i] as TElXMLKeyInfoX509Data;
						if (FCertificate == null)
						{
							Result = FLicensed ? Verifier.ValidateSignatureLicensed() : Verifier.ValidateSignature();
							if (!Result || (KeyFromMessage && (Verifier.KeyData == null))) return false;
						}
						else
						{
							// A temporary key info holding the configured certificate overrides
							// any key the message or the first handler supplied.
							KeyInfo = new TElXMLKeyInfoX509Data(false);
							try
							{
								KeyInfo.Certificate = FCertificate;
								KeyInfo.CertStorage = FCertStorage;
								Verifier.KeyData = KeyInfo;

								IsVerifierFreeNeeded = true;
								NewVerifier = Verifier;
								if (FOnXMLVerifierPrepared != null)
								{
									FOnXMLVerifierPrepared(this, ref NewVerifier);
									if (NewVerifier != Verifier)
									{
										FreeAndNil(ref Verifier);
										Verifier = NewVerifier;
										IsVerifierFreeNeeded = false;
									}
								}
								
								Result = FLicensed ? Verifier.ValidateSignatureLicensed() : Verifier.ValidateSignature();
								// Returning from inside the try still runs every finally, so the
								// key info and verifier are freed.
								if (!Result) return Result;
							}
							finally
							{
								// After this, Verifier.KeyData is null, so the certificate check
								// below takes the configured certificate, not message data.
								FreeAndNil(ref KeyInfo);
								Verifier.KeyData = null;
							}
						}
						if (FValidateReferences)
						{
							Result = FLicensed ? Verifier.ValidateReferencesLicensed() : Verifier.ValidateReferences();
							if (!Result) return Result;
						}
						// Runs when validation is asked for or the key came from the message, and
						// only if a certificate is known, either configured or taken from the
						// message's X509Data.
						if ((FValidateCertificate || KeyFromMessage) && ((FCertificate != null) || ((Verifier.KeyData != null) && (Verifier.KeyData is TElXMLKeyInfoX509Data))))
						{
							TElX509CertificateValidator Validator = new TElX509CertificateValidator();
							try
							{
								CheckedCert = (FCertificate != null) ? FCertificate : (Verifier.KeyData as TElXMLKeyInfoX509Data).Certificate;
								CheckedCertStorage = (FCertificate != null) ? FCertStorage : (Verifier.KeyData as TElXMLKeyInfoX509Data).CertStorage;
								IsValidatorFreeNeeded = true;
								TElX509CertificateValidator NewValidator = Validator;
								if (FOnValidatorPrepared != null)
								{
									FOnValidatorPrepared(this, ref NewValidator, CheckedCert);
									if (NewValidator != Validator)
									{
										FreeAndNil(ref Validator);
										Validator = NewValidator;
										IsValidatorFreeNeeded = false;
									}
								}
								// The chain is checked as of the current UTC time; UntrustedReason
								// is filled in but not read here.
								Validator.Validate(CheckedCert, CheckedCertStorage, false, 
									SBUtils.__Global.UTCNow(), ref CertValidity, ref UntrustedReason);
								// Result was true to reach this point, so it is replaced by the
								// certificate outcome: only cvOk counts as valid.
								Result = CertValidity == TSBCertificateValidity.cvOk;
							}
							finally
							{
								if (IsValidatorFreeNeeded)
									FreeAndNil(ref Validator);
							}
						}
					}
				}
				catch (Exception E)
				{
					// Exceptions from loading, verifying or validating are turned into a false
					// result instead of leaving the method.
					FVerificationResult = E.Message;
					Result = false;
				}
			}
			finally
			{
				if (IsVerifierFreeNeeded)
					FreeAndNil(ref Verifier);
			}

			return Result;
		}

		/// <summary>
		/// This is an optional certificate storage applicable to message signing operations.
		/// </summary>
		public TElCustomCertStorage CertStorage { get { return FCertStorage; } set { FCertStorage = value; } }
		/// <summary>
		/// This is an optional certificate applicable to message signing operations.
		/// </summary>
		public TElX509Certificate Certificate { get { return FCertificate; } set { FCertificate = value; } }
		/// <summary>
		/// Contains the verification result, if any.
		/// </summary>
		public String VerificationResult { get { return FVerificationResult; } }
		/// <summary>
		/// If this property is set to TRUE and the certificate the incoming signed message is checked
		/// with is not trustworthy, the message will not be accepted as valid. With no Certificate set,
		/// the certificate the message carries is always validated.
		/// </summary>
		public Boolean ValidateCertificate { get { return FValidateCertificate; } set { FValidateCertificate = value; } }
		/// <summary>
		/// If this property is set to TRUE and the references from incoming signed message do not
		/// compute properly, the message will not be accepted as valid.
		/// </summary>
		public Boolean ValidateReferences { get { return FValidateReferences; } set { FValidateReferences = value; } }

		/// <summary>
		/// Only Protect reads this and the two codes below; Unprotect takes its methods from the
		/// loaded signature.
		/// </summary>
		public Int16 CanonicalizationMethod { get { return FCanonicalizationMethod; } set { FCanonicalizationMethod = value; } }
		/// <summary>
		/// Read only by Protect, after the signature has been saved.
		/// </summary>
		public Boolean SignatureAfterIssuer { get { return FSignatureAfterIssuer; } set { FSignatureAfterIssuer = value; } }

		public Int16 SignatureMethod { get { return FSignatureMethod; } set { FSignatureMethod = value; } }

		public Int16 DigestMethod { get { return FDigestMethod; } set { FDigestMethod = value; } }

		/// <summary>
		/// This event is fired after the XML signature verifier has been created and configured to verify
		/// an incoming XML/SAML element but before the signature is verified. This event may be helpful when 
		/// overriding the verification process, such as using a secret key instead of a certificate.
		/// </summary>
		public event TSBSAMLXMLVerifierPreparedEvent OnVerifierPrepared { 
			add
			{
				// Handlers are combined into one multicast delegate; with a ref parameter each
				// handler sees any object an earlier handler swapped in.
				FOnXMLVerifierPrepared = (TSBSAMLXMLVerifierPreparedEvent)Delegate.Combine(FOnXMLVerifierPrepared, value); 
			}
			remove
			{
				FOnXMLVerifierPrepared = (TSBSAMLXMLVerifierPreparedEvent)Delegate.Remove(FOnXMLVerifierPrepared, value);
			} 
		}
		
		/// <summary>
		/// This event is fired after the certificate validator is created and configured to validate
		/// an incoming certificate. 
		/// </summary>
		public event TSBSAMLCertValidatorPreparedEvent OnValidatorPrepared 
		{
			add
			{
				// The validator handler also gets the certificate that is about to be checked.
				FOnValidatorPrepared = (TSBSAMLCertValidatorPreparedEvent)Delegate.Combine(FOnValidatorPrepared, value); 
			}
			remove
			{
				FOnValidatorPrepared = (TSBSAMLCertValidatorPreparedEvent)Delegate.Remove(FOnValidatorPrepared, value);
			} 
		}
		
		/// <summary>
		/// See the description for OnVerifierPrepared.
		/// </summary>
		public event TSBSAMLXMLSignerPreparedEvent OnSignerPrepared
		{ 
			add
			{
				// The signer handler runs after the reference and key info are set, just before
				// digests are computed and the signature is made.
				FOnXMLSignerPrepared = (TSBSAMLXMLSignerPreparedEvent)Delegate.Combine(FOnXMLSignerPrepared, value); 
			}
			remove
			{
				FOnXMLSignerPrepared = (TSBSAMLXMLSignerPreparedEvent)Delegate.Remove(FOnXMLSignerPrepared, value);
			} 
		}
	}
}
