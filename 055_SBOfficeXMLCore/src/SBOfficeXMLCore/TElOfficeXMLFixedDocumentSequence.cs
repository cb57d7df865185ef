/*
 * Collects the Source attribute of each DocumentReference child of an OXPS FixedDocumentSequence
 * element as a list of distinct, non-empty strings. LoadFromXML clears the list, validates the
 * root's name and namespace, and then passes each matching direct child's Source value to Add. Add
 * drops empty values and returns the existing index for duplicates, so the list never holds
 * empties or repeats unless these are added some other way.
 */
using System;
using System.Runtime.CompilerServices;
using SBXMLCore;
using SBStringList;
using SBUtils;
using SBXMLUtils;
using SBOfficeCommon;
using static SBUtils.__Global;
using static SBOfficeXMLCore.__Global;

namespace SBOfficeXMLCore
{
    internal class TElOfficeXMLFixedDocumentSequence : TElXMLCustomElement
    {
        /// <summary>
        /// Distinct, non-empty reference strings in first-seen order.
        /// </summary>
        private TElStringList FDocumentReferences;
        private int GetDocumentReferenceCount()
        {
            return FDocumentReferences.Count;
        }

        private string GetDocumentReference(int Index)
        {
            return FDocumentReferences.get_Strings(Index);
        }
        public TElOfficeXMLFixedDocumentSequence() : base()
        {
            FDocumentReferences = new TElStringList();
        }
        
        public override void Destroy()
        {
            object T_O_obj;
            T_O_obj = FDocumentReferences;
            FreeAndNil(ref T_O_obj);
            FDocumentReferences = (TElStringList)T_O_obj;
            base.Destroy();
        }

        public int Add(string DocRef)
        {
            string v = DocRef;

            // A null or empty reference is not stored, and -1 is returned.
            if ((v == null ? 0 : v.Length) <= 0)
            {
                return -1;
            }

            // A duplicate returns its existing index instead of adding a second copy. For example,
            // Add("a"), Add("b"), Add("a") return 0, 1, 0.
            int result = FDocumentReferences.IndexOf(v);
            if (result < 0)
            {
                result = FDocumentReferences.Add(v);
            }

            // Releases only the local copy v; the string already in the list is unaffected.
            ReleaseString(ref v);
            return result;
        }
        
        public void Delete(int Index)
        {
            // The index goes straight to the string list's RemoveAt, with no range check of its
            // own.
            FDocumentReferences.RemoveAt(Index);
        }
        
        public override void Clear()
        {
            base.Clear();
            FDocumentReferences.Clear();
        }
        
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMNode child;
            Clear();
            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "FixedDocumentSequence")) || 
                !oxpsNamespace.IsEqual(Element.NamespaceURI))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            FXMLElement = Element;
            child = Element.FirstChild;
            while (child != null)
            {
                // Only element children named DocumentReference in the OXPS namespace count; the
                // namespace is checked on the child itself.
                if ((child.NodeType == 1) && (child.LocalName == "DocumentReference") && oxpsNamespace.IsEqual(child.NamespaceURI))
                {
                    // Going through Add means a missing or empty Source is dropped and repeated
                    // sources are kept once.
                    Add((child as TElXMLDOMElement).get_AttribStrings("Source"));
                }
                
                child = child.NextSibling;
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            throw new EElOfficeXMLError(733186, "Not implemented");
        }
        
        public int Count
        {
            get { return GetDocumentReferenceCount(); }
        }

        [IndexerName("DocumentReferences")]
        public string this[int Index]
        {
            get { return GetDocumentReference(Index); }
        }
    }
}
