/*
 * Keeps an ordered, owning list of TElXMLCertifiedRoleV2 objects, together with a cache of parsed
 * X509 certificates held at the same indexes. Roles are added, inserted, deleted and cleared
 * through this class, and it frees each role and cached certificate it drops. The certificate
 * cache may be shorter than the role list. GetCertificate pads it with nulls and parses a role's
 * X509AttributeCertificate bytes on first request. Insert and Delete shift the cache in step with
 * the roles, so each cached certificate stays at its role's index.
 */
using System;
using System.Text;
using SBXMLCore;
using SBASN1Tree;
using SBASN1;
using SBUtils;
using SBStrUtils;
using SBX509;
using SBPKCS7;
using SBXMLDefs;
using SBHTTPSClient;
using SBTSPClient;
using TimeSpan = System.TimeSpan;
using SBOCSPCommon;
using SBXMLSec;

namespace SBXMLAdES
{
	public class TElXMLCertifiedRolesListV2 : TSBDisposableBase
	{
		/// <summary>
		/// Owned roles; Delete and Clear free every entry they remove.
		/// </summary>
		protected ArrayList FCertifiedRoles;

		/// <summary>
		/// Parsed-certificate cache parallel to FCertifiedRoles; entries may be null, and the list
		/// may end before the role list does.
		/// </summary>
		protected ArrayList FCerts;

		protected int GetCount()
		{
			return FCertifiedRoles.Count;
		}

		protected TElXMLCertifiedRoleV2 GetCertifiedRole(int Index)
		{
			TElXMLCertifiedRolesListV2 CertifiedRolesIntf = this;
			TElXMLCertifiedRoleV2 __functionResult;
			if (Index >= 0 && Index < CertifiedRolesIntf.Count)
				__functionResult = (FCertifiedRoles[Index] as TElXMLCertifiedRoleV2);
			else
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);

			return __functionResult;
		}

		protected TElX509Certificate GetCertificate(int Index)
		{
			TElXMLCertifiedRolesListV2 CertifiedRoleIntf = this;
			if (Index < 0 || Index >= CertifiedRoleIntf.Count)
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);

			// Pads the cache with nulls up to Index. For example, with three roles and an empty
			// cache, asking for index 2 adds three nulls.
			if (Index >= FCerts.Count)
			{
				while (true)
				{
					if (Index < FCerts.Count)
						break;
					FCerts.Add(null);
				}
			}

			TElX509Certificate __functionResult = FCerts[Index] as TElX509Certificate;
			if (__functionResult == null)
			{
				TElXMLCertifiedRoleV2 CertifiedRole = CertifiedRoleIntf.GetCertifiedRole(Index);
				// A role without X509AttributeCertificate data yields null, and its slot stays
				// null, so the next call checks again.
				if (CertifiedRole.FX509AttributeCertificate != null && !CertifiedRole.FX509AttributeCertificate.IsEmpty())
				{
					__functionResult = new TElX509Certificate(null);
					try
					{
						// A null Data array is passed with length 0. If parsing fails, the new
						// certificate is freed, the slot stays null and the exception propagates.
						__functionResult.LoadFromBuffer(CertifiedRole.FX509AttributeCertificate.Data, 0, (CertifiedRole.FX509AttributeCertificate.Data != null) ? CertifiedRole.FX509AttributeCertificate.Data.Length : 0);
						FCerts[Index] = __functionResult;
					}
					catch (System.Exception)
					{
						object __tempVar__ = __functionResult; SBUtils.__Global.FreeAndNil(ref __tempVar__); __functionResult = (TElX509Certificate)__tempVar__;
						throw;
					}
				}
			}

