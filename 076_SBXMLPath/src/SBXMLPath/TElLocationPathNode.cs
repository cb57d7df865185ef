/*
 * Picks the parser for a location path after trimming both ends. An empty query gives null, a
 * leading '/' goes to the absolute-path parser, and anything else goes to the relative-path
 * parser, whose node is returned as it is.
 */
using SBXMLCore;

namespace SBXMLPath
{
    public class TElLocationPathNode : TElXPathNode
    {

        public TElLocationPathNode(TElXPath XPath): base(XPath)
        {

        }
        
        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            sQuery = CutSpaceTail(CutSpaceHead(sQuery));
            TElXPathNode LocPath = null;

            if (sQuery.Length == 0)
            {
                return LocPath;
            }

            if (sQuery[0] == '/')
            {
                LocPath = TElAbsoluteLocationPathNode.CreateNode(sQuery, XPath);
            }
            else
            {
                LocPath = TElRelativeLocationPathNode.CreateNode(sQuery, XPath);
            }

            return LocPath;
        }


    }
}
