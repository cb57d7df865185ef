/*
 * Parses one OXPS PageContent element: its Source, Width and Height attributes and the Name values
 * of LinkTarget elements inside its PageContent.LinkTargets child. Link target names are kept in a
 * string list through AddLinkTarget, which drops empty names and does not add duplicates.
 * LoadFromXML resets everything with Clear first, so any attribute or section that is missing
 * keeps its default of an empty string or 0. The Source, Width and Height setters write the fields
 * directly.
 */
using System;
using System.Runtime.CompilerServices;
using SBXMLCore;
using SBStringList;
using SBUtils;
using SBStrUtils;
using SBXMLUtils;
using SBOfficeCommon;
using static SBXMLDefs.__Global;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBXMLUtils.__Global;
using static SBOfficeXMLCore.__Global;

namespace SBOfficeXMLCore
{
    internal class TElOfficeXMLPageContent : TElXMLCustomElement
    {
        /// <summary>
        /// Distinct, non-empty link target names in document order.
        /// </summary>
        private TElStringList FLinkTargets;
        private string FSource;
        /// <summary>
        /// Width and height default to 0 and stay 0 when their attribute is missing or not an
        /// integer.
        /// </summary>
        private int FWidth;
        private int FHeight;
        private string GetLinkTarget(int Index)
        {
            return FLinkTargets.get_Strings(Index);
        }

        private int GetLinkTargetCount()
        {
            return FLinkTargets.Count;
        }
        public TElOfficeXMLPageContent() : base()
        {
            FLinkTargets = new TElStringList();
            FSource = EmptyXMLString;
            FHeight = 0;
            FWidth = 0;
        }
        
        public override void Destroy()
        {
            object T_O_obj;
            T_O_obj = FLinkTargets;
            FreeAndNil(ref T_O_obj);
            FLinkTargets = (TElStringList)T_O_obj;
            ReleaseString(ref FSource);
            base.Destroy();
        }

        public int AddLinkTarget(string Name)
        {
            string v = Name;

            // Empty or null names return -1 and are not stored.
            if ((v == null ? 0 : v.Length) <= 0)
            {
                return -1;
            }

            // An existing name returns its current index, so each name appears only once.
            int result = FLinkTargets.IndexOf(v);
            if (result < 0)
            {
                result = FLinkTargets.Add(v);
            }

            ReleaseString(ref v);
            return result;
        }
        
        public void DeleteLinkTarget(int Index)
        {
            // The index is passed straight to RemoveAt, with no range check here.
            FLinkTargets.RemoveAt(Index);
        }
        
        public override void Clear()
        {
            base.Clear();
            FLinkTargets.Clear();
            FSource = EmptyXMLString;
            FHeight = 0;
            FWidth = 0;
        }
        
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMNode child;
            TElXMLDOMElement asChild;
            
            Clear();

            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "PageContent")) || 
                !oxpsNamespace.IsEqual(Element.NamespaceURI))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            FXMLElement = Element;

            // Source is taken as-is from the unprefixed attribute.
            FSource =  Element.get_AttribStrings("Source");
            // For example, Width="816" loads as 816, while a missing or non-numeric Width loads as
            // 0.
            FWidth = StrToIntDef(Element.get_AttribStrings("Width"), 0);
            FHeight = StrToIntDef(Element.get_AttribStrings("Height"), 0);

            // The LinkTargets section is looked up in the page element's own namespace; without it
            // the page has no link targets.
            asChild = FindChildElement(Element, "PageContent.LinkTargets", Element.NamespaceURI, "");
            if (asChild != null)
            {
                child = asChild.FirstChild;
                while (child != null)
                {
                    // Only element children named LinkTarget in the OXPS namespace are read; other
                    // nodes are skipped.
                    if ((child.NodeType == 1) && (child.LocalName == "LinkTarget") && 
                        oxpsNamespace.IsEqual(child.NamespaceURI))
                    {
                        // Names go through AddLinkTarget, so an empty or missing Name is dropped
                        // and repeats are kept once.
                        AddLinkTarget((child as TElXMLDOMElement).get_AttribStrings("Name"));
                    }
                    
                    child = child.NextSibling;
                }
            }
        }
        
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            throw new EElOfficeXMLError(733186, "Not implemented");
        }

        public string Source
        {
            get { return FSource; }

            set { FSource = value; }
        }
        
        public int Width
        {
            get { return FWidth; }

            set { FWidth = value; }
        }
        
        public int Height
        {
            get { return FHeight; }

            set { FHeight = value; }
        }
        
        public int LinkTargetCount
        {
            get { return GetLinkTargetCount(); }
        }

        [IndexerName("LinkTargets")]
        public string this[int Index]
        {
            get { return GetLinkTarget(Index); }
        }
    }
}
