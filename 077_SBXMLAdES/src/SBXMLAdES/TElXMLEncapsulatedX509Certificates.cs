/*
 * Keeps a list of encapsulated PKI data entries that hold certificate bytes, plus a parallel
 * cache, FCerts, of parsed TElX509Certificate objects. AddCertificate stores a certificate's
 * binary in an entry made by the overridable CreatePKIData factory. The Certificates indexer
 * parses an entry on first access and caches the result. Insert, Delete and Clear keep the cache
 * aligned with the entries and free the cached certificates they drop, so the cache may be shorter
 * than the list.
 */
using System;
using System.Runtime.CompilerServices;

using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSec;
using SBStrUtils;
using SBConstants;
using SBUtils;
using SBX509;
using SBSharedResource;

namespace SBXMLAdES
{


    public class TElXMLEncapsulatedX509Certificates : TElXMLEncapsulatedPKIDataList
    {

        /// <summary>
        /// Slot i caches the parsed certificate for entry i, or null until it is first read.
        /// GetCertificate grows the list as needed.
        /// </summary>
        protected ArrayList FCerts;

        protected virtual TElXMLEncapsulatedPKIData CreatePKIData(short AXAdESVersion)
        {
            return new TElXMLEncapsulatedPKIData(AXAdESVersion);
        }

        protected TElX509Certificate GetCertificate(int Index)
        {
            TElXMLEncapsulatedPKIData lData;
            TElX509Certificate lCertificate;

            if ((Index < 0) || (Index >= this.Count))
                throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);

            // Pads the cache with nulls up to Index. With 2 cached slots and Index 4, slots 2, 3
            // and 4 are added, giving a count of 5.
            if (Index >= FCerts.Count)
            {
                while (true)
                {
                    if (Index < FCerts.Count)
                        break;
                    FCerts.Add(null);
                }
            }
            lCertificate = FCerts[Index] as TElX509Certificate;
            if (lCertificate == null)
            {
                lData = GetPKIData(Index);
                lCertificate = new TElX509Certificate(null);
                try
                {
                    // Null data is passed with length 0. If parsing fails, the new object is freed
                    // and the exception rethrown, and the slot stays null, so a later read tries
                    // again.
                    lCertificate.LoadFromBuffer(lData.Data, 0, (lData.Data != null) ? lData.Data.Length : 0);
                    FCerts[Index] = lCertificate;
                }
                catch (Exception)
                {
                    object stmp2 = lCertificate;
                    SBUtils.__Global.FreeAndNil(ref stmp2);
                    lCertificate = (TElX509Certificate)stmp2;
                    throw;
                }
            }

            return lCertificate;
        }

        public TElXMLEncapsulatedX509Certificates()
        {
            FCerts = new ArrayList();
        }

        public override void Destroy()
        {
            Clear();
            object stmp1 = FCerts;
            SBUtils.__Global.FreeAndNil(ref stmp1);
            FCerts = (ArrayList)stmp1;
            base.Destroy();
        }

        public int AddCertificate(TElX509Certificate ACert, short AXAdESVersion)
        {
            TElXMLEncapsulatedPKIData lData;

            byte[] lData1 = ACert.CertificateBinary;
            lData = CreatePKIData(AXAdESVersion);
            lData.Data = lData1;
            // Every version other than 1 gets Encoding 1. For version 1, the value set by
            // CreatePKIData stays.
            if (AXAdESVersion != 1)
                lData.Encoding = 1;

            return Add(lData);
        }

        /// <summary>
        /// The cache slots move with the entries, so a cached certificate stays with its entry.
        /// </summary>
        public override void Insert(int Index, TElXMLEncapsulatedPKIData APKIData)
        {
            base.Insert(Index, APKIData);
            // A slot is inserted only when the cache already reaches Index. Otherwise
            // GetCertificate pads the cache later.
            if (Index < FCerts.Count)
                FCerts.Insert(Index, null);
        }

        public override void Delete(int Index)
        {
            base.Delete(Index);
            if (Index < FCerts.Count)
            {
                if (FCerts[Index] != null)
                    ((TElX509Certificate)FCerts[Index]).Free();
                FCerts.RemoveAt(Index);
            }
        }

        public override void Clear()
        {
            int ctr;
            int stop;

            base.Clear();
            if (FCerts == null)
                return;

            stop = FCerts.Count - 1;
            for (ctr = 0; ctr <= stop; ctr++)
            {
                if (FCerts[ctr] != null)
                {
                    ((TElX509Certificate)FCerts[ctr]).Free();
                    FCerts[ctr] = null;
                }
            }
            FCerts.Clear();
        }

        [IndexerName("Certificates")]
        public TElX509Certificate this[int Index]
        {
            get { return GetCertificate(Index); }
        }
    }
}