			return __functionResult;
		}



		public TElXMLCertifiedRolesListV2() : base()
		{
			FCertifiedRoles = new ArrayList();
			FCerts = new ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			object __tempVar__ = FCertifiedRoles; SBUtils.__Global.FreeAndNil(ref __tempVar__); FCertifiedRoles = (ArrayList)__tempVar__;
			object __tempVar__1 = FCerts; SBUtils.__Global.FreeAndNil(ref __tempVar__1); FCerts = (ArrayList)__tempVar__1;
			base.Destroy();
		}
		
		
		/// <summary>
		/// Deep copy: each source role is copied into a new role created with AVersion. The
		/// certificate cache is not copied and is rebuilt on demand.
		/// </summary>
		public void Assign(TElXMLCertifiedRolesListV2 Source, short AVersion)
		{
			Clear();
			int I1 = Source.FCertifiedRoles.Count - 1;
			int tempI = 0;
			if (tempI <= I1)
			{
				++I1;
				do
				{
					TElXMLCertifiedRoleV2 ACT = new TElXMLCertifiedRoleV2(AVersion);
					ACT.Assign(Source.FCertifiedRoles[tempI] as TElXMLCertifiedRoleV2);
					FCertifiedRoles.Add(ACT);
					++tempI;
				} while (tempI != I1);
			}
		}
		
		/// <summary>
		/// Wraps the certificate's binary form in a new role marked as DER-encoded and returns the
		/// index that Add gives.
		/// </summary>
		public int AddCertificate(TElX509Certificate ACert, short AXAdESVersion)
		{
			TElXMLCertifiedRolesListV2 CertifiedRolesListIntf = this;
			byte[] Cert = ACert.CertificateBinary;
			TElXMLCertifiedRoleV2 temp = new TElXMLCertifiedRoleV2(AXAdESVersion);
			temp.X509AttributeCertificate.Data = Cert;
			temp.X509AttributeCertificate.Encoding = SBXMLAdES.__Global.xemDER;
			return CertifiedRolesListIntf.Add(((TElXMLCertifiedRoleV2)temp));
		}
		
		public int Add(TElXMLCertifiedRoleV2 ARole)
		{
			int __functionResult;
			// A null role is not stored and -1 is returned. Otherwise the result is the ArrayList
			// index of the appended role; the cache is untouched because it only covers earlier
			// indexes.
			if (ARole != null)
				__functionResult = FCertifiedRoles.Add(ARole);
			else
				__functionResult = -1;

			return __functionResult;
		}

		public void Insert(int Index, TElXMLCertifiedRoleV2 ARole)
		{
			FCertifiedRoles.Insert(Index, ARole);
			// A null slot is inserted only when the cache reaches Index, so the certificates
			// cached after it move along with their roles.
			if (Index < FCerts.Count)
				FCerts.Insert(Index, null);
		}
		
		public void Delete(int Index)
		{
			TElXMLCertifiedRolesListV2 CertifiedRolesIntf = this;
			// Frees the role and any cached certificate at Index, then removes both slots; an
			// index outside 0..Count-1 raises EElXMLAdESError.
			if (Index >= 0 && Index < CertifiedRolesIntf.Count)
			{
				((TSBDisposableBase)(FCertifiedRoles[Index] as TElXMLCertifiedRoleV2)).Free();
				FCertifiedRoles.RemoveAt(Index);
				if (Index < FCerts.Count)
				{
					if (FCerts[Index] != null)
						(FCerts[Index] as TElX509Certificate).Free();
					FCerts.RemoveAt(Index);
				}
			}
			else
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
		}
		
		public virtual void Clear()
		{
			// Each role and cached certificate is freed before its list is emptied; the null
			// checks skip a list that no longer exists.
			if (FCertifiedRoles != null)
			{
				int I1 = FCertifiedRoles.Count - 1;
				int tempI = 0;
				if (tempI <= I1)
				{
					++I1;
					do
					{
						((TSBDisposableBase)(FCertifiedRoles[tempI] as TElXMLCertifiedRoleV2)).Free();
						FCertifiedRoles[tempI] = null;
						++tempI;
					} while (tempI != I1);
				}

				FCertifiedRoles.Clear();
			}

			if (FCerts != null)
			{
				int I1 = FCerts.Count - 1;
				int tempI = 0;
				if (tempI <= I1)
				{
					++I1;
					do
					{
						if (FCerts[tempI] != null)
						{
							(FCerts[tempI] as TElX509Certificate).Free();
							FCerts[tempI] = null;
						}

						++tempI;
					} while (tempI != I1);
				}

				FCerts.Clear();
			}
		}
		

		public int Count
		{
			get
			{
				TElXMLCertifiedRolesListV2 __functionResult = this;
				return __functionResult.GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("CertifiedRoles")]
		public TElXMLCertifiedRoleV2 this[int Index]
		{
			get
			{
				TElXMLCertifiedRolesListV2 __functionResult = this;
				return __functionResult.GetCertifiedRole(Index);
			}
		}

		/// <summary>
		/// Exposes the certificate at Index, parsed lazily as GetCertificate describes.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public TElX509Certificate get_Certificates(int Index)
		{
			TElXMLCertifiedRolesListV2 __functionResult = this;
			return __functionResult.GetCertificate(Index);
		}
	}

}
