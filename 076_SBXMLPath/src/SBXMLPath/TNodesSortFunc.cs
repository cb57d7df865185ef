/*
 * Orders XML DOM nodes in document order as an IComparer. For each node, Compare builds the chain
 * of ancestors from the root down to the node, reaching an attribute's parent through its owner
 * element. It then finds where the two chains first differ. An ancestor sorts before its
 * descendants, and an attribute sorts before a non-attribute at the same point. Otherwise, nodes
 * under the same parent are ordered by RelativeIndex.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLPath {
	internal class TNodesSortFunc: System.Collections.IComparer {
        /// <summary>
        /// Passes the value through an object local because the ref argument must be typed object,
        /// then writes it back to the typed variable.
        /// </summary>
        private static void FreeAndNil<T>(ref T Obj) where T : class {
            object Tmp = Obj;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            Obj = (T)Tmp;
        }

		public int Compare(object Item1, object Item2) {
            int Result;
            TElXMLDOMNode N1, N2;
            ArrayList Path1, Path2;
            int I;

            N1 = Item1 as TElXMLDOMNode;
            N2 = Item2 as TElXMLDOMNode;

            // Identical references are equal, which skips building the paths.
            if ((object)N1 == (object)N2) {
                Result = 0;
                return Result;
            }

            Path1 = new ArrayList();
            while (N1 != null) {
                Path1.Insert(0, N1);
                // NodeType 2 is the DOM attribute type, so an attribute's chain continues through
                // its owner element. A node that is its own parent ends the walk, just as a null
                // parent does.
                if (N1.NodeType == 2)
                    N1 = ((TElXMLDOMAttr)N1).OwnerElement;
                else
                if ((object)N1 == (object)N1.ParentNode)
                    N1 = null;
                else
                    N1 = N1.ParentNode;
            }

            Path2 = new ArrayList();
            while (N2 != null) {
                Path2.Insert(0, N2);
                if (N2.NodeType == 2)
                    N2 = ((TElXMLDOMAttr)N2).OwnerElement;
                else
                if ((object)N2 == (object)N2.ParentNode)
                    N2 = null;
                else
                    N2 = N2.ParentNode;
            }

            I = 0;    
            // Entries are compared by reference, because ArrayList returns object. Example: paths
            // [r, e, x] and [r, e, y, z] stop at I = 2, so x and y decide the order.
            while ((I < Path1.Count) && (I < Path2.Count) && (Path1[I] == Path2[I]))
                I++;

            // With no shared root, only an attribute-rooted chain facing a non-attribute one gets
            // an order; any other pair compares equal.
            if (I == 0) {
                if (((TElXMLDOMNode)Path1[0]).NodeType == 2 && ((TElXMLDOMNode)Path2[0]).NodeType != 2)
                    Result = -1;
                else
                if (((TElXMLDOMNode)Path2[0]).NodeType == 2 && ((TElXMLDOMNode)Path1[0]).NodeType != 2)
                    Result = 1;
                else
                    Result = 0;
                FreeAndNil(ref Path1);
                FreeAndNil(ref Path2);
                return Result;
            }

            // If one chain ends at I, its last node is an ancestor or owner element of the other
            // node, so it sorts first.
            if (I == Path1.Count)
                Result = -1;
            else
            if (I == Path2.Count)
                Result = 1;
            else
            if (((TElXMLDOMNode)Path1[I]).NodeType == 2 && ((TElXMLDOMNode)Path2[I]).NodeType != 2)
                Result = -1;
            else
            if (((TElXMLDOMNode)Path1[I]).NodeType != 2 && ((TElXMLDOMNode)Path2[I]).NodeType == 2)
                Result = 1;
            else
            if (((TElXMLDOMNode)Path1[I]).NodeType == 2 && ((TElXMLDOMNode)Path2[I]).NodeType == 2) {
                // Two attributes, or two non-attribute nodes, that diverge at the same point are
                // ordered by RelativeIndex.
                Result = 0;
                if (((TElXMLDOMNode)Path1[I]).RelativeIndex < ((TElXMLDOMNode)Path2[I]).RelativeIndex)
                    Result = -1;
                else
                if (((TElXMLDOMNode)Path1[I]).RelativeIndex > ((TElXMLDOMNode)Path2[I]).RelativeIndex)
                    Result = 1;
            }
            else {
                Result = 0;
                if (((TElXMLDOMNode)Path1[I]).RelativeIndex < ((TElXMLDOMNode)Path2[I]).RelativeIndex)
                    Result = -1;
                else
                if (((TElXMLDOMNode)Path1[I]).RelativeIndex > ((TElXMLDOMNode)Path2[I]).RelativeIndex)
                    Result = 1;
            }
	
            FreeAndNil(ref Path1);
            FreeAndNil(ref Path2);
            
            return Result;
        }

    }
}
