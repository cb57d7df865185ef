/*
 * Validates the pieces of an advanced CMS signature that go beyond the signature value. It checks
 * an archive-timestamp hash index against the message's certificates, revocation data and unsigned
 * attributes, and walks certificate chains up to a self-signed root, checking validity periods,
 * trust, issuer signatures and revocation. ValidateCertificateChain finds revocation data with
 * FindCRL and FindOCSPResponse and checks it with CheckCRL and CheckOCSPResponse.
 * CheckOCSPResponse can call ValidateCertificateChain again for the responder's own chain. The
 * walk shares FInternalCertStorage, FInternalTrustedCertStorage, RevocationRefs and
 * RevocationValues, and behaviour is switched by Options bits 4 (time checks), 8 (revocation
 * checks), 32 and 64 (trust checks).
 */
using System;
using System.Collections;
using SBUtils;
using SBX509;
using SBPKCS7;
using SBPKCS7Utils;
using SBCustomCertStorage;
using SBCRL;
using SBOCSPClient;
using SBCertValidator;
using SBCMSUtils;
using SBPKICommon;
using SBTSPCommon;

namespace SBCMS
{
	#region TElCMSSignature.Class
	public partial class TElCMSSignature : TSBDisposableBase
	{
		/// <summary>
		/// Returns true only when every certificate, revocation and attribute hash listed in the
		/// index is found among hashes computed from the message with the index's own hash
		/// algorithm; items in the message that the index does not list are ignored. Any exception,
		/// including one from Load on malformed input, is swallowed, so the result is false.
		/// TmpAttrs is a ref parameter, and the finally block frees it and copies the reset
		/// reference back to the caller.
		/// </summary>
		private bool CheckATSHashIndex(TElSignedCMSMessage Msg, TElPKCS7Signer Signer, byte[] ATSHashIndexValue, ref TElPKCS7Attributes TmpAttrs)
		{
			bool result = false;
			object tmp = null;
			try
			{
				TElATSHashIndexProcessor atsHashIndexProcessor = default(TElATSHashIndexProcessor);
				TElByteArrayList hashes = default(TElByteArrayList);
				atsHashIndexProcessor = new TElATSHashIndexProcessor();
				hashes = new TElByteArrayList();
				try
				{
					// A null index value is passed with length 0 instead of failing on Length.
					atsHashIndexProcessor.Load(ATSHashIndexValue, 0, ATSHashIndexValue != null ? ((System.Array)ATSHashIndexValue).Length : 0);
					// Each loop here sets upper to the last index, turns it into an exclusive
					// bound before the do-while, and skips the loop when the collection is empty.
					// For example, with 3 certificates upper goes 2 → 3 and i runs 0, 1, 2.
					int upper = Msg.Certificates.Count - 1;
					int i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							byte[] hash = Msg.Certificates.get_Certificates(i).GetCertificateHash(atsHashIndexProcessor.HashAlgorithm);
							hashes.Add(hash);
							i++;
						} while (i != upper);
					}
					upper = atsHashIndexProcessor.GetCertHashesCount() - 1;
					i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							// An early return still runs the finally block below, so the processor
							// and list are freed on every path.
							if (hashes.IndexOf(atsHashIndexProcessor.GetCertHash(i)) < 0)
							{
								return false;
							}
							i++;
						} while (i != upper);
					}
					// The list is reused. CRL and OCSP hashes are pooled together, so a revocation
					// hash in the index may match either kind.
					hashes.Clear();
					upper = Msg.CRLs.Count - 1;
					i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							byte[] hash = Msg.CRLs.get_CRLs(i).GetCRLHash(atsHashIndexProcessor.HashAlgorithm);
							hashes.Add(hash);
							i++;
						} while (i != upper);
					}
					upper = Msg.OCSPResponses.Count - 1;
					i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							byte[] hash = Msg.OCSPResponses.get_Responses(i).GetOCSPResponseHash(atsHashIndexProcessor.HashAlgorithm);
							hashes.Add(hash);
							i++;
						} while (i != upper);
					}
					upper = atsHashIndexProcessor.GetRevInfoHashesCount() - 1;
					i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							if (hashes.IndexOf(atsHashIndexProcessor.GetRevInfoHash(i)) < 0)
							{
								return false;
							}
							i++;
						} while (i != upper);
					}
					hashes.Clear();
					TmpAttrs = new TElPKCS7Attributes();
					try
					{
						// The attributes are hashed from a copy whose raw DER sequences are
						// rebuilt. Each raw attribute encoding is hashed whole with the index's
						// algorithm.
						Signer.UnauthenticatedAttributes.Copy(TmpAttrs);
						TmpAttrs.RecalculateRawAttributeSequences();
						upper = TmpAttrs.Count - 1;
						i = 0;
						if (i <= upper)
						{
							upper++;
							do
							{
								byte[] hash = this.CalculateHash(TmpAttrs.get_RawAttributeSequences(i), 0, TmpAttrs.get_RawAttributeSequences(i) != null ? ((System.Array)TmpAttrs.get_RawAttributeSequences(i)).Length : 0, atsHashIndexProcessor.HashAlgorithm);
								hashes.Add(hash);
								i++;
							} while (i != upper);
						}
					}
					finally
					{
						// FreeAndNil takes a ref object, so the typed variable goes through tmp
						// and is assigned back.
						tmp = TmpAttrs;
						SBUtils.__Global.FreeAndNil(ref tmp);
						TmpAttrs = (TElPKCS7Attributes)tmp;
					}
					upper = atsHashIndexProcessor.GetAttributeHashesCount() - 1;
					i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							if (hashes.IndexOf(atsHashIndexProcessor.GetAttributeHash(i)) < 0)
							{
								return false;
							}
							i++;
						} while (i != upper);
					}
					result = true;
				}
				finally
				{
					tmp = atsHashIndexProcessor;
					SBUtils.__Global.FreeAndNil(ref tmp);
					atsHashIndexProcessor = (TElATSHashIndexProcessor)tmp;
					tmp = hashes;
					SBUtils.__Global.FreeAndNil(ref tmp);
					hashes = (TElByteArrayList)tmp;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// If the value starts with tag 4 and its single length byte equals the remaining byte
		/// count, returns only the content; otherwise returns an unchanged copy. For example, {04
		/// 03 AA BB CC} gives {AA BB CC}, while {04 05 AA} is copied as is.
		/// </summary>
		private byte[] StripOctetStringHeader(byte[] Value)
		{
			byte[] result = default(byte[]);
			int hashLen = 0;
			if ((Value != null ? ((System.Array)Value).Length : 0) >= 2 && Value[0] == 4)
			{
				hashLen = Value[1];
				if (hashLen == (Value != null ? ((System.Array)Value).Length : 0) - 2)
				{
					result = SBUtils.__Global.CloneArray(Value, 2, (Value != null ? ((System.Array)Value).Length : 0) - 2);
				}
				else
				{
					result = SBUtils.__Global.CloneArray(Value);
				}
			}
			else
			{
				result = SBUtils.__Global.CloneArray(Value);
			}
			return result;
		}

		/// <summary>
		/// Lets the event handler overwrite Valid through the ref argument; without a handler Valid
		/// keeps the caller's value.
		/// </summary>
		private void DoItemValidated(TSBCMSItemType ItemType, object Item, ref bool Valid, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			if (ItemValidatedHandler != null)
			{
				ItemValidatedHandler.Invoke(this, ItemType, Item, ref Valid);
			}
		}

		/// <summary>
		/// Returns the first CRL in RevocationValues that matches ID. Only when none matches is the
		/// handler asked, and its answer is dropped unless it also matches ID. Returns null when
		/// nothing matches.
		/// </summary>
		private TElCertificateRevocationList FindCRL(TElCMSCRLValidatedID ID, TElX509Certificate CheckedCert, TSBCMSCRLNeededEvent CRLNeededHandler)
		{
			int i = 0;
			TElCertificateRevocationList result = null;
			int upper = this.RevocationValues.CRLCount - 1;
			i = 0;
			if (i <= upper)
			{
				upper++;
				do
				{
					if (ID.CRLMatches(this.RevocationValues[i]))
					{
						result = this.RevocationValues[i];
						break;
					}
					i++;
				} while (i != upper);
			}
			if (result != null ? false : CRLNeededHandler != null)
			{
				CRLNeededHandler.Invoke(this, ID, CheckedCert, ref result);
				if (result != null && !ID.CRLMatches(result))
				{
					result = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Same search as FindCRL, over the stored OCSP responses: stored responses are tried
		/// first, then the handler, whose response must also match ID or it is dropped.
		/// </summary>
		private TElOCSPResponse FindOCSPResponse(TElCMSOCSPResponsesID ID, TElX509Certificate CheckedCert, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler)
		{
			int i = 0;
			TElOCSPResponse result = null;
			int upper = this.RevocationValues.OCSPResponseCount - 1;
			i = 0;
			if (i <= upper)
			{
				upper++;
				do
				{
					if (ID.OCSPResponseMatches(this.RevocationValues.get_OCSPResponses(i)))
					{
						result = this.RevocationValues.get_OCSPResponses(i);
						break;
					}
					i++;
				} while (i != upper);
			}
			if (result != null ? false : OCSPResponseNeededHandler != null)
			{
				OCSPResponseNeededHandler.Invoke(this, ID, CheckedCert, ref result);
				if (result != null && !ID.OCSPResponseMatches(result))
				{
					result = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Walks from EndEntityCert up through issuers until a self-signed certificate is reached,
		/// returning the first failure found or casvValid. With CmsSignatureChain true, revocation
		/// ref i belongs to the i-th certificate of the chain, and the check time comes from the
		/// timestamps and signing time. When false (an OCSP responder chain), all certificates use
		/// revocation ref RevRefIndex and TimeToCheck. bVal marks that the loop ended early, so the
		/// self-signed root is not checked afterwards.
		/// </summary>
		private TSBCMSAdvancedSignatureValidity ValidateCertificateChain(TElX509Certificate EndEntityCert, bool CmsSignatureChain, int RevRefIndex, DateTime TimeToCheck, TElX509CertificateValidator Validator, short Options, TElX509Certificate Cert, TSBCMSCertificateTrustedEvent CertTrustHandler, TSBCMSCertificateNeededEvent CertNeededHandler, TSBCMSCRLNeededEvent CRLNeededHandler, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			TElX509Certificate curCert = default(TElX509Certificate);
			TElX509Certificate issuerCert = default(TElX509Certificate);
			int certIndex = 0;
			int i = 0;
			int j = 0;
			int upper = 0;
			TElCertificateLookup certLookup = default(TElCertificateLookup);
			bool bVal = false;
			bool trusted = false;
			TElCertificateRevocationList crl = null;
			TElOCSPResponse response = null;
			bool revoked = false;
			bool found = false;
			DateTime effTimeToCheck = default(DateTime);
			DateTime actTimeToCheck = default(DateTime);
			bool certValid = false;
			ArrayList refs = default(ArrayList);
			object tmp = null;
			TSBCMSAdvancedSignatureValidity result = default(TSBCMSAdvancedSignatureValidity);
			if (Validator != null)
			{
				// With a validator, only EndEntityCert and Validator are used, and all other
				// parameters are ignored.
				result = this.ValidateWithValidator(EndEntityCert, Validator);
			}
			else
			{
				result = TSBCMSAdvancedSignatureValidity.casvValid;
				bVal = false;
				curCert = EndEntityCert;
				int startIndex;
				if (CmsSignatureChain)
				{
					// The fixed date is only the starting value of a minimum. If there are no
					// timestamps and bit 32 is set, it stays as the check time.
					effTimeToCheck = DateTime.FromOADate(182623);
					upper = this.TimestampCount - 1;
					i = 0;
					if (i <= upper)
					{
						upper++;
						do
						{
							if (((TElTSPInfo)this.get_Timestamps(i).FInfo).Time < effTimeToCheck)
							{
								effTimeToCheck = ((TElTSPInfo)this.get_Timestamps(i).FInfo).Time;
							}
							i++;
						} while (i != upper);
					}
					// Unless bit 32 is set, an earlier signing time also lowers the check time.
					if ((32 & Options) == 0 && this.SigningTime < effTimeToCheck)
					{
						effTimeToCheck = this.SigningTime;
					}
					actTimeToCheck = effTimeToCheck;
					startIndex = 0;
				}
				else
				{
					startIndex = RevRefIndex;
					actTimeToCheck = TimeToCheck;
				}
				refs = new ArrayList();
				try
				{
					// A chain whose end-entity certificate is already self-signed skips the loop
					// and goes straight to the root check after it.
					while (!(curCert.SelfSigned))
					{
						// refs holds every certificate visited so far; meeting one again means the
						// issuer links form a cycle, reported as casvFailure.
						if (refs.IndexOf(curCert) >= 0)
						{
							result = TSBCMSAdvancedSignatureValidity.casvFailure;
							bVal = true;
							break;
						}
						refs.Add(curCert);
						if ((4 & Options) == 4)
						{
							// Both bounds are inclusive: a check time equal to ValidFrom or
							// ValidTo passes.
							if (!(actTimeToCheck < curCert.ValidFrom) ? actTimeToCheck > curCert.ValidTo : true)
							{
								result = TSBCMSAdvancedSignatureValidity.casvCertificateExpired;
								bVal = true;
								break;
							}
						}
						if ((64 & Options) == 64)
						{
							trusted = false;
							if (FInternalTrustedCertStorage != null ? FInternalTrustedCertStorage.IndexOf(curCert) >= 0 : false)
							{
								trusted = true;
							}
							else if (CertTrustHandler != null)
							{
								CertTrustHandler.Invoke(this, curCert, ref trusted);
							}
							// A trusted intermediate ends the walk with result still casvValid,
							// and bVal skips the root check.
							if (trusted)
							{
								bVal = true;
								break;
							}
						}
						// The issuer is taken from the internal storage first. Only if it is
						// absent is the handler asked, with a lookup by issuer name, plus the
						// authority key identifier when bit 1 of Included is set.
						certIndex = FInternalCertStorage.GetIssuerCertificate(curCert);
						if (certIndex < 0)
						{
							issuerCert = null;
							if (CertNeededHandler != null)
							{
								certLookup = new TElCertificateLookup(null);
								try
								{
									certLookup.Options = 2;
									certLookup.Criteria = 2;
									certLookup.SubjectRDN.Assign(curCert.IssuerRDN);
									if ((1 & curCert.Extensions.Included) == 1)
									{
										certLookup.Criteria = certLookup.Criteria + 128;
										certLookup.SubjectKeyIdentifier = curCert.Extensions.AuthorityKeyIdentifier.KeyIdentifier;
									}
									CertNeededHandler.Invoke(this, certLookup, ref issuerCert);
								}
								finally
								{
									tmp = certLookup;
									SBUtils.__Global.FreeAndNil(ref tmp);
									certLookup = (TElCertificateLookup)tmp;
								}
							}
						}
						else
						{
							issuerCert = FInternalCertStorage.get_Certificates(certIndex);
						}
						if (issuerCert != null)
						{
							// The issuer's signature over the certificate is checked, and the item
							// handler may override the outcome.
							certValid = curCert.ValidateWithCA(issuerCert);
							this.DoItemValidated(TSBCMSItemType.citCertificate, curCert, ref certValid, ItemValidatedHandler);
							if (!certValid)
							{
								result = TSBCMSAdvancedSignatureValidity.casvCertificateCorrupted;
								bVal = true;
								break;
							}
							if ((8 & Options) == 8)
							{
								found = false;
								revoked = false;
								// If the chain is longer than the number of revocation refs, found
								// stays false and the result is casvRevInfoNotFound. Sources are
								// tried in order: referenced CRLs, the CRL handler with a null ID,
								// referenced OCSP responses, then the OCSP handler with a null ID.
								// The search stops once revocation data is found or the
								// certificate is revoked.
								if (startIndex < this.RevocationRefs.RefCount)
								{
									upper = this.RevocationRefs[startIndex].CRLIDCount - 1;
									j = 0;
									if (j <= upper)
									{
										upper++;
										do
										{
											crl = this.FindCRL(this.RevocationRefs[startIndex][j], curCert, CRLNeededHandler);
											if (crl != null)
											{
												// actTimeToCheck is passed by ref; CheckCRL moves it
												// to the CRL's ThisUpdate, which then applies to the
												// remaining sources and to every certificate higher
												// in the chain.
												found = this.CheckCRL(curCert, issuerCert, crl, ref actTimeToCheck, ref revoked, Options, ItemValidatedHandler);
											}
											if ((!revoked ? found : true))
											{
												break;
											}
											j++;
										} while (j != upper);
									}
									if ((!found && !revoked) ? CRLNeededHandler != null : false)
									{
										crl = null;
										CRLNeededHandler.Invoke(this, null, curCert, ref crl);
										if (crl != null ? this.CheckCRL(curCert, issuerCert, crl, ref actTimeToCheck, ref revoked, Options, ItemValidatedHandler) : false)
										{
											found = true;
										}
									}
									if ((!found && !revoked))
									{
										upper = this.RevocationRefs[startIndex].OCSPIDCount - 1;
										j = 0;
										if (j <= upper)
										{
											upper++;
											do
											{
												response = this.FindOCSPResponse(this.RevocationRefs[startIndex].get_OCSPIDs(j), curCert, OCSPResponseNeededHandler);
												if (response != null)
												{
													found = this.CheckOCSPResponse(curCert, issuerCert, response, startIndex, ref actTimeToCheck, ref revoked, CertNeededHandler, Options, ItemValidatedHandler, Validator, Cert, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler);
												}
												if ((!found ? revoked : true))
												{
													break;
												}
												j++;
											} while (j != upper);
										}
										if ((!found && !revoked) ? OCSPResponseNeededHandler != null : false)
										{
											response = null;
											OCSPResponseNeededHandler.Invoke(this, null, curCert, ref response);
											if (response != null ? this.CheckOCSPResponse(curCert, issuerCert, response, startIndex, ref actTimeToCheck, ref revoked, CertNeededHandler, Options, ItemValidatedHandler, Validator, Cert, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler) : false)
											{
												found = true;
											}
										}
									}
								}
								if ((!found && !revoked))
								{
									result = TSBCMSAdvancedSignatureValidity.casvRevInfoNotFound;
									bVal = true;
									break;
								}
								// OCSP can report found and revoked together, and revoked then
								// wins here.
								if (revoked)
								{
									result = TSBCMSAdvancedSignatureValidity.casvCertificateRevoked;
									bVal = true;
									break;
								}
							}
							curCert = issuerCert;
							if (CmsSignatureChain)
							{
								// Responder chains keep the same revocation ref for every
								// certificate.
								startIndex++;
							}
						}
						else
						{
							result = TSBCMSAdvancedSignatureValidity.casvIncompleteChain;
							bVal = true;
							break;
						}
					}
				}
				finally
				{
					tmp = refs;
					SBUtils.__Global.FreeAndNil(ref tmp);
					refs = (ArrayList)tmp;
				}
				// Reached with bVal false only when the loop stopped at a self-signed certificate.
				// Its self-signature is checked first. Trust is then required only under bit 64;
				// otherwise the root counts as trusted.
				if ((!bVal && curCert != null) ? curCert.SelfSigned : false)
				{
					certValid = curCert.Validate();
					this.DoItemValidated(TSBCMSItemType.citCertificate, curCert, ref certValid, ItemValidatedHandler);
					if (certValid)
					{
						if ((64 & Options) == 64)
						{
							trusted = false;
							if (FInternalTrustedCertStorage != null ? FInternalTrustedCertStorage.IndexOf(curCert) >= 0 : false)
							{
								trusted = true;
							}
							else if (CertTrustHandler != null)
							{
								CertTrustHandler.Invoke(this, curCert, ref trusted);
							}
						}
						else
							trusted = true;
						if (trusted)
						{
							result = TSBCMSAdvancedSignatureValidity.casvValid;
						}
						else
						{
							result = TSBCMSAdvancedSignatureValidity.casvUntrustedCA;
						}
					}
					else
					{
						result = TSBCMSAdvancedSignatureValidity.casvCertificateCorrupted;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Checks CheckedCert against one CRL. Returns true only when the CRL is valid, does not
		/// list the certificate, and was issued after TimeToCheck (or bit 4 is clear). For example,
		/// with TimeToCheck 10:00 and ThisUpdate 12:00, an unlisted certificate gives true and
		/// TimeToCheck becomes 12:00. With ThisUpdate 09:00 and bit 4 set, the result is false and
		/// the time is unchanged. A listed certificate returns false, sets Revoked when its
		/// revocation date is not after TimeToCheck, and moves TimeToCheck to ThisUpdate.
		/// </summary>
		private bool CheckCRL(TElX509Certificate CheckedCert, TElX509Certificate IssuerCert, TElAbstractCRL Crl, ref DateTime TimeToCheck, ref bool Revoked, short Options, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			bool result = false;
			bool valid = false;
			TElRevocationItem item = default(TElRevocationItem);
			object tmp = null;
			result = false;
			Revoked = false;
			// Validate reports success as 0. Under bit 4, the CRL must also be issued strictly
			// inside the issuer's validity period.
			valid = Crl.Validate(IssuerCert) == 0;
			if (valid && (4 & Options) == 4)
			{
				valid = Crl.ThisUpdate > IssuerCert.ValidFrom && Crl.ThisUpdate < IssuerCert.ValidTo;
			}
			this.DoItemValidated(TSBCMSItemType.citCRL, Crl, ref valid, ItemValidatedHandler);
			if (valid)
			{
				item = Crl.GetCertItem(CheckedCert);
				if ((Crl.ThisUpdate > TimeToCheck || (4 & Options) == 0) && item == null)
				{
					result = true;
					TimeToCheck = Crl.ThisUpdate;
				}
				else if (item != null)
				{
					Revoked = item.RevocationDate <= TimeToCheck;
					TimeToCheck = Crl.ThisUpdate;
					// The revocation item is freed here after its date is read.
					tmp = item;
					SBUtils.__Global.FreeAndNil(ref tmp);
					item = (TElRevocationItem)tmp;
				}
			}
			return result;
		}

		/// <summary>
		/// Checks CheckedCert against one OCSP response. Returns true when the response is valid,
		/// holds an acceptable status for the certificate and issuer pair, and its responder is the
		/// issuer or has a chain that validates. Revoked is set when the status is 1 and
		/// RevocationTime is not after TimeToCheck. Unlike CheckCRL, TimeToCheck is never moved
		/// here.
		/// </summary>
		private bool CheckOCSPResponse(TElX509Certificate CheckedCert, TElX509Certificate IssuerCert, TElOCSPResponse Ocsp, int RevRefIndex, ref DateTime TimeToCheck, ref bool Revoked, TSBCMSCertificateNeededEvent CertNeededHandler, short Options, TSBCMSItemValidatedEvent ItemValidatedHandler, TElX509CertificateValidator Validator, TElX509Certificate Cert, TSBCMSCertificateTrustedEvent CertTrustHandler, TSBCMSCRLNeededEvent CRLNeededHandler, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler)
		{
			TSBCMSCertificateNeededEvent CertNeededHandlerCopy = default(TSBCMSCertificateNeededEvent);
			int index = 0;
			TElOCSPSingleResponse resp = default(TElOCSPSingleResponse);
			TElCertificateLookup certLookup = default(TElCertificateLookup);
			TElX509Certificate responderCert = default(TElX509Certificate);
			byte[] hash1 = SBUtils.__Global.EmptyArray();
			byte[] hash2 = SBUtils.__Global.EmptyArray();
			object tmp = null;
			bool valid = false;
			bool result = false;
			Revoked = false;
			// The response's own certificate handler is swapped for the caller's only while
			// Validate runs; the finally block restores it even when an exception is thrown.
			CertNeededHandlerCopy = Ocsp.OnCertificateNeeded;
			try
			{
				Ocsp.OnCertificateNeeded = CertNeededHandler;
				valid = Ocsp.Validate() == 0;
				if (valid && (4 & Options) == 4)
				{
					valid = Ocsp.ProducedAt > IssuerCert.ValidFrom && Ocsp.ProducedAt < IssuerCert.ValidTo;
				}
				this.DoItemValidated(TSBCMSItemType.citOCSPResponse, Ocsp, ref valid, ItemValidatedHandler);
				if (valid)
				{
					index = Ocsp.FindResponse(CheckedCert, IssuerCert);
					if (index >= 0)
					{
						resp = Ocsp.get_Responses(index);
						// Status 0 is accepted when TimeToCheck lies strictly between ThisUpdate
						// and a non-zero NextUpdate, when TimeToCheck is not after ThisUpdate, or
						// when bit 4 is clear. Status 1 always goes on to the responder check. Any
						// other status returns false.
						if ((resp.CertStatus == 0 && ((TimeToCheck > resp.ThisUpdate && resp.NextUpdate != DateTime.FromOADate(0) && TimeToCheck < resp.NextUpdate) || TimeToCheck <= resp.ThisUpdate || (4 & Options) == 0)) || resp.CertStatus == 1)
						{
							certLookup = new TElCertificateLookup(null);
							try
							{
								certLookup.Criteria = 0;
								certLookup.Options = 2;
								// Criteria starts at 0, and each part of the responder ID that is
								// present (key hash, name) adds its own criterion. The algorithm
								// value is the one GetRSASignatureAlgOID maps to the SHA-1 OID.
								if ((Ocsp.ResponderID.SHA1KeyHash != null ? ((System.Array)Ocsp.ResponderID.SHA1KeyHash).Length : 0) > 0)
								{
									certLookup.Criteria = certLookup.Criteria | 2048;
									certLookup.PublicKeyHash = Ocsp.ResponderID.SHA1KeyHash;
									certLookup.PublicKeyHashAlgorithm = 28929;
								}
								if (Ocsp.ResponderID.Name.Count > 0)
								{
									certLookup.Criteria = certLookup.Criteria | 2;
									certLookup.SubjectRDN.Assign(Ocsp.ResponderID.Name);
								}
								responderCert = null;
								// The internal storage is searched before the certificates carried
								// in the response; if neither holds the responder, the result is
								// false.
								index = FInternalCertStorage.FindFirst(certLookup);
								if (index >= 0)
								{
									responderCert = FInternalCertStorage.get_Certificates(index);
								}
								else
								{
									index = Ocsp.Certificates.FindFirst(certLookup);
									if (index >= 0)
									{
										responderCert = Ocsp.Certificates.get_Certificates(index);
									}
								}
							}
							finally
							{
								tmp = certLookup;
								SBUtils.__Global.FreeAndNil(ref tmp);
								certLookup = (TElCertificateLookup)tmp;
							}
							if (responderCert != null)
							{
								hash1 = SBUtils.__Global.DigestToByteArray160(responderCert.GetHashSHA1());
								hash2 = SBUtils.__Global.DigestToByteArray160(IssuerCert.GetHashSHA1());
								// A responder equal to the issuer (same size and SHA-1 hash) is
								// accepted directly. Any other responder has its own chain
								// validated at ProducedAt with the same revocation ref index and
								// handlers.
								if (!(responderCert.CertificateSize != IssuerCert.CertificateSize ? false : SBUtils.__Global.CompareContent(hash1, hash2)))
								{
									result = this.ValidateCertificateChain(responderCert, false, RevRefIndex, Ocsp.ProducedAt, Validator, Options, Cert, CertTrustHandler, CertNeededHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler) == TSBCMSAdvancedSignatureValidity.casvValid;
								}
								else
								{
									result = true;
								}
								SBUtils.__Global.ReleaseArrays(ref hash1, ref hash2);
								// If the revocation time is after TimeToCheck, result stays true
								// and Revoked stays false, so the certificate is treated as not
								// revoked.
								if ((result && resp.CertStatus == 1) ? resp.RevocationTime <= TimeToCheck : false)
								{
									result = true;
									Revoked = true;
								}
							}
						}
					}
				}
			}
			finally
			{
				Ocsp.OnCertificateNeeded = CertNeededHandlerCopy;
			}
			return result;
		}

		/// <summary>
		/// Runs the external validator at the current time and maps its outcome. Reason bits are
		/// tested in a fixed order and the first set bit wins; for example, a reason of 8 | 32
		/// gives casvCertificateExpired. Bits 2 and 2048 both map to casvCertificateRevoked, and
		/// validity values not listed give casvFailure.
		/// </summary>
		private TSBCMSAdvancedSignatureValidity ValidateWithValidator(TElX509Certificate EndEntityCert, TElX509CertificateValidator Validator)
		{
			TSBCertificateValidity cv = default(TSBCertificateValidity);
			int vr = 0;
			Validator.Validate(EndEntityCert, null, true, DateTime.Now, ref cv, ref vr);
			TSBCMSAdvancedSignatureValidity result = default(TSBCMSAdvancedSignatureValidity);
			if (cv == TSBCertificateValidity.cvOk)
			{
				result = TSBCMSAdvancedSignatureValidity.casvValid;
			}
			else if (cv == TSBCertificateValidity.cvSelfSigned)
			{
				result = TSBCMSAdvancedSignatureValidity.casvUntrustedCA;
			}
			else if (cv == TSBCertificateValidity.cvInvalid || cv == TSBCertificateValidity.cvChainUnvalidated)
			{
				if ((1 & vr) == 1)
				{
					result = TSBCMSAdvancedSignatureValidity.casvCertificateCorrupted;
				}
				else if ((2 & vr) == 2)
				{
					result = TSBCMSAdvancedSignatureValidity.casvCertificateRevoked;
				}
				else if ((8 & vr) == 8)
				{
					result = TSBCMSAdvancedSignatureValidity.casvCertificateExpired;
				}
				else if ((16 & vr) == 16)
				{
					result = TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
				}
				else if ((32 & vr) == 32)
				{
					result = TSBCMSAdvancedSignatureValidity.casvIncompleteChain;
				}
				else if ((64 & vr) == 64)
				{
					result = TSBCMSAdvancedSignatureValidity.casvUntrustedCA;
				}
				else if ((128 & vr) == 128)
				{
					result = TSBCMSAdvancedSignatureValidity.casvRevInfoNotFound;
				}
				else if ((1024 & vr) == 1024)
				{
					result = TSBCMSAdvancedSignatureValidity.casvCertificateMalformed;
				}
				else if ((2048 & vr) == 2048)
				{
					result = TSBCMSAdvancedSignatureValidity.casvCertificateRevoked;
				}
				else if (cv == TSBCertificateValidity.cvChainUnvalidated)
				{
					result = TSBCMSAdvancedSignatureValidity.casvIncompleteChain;
				}
				else
					result = TSBCMSAdvancedSignatureValidity.casvUnknown;
			}
			else
				result = TSBCMSAdvancedSignatureValidity.casvFailure;
			// The raw validity and reason are kept so callers can read the validator's outcome in
			// detail later.
			FValLastValidity = cv;
			FValLastReason = vr;
			return result;
		}

		/// <summary>
		/// Prepends tag 4 and a single length byte. For example, {AA BB} becomes {04 02 AA BB}, and
		/// a null value gives {04 00}. For content up to 255 bytes, StripOctetStringHeader undoes
		/// it.
		/// </summary>
		private byte[] WrapOctetString(byte[] Value)
		{
			byte[] result = default(byte[]);
			SBUtils.__Global.SetLength(ref result, (Value != null ? ((System.Array)Value).Length : 0) + 2);
			result[0] = 4;
			result[1] = (byte)(Value != null ? ((System.Array)Value).Length : 0);
			SBUtils.__Global.SBMove(Value, 0, result, 2, Value != null ? ((System.Array)Value).Length : 0);
			return result;
		}

		/// <summary>
		/// Maps a hash algorithm value to the OID of RSA signing with that hash; any value not
		/// listed falls back to the plain RSA encryption OID.
		/// </summary>
		private byte[] GetRSASignatureAlgOID(int HashAlg)
		{
			byte[] result = default(byte[]);
			switch (HashAlg)
			{
				case 28929:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION);
					break;
				case 28930:
					result = (byte[])(SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION);
					break;
				case 28931:
					result = (byte[])(SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION);
					break;
				case 28932:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION);
					break;
				case 28933:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION);
					break;
				case 28934:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION);
					break;
				case 28935:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION);
					break;
				case 28946:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA3_256_RSAENCRYPTION_INT);
					break;
				case 28944:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA3_384_RSAENCRYPTION_INT);
					break;
				case 28945:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA3_512_RSAENCRYPTION_INT);
					break;
				case 28943:
					result = (byte[])(SBConstants.__Global.SB_OID_SHA3_224_RSAENCRYPTION_INT);
					break;
				case 28947:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2S_128_RSAENCRYPTION_INT);
					break;
				case 28948:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2S_160_RSAENCRYPTION_INT);
					break;
				case 28949:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2S_224_RSAENCRYPTION_INT);
					break;
				case 28950:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2S_256_RSAENCRYPTION_INT);
					break;
				case 28951:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2B_160_RSAENCRYPTION_INT);
					break;
				case 28952:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2B_256_RSAENCRYPTION_INT);
					break;
				case 28953:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2B_384_RSAENCRYPTION_INT);
					break;
				case 28954:
					result = (byte[])(SBConstants.__Global.SB_OID_BLAKE2B_512_RSAENCRYPTION_INT);
					break;
				case 28936:
					result = (byte[])(SBConstants.__Global.SB_OID_MD4_RSAENCRYPTION);
					break;
				case 28937:
					result = (byte[])(SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160);
					break;
				default:
					result = (byte[])(SBConstants.__Global.SB_OID_RSAENCRYPTION);
					break;
			}
			return result;
		}
	}
	#endregion

} // namespace SBCMS
