/*
 * Maps certificate attribute OIDs, held as byte arrays, to short RDN descriptors such as CN, and
 * keeps a separate list that ranks OIDs by position. FOIDs and FDescriptors are parallel lists:
 * entry i of one pairs with entry i of the other, and one OID may appear with several descriptors.
 * Setting CompatibilityMode reloads a preset table, RFC or DotNET. Every later Add, removal, clear
 * or SetOrder call switches the mode to Custom. Lookups scan in insertion order and return the
 * first match.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLCore;
using SBStringList;
using SBXMLDefs;

using static SBUtils.__Global;
using static SBConstants.__Global;

namespace SBXMLSec
{
	// TElXMLDescriptorMap

	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElXMLDescriptorMap
    {
        /// <summary>
        /// Each entry is a byte[] OID, and entry i pairs with descriptor i in FDescriptors.
        /// </summary>
        protected ArrayList FOIDs;
        /// <summary>
        /// Holds OIDs by rank position; a slot holding EmptyBuffer is a placeholder left by
        /// SetOrder padding.
        /// </summary>
        protected ArrayList FOrders;
        protected TElStringList FDescriptors;
        protected TElXMLRDNCompatibilityMode FCompatibilityMode;

        public TElXMLDescriptorMap()
        {
            FOIDs = new ArrayList();
            FOrders = new ArrayList();
            FDescriptors = new TElStringList();

            // Set to Custom first so the equality check in SetCompatibilityMode does not return
            // early, which ensures the RFC table is loaded.
            FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
            SetCompatibilityMode(TElXMLRDNCompatibilityMode.RFC);
        }

        protected int GetCount()
        {
            return FOIDs.Count;
        }

        protected void SetCompatibilityMode(TElXMLRDNCompatibilityMode Value)
        {
            if (FCompatibilityMode == Value)
                return;

            // Both lists are emptied before loading, so a Custom value leaves an empty map.
            ClearOIDs();
            ClearOrders();

            if (Value == TElXMLRDNCompatibilityMode.RFC)
            {
                // Order matters because FindDescriptor returns the first match: the email OID
                // reads back as "E" and the state OID as "ST". "EMAIL", "EMAILADDRESS" and "S"
                // still resolve through FindOID.
                Add(SB_CERT_OID_COMMON_NAME, "CN");
                Add(SB_CERT_OID_COUNTRY, "C");
                Add(SB_CERT_OID_ORGANIZATION, "O");
                Add(SB_CERT_OID_ORGANIZATION_UNIT, "OU");
                Add(SB_CERT_OID_EMAIL, "E");
                Add(SB_CERT_OID_EMAIL, "EMAIL");
                Add(SB_CERT_OID_EMAIL, "EMAILADDRESS");
                Add(SB_CERT_OID_LOCALITY, "L");
                Add(SB_CERT_OID_STATE_OR_PROVINCE, "ST");
                Add(SB_CERT_OID_STATE_OR_PROVINCE, "S");
                Add(SB_CERT_OID_STREET_ADDRESS, "STREET");
                Add(SB_CERT_OID_USER_ID, "UID");
                Add(SB_CERT_OID_DOMAIN_COMPONENT, "DC");
            }
            else if (Value == TElXMLRDNCompatibilityMode.DotNET)
            {
                Add(SB_CERT_OID_COMMON_NAME, "CN");
                Add(SB_CERT_OID_COUNTRY, "C");
                Add(SB_CERT_OID_ORGANIZATION, "O");
                Add(SB_CERT_OID_ORGANIZATION_UNIT, "OU");
                Add(SB_CERT_OID_EMAIL, "E");
                Add(SB_CERT_OID_EMAIL, "EMAIL");
                Add(SB_CERT_OID_EMAIL, "EMAILADDRESS");
                Add(SB_CERT_OID_LOCALITY, "L");
                // S is added before ST, unlike the RFC table, so FindDescriptor gives "S" for the
                // state OID in this mode.
                Add(SB_CERT_OID_STATE_OR_PROVINCE, "S");
                Add(SB_CERT_OID_STATE_OR_PROVINCE, "ST");
                Add(SB_CERT_OID_STREET_ADDRESS, "STREET");
                Add(SB_CERT_OID_USER_ID, "UID");
                Add(SB_CERT_OID_DOMAIN_COMPONENT, "DC");

                // On the cleared list each index equals the current count, so each call appends.
                // The ranks end as email 0, CN 1, OU 2, O 3, L 4, ST 5 and C 6.
                SetOrder(0, SB_CERT_OID_EMAIL);
                SetOrder(1, SB_CERT_OID_COMMON_NAME);
                SetOrder(2, SB_CERT_OID_ORGANIZATION_UNIT);
                SetOrder(3, SB_CERT_OID_ORGANIZATION);
                SetOrder(4, SB_CERT_OID_LOCALITY);
                SetOrder(5, SB_CERT_OID_STATE_OR_PROVINCE);
                SetOrder(6, SB_CERT_OID_COUNTRY);
            }

            // Must come last, because every Add and SetOrder call above reset the mode to Custom.
            FCompatibilityMode = Value;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] GetOID(int Index)
        {
            if (Index >= 0 && Index < FOIDs.Count)
                return FOIDs[Index] as byte[];
            throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public String GetDescriptor(int Index)
        {
            if (Index >= 0 && Index < FDescriptors.Count)
                return FDescriptors.get_Strings(Index);
            throw new EElXMLError(String.Format("Index out of bounds ({0}).", Index));
        }
        
        public void Add(byte[] OID, String Descriptor)
        {
            // Null or empty OIDs are ignored; the descriptor is not checked, so repeated and empty
            // descriptors are kept.
            if ((OID ?? new byte[0]).Length == 0)
                return;

            FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
            FOIDs.Add(OID);
            FDescriptors.Add(Descriptor);
        }

        public void ClearOID(byte[] OID)
        {
            FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
            // Bytes are compared by content, so any array holding the same OID matches here.
            int Idx = FOIDs.Count - 1;
            // Walks backward so that RemoveAt never shifts an unvisited entry into the current
            // index; every pair with this OID is removed.
            while (Idx >= 0)
            {
                if (CompareContent((byte[])FOIDs[Idx], OID))
                    RemoveAt(Idx);
                Idx--;
            }
        }

        public void RemoveAt(int Index)
        {
            // Only a negative index is filtered here; an index past the end reaches
            // ArrayList.RemoveAt, which throws ArgumentOutOfRangeException before FDescriptors is
            // touched.
            if (Index >= 0)
            {
                FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
                FOIDs.RemoveAt(Index);
                FDescriptors.RemoveAt(Index);
            }
        }
        
        /// <summary>
        /// Returns the descriptor of the first pair whose OID bytes match, or "" when none does.
        /// </summary>
        public String FindDescriptor(byte[] OID)
        {
            int I, Max;
            int Idx = -1;
            for (I = 0, Max = FOIDs.Count - 1; I <= Max; I++)
            {
                if (CompareContent((byte[])FOIDs[I], OID))
                {
                    Idx = I;
                    break;
                }
            }
            if (Idx >= 0)
                return FDescriptors.get_Strings(Idx);
            return "";
        }

        public byte[] FindOID(String Descriptor)
        {
            // The first descriptor match wins, so "E", "EMAIL" and "EMAILADDRESS" all give the
            // email OID; with no match EmptyBuffer is returned, not null.
            int Idx = FDescriptors.IndexOf(Descriptor);
            if (Idx >= 0)
                return FOIDs[Idx] as byte[];
            return EmptyBuffer;
        }

        public void ClearOIDs()
        {
            FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
            FOIDs.Clear();
            FDescriptors.Clear();
        }

        public void ClearOrders()
        {
            FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
            FOrders.Clear();
        }

        /// <summary>
        /// Returns the OID's position in the rank list, or -1 when it has none.
        /// </summary>
        public int GetOrder(byte[] OID)
        {
            int I, Max;
            int Idx = -1;
            for (I = 0, Max = FOrders.Count - 1; I <= Max; I++)
            {
                if (CompareContent((byte[])FOrders[I], OID))
                {
                    Idx = I;
                    break;
                }
            }
            return Idx;
        }

        /// <summary>
        /// Places OID at rank Index, or appends it when Index is negative; null or empty OIDs are
        /// ignored.
        /// </summary>
        public void SetOrder(int Index, byte[] OID)
        {            
            if ((OID ?? new byte[0]).Length == 0)
                return;

            FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
            if (Index < 0)
                FOrders.Add(OID);
            else if (Index < FOrders.Count)
            {
                // Nothing changes when the OID already sits at Index. A placeholder slot is
                // overwritten, and any other OID is pushed one place later by the insert.
                if (!CompareContent((byte[])FOrders[Index], OID))
                    if (CompareContent((byte[])FOrders[Index], EmptyBuffer))
                        FOrders[Index] = OID;
                    else
                        FOrders.Insert(Index, OID);
            }
            else
            {
                // Pads with placeholders so the OID lands exactly at Index. For example, with 2
                // entries, SetOrder(5, X) adds 3 placeholders at 2, 3 and 4 and puts X at 5. Gaps
                // of 256 or more get no padding, so the OID lands at the current end.
                if (Index - FOrders.Count < 256)
                {
                    int I, Max;
                    for (I = 0, Max = Index - FOrders.Count - 1; I <= Max; I++)
                        FOrders.Add(EmptyBuffer);
                }
                FOrders.Add(OID);
            }

            int J;
            // Removes later copies of the OID, so each OID keeps only its lowest position at or
            // after Index. When Index is negative, nothing is removed, so the copy that was just
            // appended is kept.
            for (J = FOrders.Count - 1; J >= (Index < 0 ? FOrders.Count : Index + 1); J--)
                if (CompareContent((byte[])FOrders[J], OID))
                    FOrders.RemoveAt(J);
        }

        // Properties
        [System.Runtime.CompilerServices.IndexerName("OID")]
        public byte[] this[int Index]
        {
            get
            {
                return GetOID(Index);
            }
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public String get_Descriptor(int Index)
        {
            return GetDescriptor(Index);
        }
        
        public int Count
        {
            get
            {
                return GetCount();
            }
        }
        
		/// <summary>
		/// Setting the current mode does nothing. Setting any other mode discards all pairs and
		/// ranks, custom ones included, before loading its table.
		/// </summary>
		public TElXMLRDNCompatibilityMode CompatibilityMode
		{
			get
			{
				return FCompatibilityMode;
			}
			set
			{
				SetCompatibilityMode(value);
			}
		}
    }
} // namespace
