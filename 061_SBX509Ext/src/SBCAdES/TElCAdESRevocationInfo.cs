using SBCAdES;
using SBStrUtils;
using SBUtils;
using System;
using System.Collections;

namespace SBCAdES
{
	/// <summary>
	/// This class encapsulates a CAdES revocation information.
	/// </summary>
	public class TElCAdESRevocationInfo : TSBDisposableBase
	{
		/// <summary>
		/// The container owns these storages and the responses in FOCSPResponses; Destroy frees all
		/// three, so callers must not free what the properties or indexer return.
		/// </summary>
		protected internal SBCustomCertStorage.TElMemoryCertStorage FCertificates;
		protected internal SBCRLStorage.TElMemoryCRLStorage FCRLs;
		protected internal ArrayList FOCSPResponses;
		/// <summary>
		/// Index is not range-checked here; an index outside 0..Count-1 makes the ArrayList throw.
		/// </summary>
		protected internal SBOCSPClient.TElOCSPResponse GetOCSPResponse(int Index)
		{
			return FOCSPResponses[Index] as SBOCSPClient.TElOCSPResponse;
		}
		
		protected internal int GetOCSPResponseCount()
		{
			return FOCSPResponses.Count;
		}
		
		/// <summary>
		/// Creates an instance of the revocation information container.
		/// </summary>
		public TElCAdESRevocationInfo() : base() {
			FCertificates = new SBCustomCertStorage.TElMemoryCertStorage();
			FCRLs = new SBCRLStorage.TElMemoryCRLStorage();
			FOCSPResponses = new ArrayList();
		}
		
		public override void Destroy()
		{
			int i;
			// FreeAndNil takes an object by reference, so each field goes through a temporary and
			// is cast back, leaving it null after the call.
			object __tempVar__0 = FCertificates;
			SBUtils.__Global.FreeAndNil(ref __tempVar__0);
			FCertificates = (SBCustomCertStorage.TElMemoryCertStorage)__tempVar__0;
			object __tempVar__1 = FCRLs;
			SBUtils.__Global.FreeAndNil(ref __tempVar__1);
			FCRLs = (SBCRLStorage.TElMemoryCRLStorage)__tempVar__1;
			{
				// With no responses __end0 is -1 and the loop body is skipped; with 3 responses it
				// frees items 0, 1 and 2.
				int __end0 = FOCSPResponses.Count - 1;
				i = 0;
				if (i <= __end0)
					do {
						(FOCSPResponses[i] as SBOCSPClient.TElOCSPResponse).Free();
						i++;
					} while (i != __end0+1);
			}
			// The list is freed only after every response in it has been freed, since freeing the
			// list alone would not free its items.
			object __tempVar__2 = FOCSPResponses;
			SBUtils.__Global.FreeAndNil(ref __tempVar__2);
			FOCSPResponses = (ArrayList)__tempVar__2;
			// Base cleanup runs last, after the owned storages and responses are released.
			base.Destroy();
		}
		
		/// <summary>
		/// Makes a copy of a revocation container.
		/// </summary>
		/// <param name="Source">The revocation information to copy.</param>
		/// <param name="Clear">If this parameter is <b>true</b>, the current object is cleared prior to copy; otherwise, new
		/// values are added to current ones.</param>
		public void Assign(TElCAdESRevocationInfo Source, bool Clear)
		{
			int i;
			TElCAdESRevocationInfo this1 = this;
			// With Clear false, existing entries stay and Source's entries are appended, so
			// assigning the same source twice duplicates its OCSP responses.
			if (Clear)
				this1.Clear();
			// ExportTo copies Source's entries into this object's storages; Source keeps its own.
			Source.FCertificates.ExportTo(FCertificates);
			Source.FCRLs.ExportTo(FCRLs);
			{
				int __end0 = Source.OCSPResponseCount - 1;
				i = 0;
				if (i <= __end0)
					do {
						// AddOCSPResponse stores a fresh copy, so Source and this object never
						// share a response instance.
						this1.AddOCSPResponse(Source[i]);
						i++;
					} while (i != __end0+1);
			}
		}
		
		/// <summary>
		/// Removes all entries from the collection.
		/// </summary>
		/// <remarks><para>This method deallocates all OCSP responses, certificates and CRLs inside the revocation container,
		/// so it is rather slow when used in time-critical parts of applications.</para>
		/// <para>If you need to quickly clear the container, consider reusing it to avoid deallocations.</para>
		/// </remarks>
		public void Clear()
		{
			int i;
			FCertificates.Clear();
			FCRLs.Clear();
			{
				// Each response is freed before the list is emptied; clearing the list first would
				// lose the references needed to free them.
				int __end0 = FOCSPResponses.Count - 1;
				i = 0;
				if (i <= __end0)
					do {
						(FOCSPResponses[i] as SBOCSPClient.TElOCSPResponse).Free();
						i++;
					} while (i != __end0+1);
			}
			FOCSPResponses.Clear();
		}
		
		/// <summary>
		/// Appends the specified OCSP response to the collection.
		/// </summary>
		/// <param name="Resp">The OCSP response to add to the collection.</param>
		/// <returns>Index of the added OCSP response.</returns>
		public int AddOCSPResponse(SBOCSPClient.TElOCSPResponse Resp)
		{
			// The caller keeps ownership of Resp; the container owns only the copy it adds and
			// frees it on remove, clear or destroy.
			SBOCSPClient.TElOCSPResponse o = new SBOCSPClient.TElOCSPResponse();
			o.Assign(Resp);
			return FOCSPResponses.Add(o);
		}
		
		/// <summary>
		/// Removes the OCSP response at the specified position from the collection.
		/// </summary>
		/// <param name="Index">Index of the OCSP response to be removed.</param>
		public void RemoveOCSPResponse(int Index)
		{
			// The response is freed before RemoveAt, so the index must be valid; the list still
			// holds the freed object only until the next line removes it.
			SBOCSPClient.TElOCSPResponse c = FOCSPResponses[Index] as SBOCSPClient.TElOCSPResponse;
			object __tempVar__0 = c;
			SBUtils.__Global.FreeAndNil(ref __tempVar__0);
			c = (SBOCSPClient.TElOCSPResponse)__tempVar__0;
			FOCSPResponses.RemoveAt(Index);
		}
		
		/// <summary>
		/// Additional certificates to include in the CAdES-C timestamp.
		/// </summary>
		public SBCustomCertStorage.TElMemoryCertStorage Certificates {
			get { return FCertificates; }
		}
		
		/// <summary>
		/// Additional CRLs to include in the CAdES-C timestamp.
		/// </summary>
		public SBCRLStorage.TElMemoryCRLStorage CRLs {
			get { return FCRLs; }
		}
		
		/// <summary>
		/// Allows accessing individual OCSP responses in the collection.
		/// </summary>
		/// <param name="Index">Index of the OCSP response to return.</param>
		/// <returns>An OCSP response stored in the collection at the specified position.</returns>
		[System.Runtime.CompilerServices.IndexerName("OCSPResponses")]
		public SBOCSPClient.TElOCSPResponse this[int Index] {
			get {
				TElCAdESRevocationInfo this1 = this;
				return this1.GetOCSPResponse(Index);
			}
		}
		
		/// <summary>
		/// Returns the count of OCSP responses in the collection.
		/// </summary>
		public int OCSPResponseCount {
			get {
				TElCAdESRevocationInfo this1 = this;
				return this1.GetOCSPResponseCount();
			}
		}
	}
}
