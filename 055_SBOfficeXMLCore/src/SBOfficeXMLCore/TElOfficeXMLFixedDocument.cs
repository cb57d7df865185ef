/*
 * Holds the page entries of an OXPS FixedDocument element as owned TElOfficeXMLPageContent
 * objects. LoadFromXML clears the list, checks the element's name and namespace, then walks its
 * direct children and parses each PageContent element into a new page object that it appends. The
 * list owns its entries: Delete and Clear free them, and Destroy calls Clear before freeing the
 * list. If one page fails to parse, that page object is freed and the exception passes on to the
 * caller.
 */
using System;
using System.Collections;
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
    internal class TElOfficeXMLFixedDocument : TElXMLCustomElement
    {
        /// <summary>
        /// Owned page content objects, kept in document order.
        /// </summary>
        private ArrayList FPageContents;
        private TElOfficeXMLPageContent GetPageContent(int Index)
        {
            TElOfficeXMLPageContent result;

            // Valid indexes run from 0 to Count-1; any other value raises error 733187 with the
            // index in the message.
            if ((Index >= 0) && (Index < Count))
            {
                result = (FPageContents[Index] as TElOfficeXMLPageContent);
            }
            else
            {
                throw new EElOfficeXMLError(733187, "Index out of bounds ({0})", Index);
            }

            return result;
        }

        private int GetPageContentCount()
        {
            return FPageContents.Count;
        }
        public TElOfficeXMLFixedDocument() : base()
        {
            FPageContents = new ArrayList();
        }
        
        public override void Destroy()
        {
            object T_O_obj;
            // Pages are freed through Clear before the list that holds them is released.
            Clear();
            T_O_obj = FPageContents;
            FreeAndNil(ref T_O_obj);
            FPageContents = (ArrayList)T_O_obj;
            base.Destroy();
        }

        /// <summary>
        /// A null page returns -1 and is not stored. There is no duplicate check, and the list
        /// takes ownership, because Clear and Delete free whatever it holds.
        /// </summary>
        public int Add(TElOfficeXMLPageContent PageContent)
        {
            if (PageContent != null)
            {
                return FPageContents.Add(PageContent);
            }
            else
            {
                return -1;
            }
        }
        
        public void Delete(int Index)
        {
            // Bounds are checked before the entry is freed, so a bad index frees nothing and
            // raises error 733187.
            if ((Index >= 0) && (Index < Count))
            {
                (FPageContents[Index] as TElOfficeXMLPageContent).Free();
                FPageContents.RemoveAt(Index);
            }
            else
            {
                throw new EElOfficeXMLError(733187, "Index out of bounds ({0})", Index);
            }
        }
        
        public override void Clear()
        {
            int I;
            int _for;
            base.Clear();
            // The count is read once before the loop; each entry is freed and its slot set to
            // null, then the list is emptied.
            _for = FPageContents.Count;
            for (I = 0; I < _for; I++)
            {
                (FPageContents[I] as TElOfficeXMLPageContent).Free();
                FPageContents[I] = null;
            }

            FPageContents.Clear();
        }
        
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMNode child;
            TElOfficeXMLPageContent pageContent;
            Clear();
            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "FixedDocument")) || 
                !oxpsNamespace.IsEqual(Element.NamespaceURI))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            FXMLElement = Element;
            // Only direct children are examined; nested elements below them are not searched.
            child = Element.FirstChild;
            while (child != null)
            {
                // Only element nodes (NodeType 1) named PageContent become pages; text, comments
                // and other elements are skipped.
                if ((child.NodeType == 1) && (child.LocalName == "PageContent") && 
                    oxpsNamespace.IsEqual(Element.NamespaceURI))
                {
                    pageContent = new TElOfficeXMLPageContent();
                    // On a parse failure the half-built page is freed and the exception is
                    // rethrown. Pages added before it remain in the list.
                    try
                    {
                        pageContent.LoadFromXML(child as TElXMLDOMElement);
                        FPageContents.Add(pageContent);
                    }
                    catch (Exception)
                    {
                        object T_O_obj;
                        T_O_obj = pageContent;
                        FreeAndNil(ref T_O_obj);
                        pageContent = (TElOfficeXMLPageContent)T_O_obj;
                        throw;
                    }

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
            get { return GetPageContentCount(); }
        }

        [IndexerName("PageContents")]
        public TElOfficeXMLPageContent this[int Index]
        {
            get { return GetPageContent(Index); }
        }
    }
}
