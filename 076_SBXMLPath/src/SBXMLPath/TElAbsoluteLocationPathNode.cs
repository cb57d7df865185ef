/*
 * Builds and evaluates an XPath path that starts at the document root. CreateNode rewrites the
 * leading slash, hands the rest to the relative-path parser, and moves the resulting step nodes
 * into a new absolute node. GetResList climbs from the first context node to its topmost ancestor.
 * It then feeds that one node through the steps in order, each step's output becoming the next
 * step's input.
 */
using SBXMLCore;
using SBUtils;

namespace SBXMLPath
{
    public class TElAbsoluteLocationPathNode : TElXPathNode
    {

        public TElAbsoluteLocationPathNode(TElXPath XPath): base(XPath)
        {
            m_iNodeType = 5;// prAbsoluteLocationPath
        }
        
        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            int I = 0;
            sQuery = CutSpaceHead(sQuery);
            TElXPathNode RLocPath, LocPath = null;

            // The first character is taken to be '/', since TElLocationPathNode only calls here
            // for such text; a second '/' marks the "//" abbreviation.
            if ((sQuery.Length > 1) && (sQuery[1] == '/'))
            {
                // For "//a" the text becomes "descendant-or-self::node()/a": the first slash is
                // replaced by the expanded step, and the second stays as the step separator.
                sQuery = "descendant-or-self::node()" + __Global.XElCopy(sQuery, 1, sQuery.Length - 1);
            }
            else 
            {
                sQuery = __Global.XElCopy(sQuery, 1, sQuery.Length - 1);
            }

            // A lone "/" leaves an empty string, which is replaced by "." so the path selects the
            // root node itself.
            if (sQuery == "")
            {
                sQuery = ".";
            }

            RLocPath = TElRelativeLocationPathNode.CreateNode(sQuery, XPath);
            if (RLocPath != null)
            {
                LocPath = new TElAbsoluteLocationPathNode(XPath);
                // The steps are moved rather than copied, and the relative node's list is cleared
                // before DestroyNode so the moved steps are not in what it is given.
                for (I = 0; I <= RLocPath.m_listChilds.Count - 1; I++)
                    LocPath.m_listChilds.Add(RLocPath.m_listChilds[I]);
                RLocPath.m_listChilds.Clear();
                DestroyNode(RLocPath);
            }

            return LocPath;
        }

        public ArrayList GetResList(ArrayList List)
        {
            ArrayList Result = null;
            if (List.Count == 0)
            {
                return Result;
            }
            
            ArrayList res_list, tmp_list;
            int I;
            object obj;

            res_list = new ArrayList();
            TElXMLDOMNode tmp_node = List[0] as TElXMLDOMNode;
            // Only the first context node is used to find the root; the other nodes in List do not
            // affect the result.
            while (tmp_node.ParentNode != null)
            {
                tmp_node = tmp_node.ParentNode;
            }
            res_list.Add(tmp_node);
            Result = null;

            tmp_list = res_list;
            // Each intermediate list is freed once the next step has produced its output, and a
            // null from any step makes the whole result null.
            for(I = 0; I <= m_listChilds.Count - 1; I++)
            {
                res_list = tmp_list;
                tmp_list = (m_listChilds[I] as TElStepNode).GetResList(res_list);
                obj = res_list;
                SBUtils.__Global.FreeAndNil(ref obj);
                res_list = null;
                if (tmp_list == null)
                {
                    return Result;
                }
            }

            return tmp_list;
        }
    }
}
