/*
 * Joins a group of DOM nodes into one character-data node whose value is their combined text. Add
 * collects the nodes, and CanAdd can check first that a candidate has the same parent object as
 * every node already held. GetNodeValue joins the text of the nodes, turning entity references
 * into characters, and AppendTo copies the nodes into a node set. The instance owns the FNodes
 * list and releases it in Destroy; setting the value or cloning throws.
 */
using System.Collections.Generic;
using System.Collections;
using System.Runtime;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Reflection.Emit;
using System.ComponentModel.Design;
using SBStrUtils;
using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLConsts;
using SBXMLCore;

namespace SBXMLPath
{
    internal class TElXPathCompoundTextNode : TElXMLDOMCharacterData
    {

        /// <summary>
        /// Grouped nodes in the order they were added; GetNodeValue and AppendTo both walk them in
        /// that order.
        /// </summary>
        protected internal System.Collections.ArrayList FNodes;


        protected internal override int GetNodeType()
        {
            return (int) SBXMLConsts.TXMLNodeType.ntXPathCompoundText;
        }

        protected internal override string GetLocalName()
        {
            return "#xpath-compound-text";
        }

        protected internal override short GetDelayLoadModeType()
        {
            return GetDataAndContents;
        }

        protected internal override string GetNodeValue()
        {
            TElXMLDOMNode TempNode;
            int i;
            string Str;
            string Res;
  
            Res = SBXMLDefs.__Global.EmptyXMLString;
            for (int stop = FNodes.Count - 1, i_ = 0; i_ <= stop; i_++)
            {
                i = i_;
                TempNode = ((TElXMLDOMNode)(FNodes[i]));
                if (TempNode.NodeType == (int) SBXMLConsts.TXMLNodeType.ntText ||
                    TempNode.NodeType == (int) SBXMLConsts.TXMLNodeType.ntCDATASection)
                {
                    // An unloaded text or CDATA node is reloaded first so that Data holds its text
                    // before it is appended.
                    if (!(TempNode as TElXMLDOMCharacterData).Loaded)
                        (TempNode as TElXMLDOMCharacterData).ReloadData(GetDataAndContents);
                    Res += (TempNode as TElXMLDOMCharacterData).Data;
                }
                else if (TempNode.NodeType == (int) SBXMLConsts.TXMLNodeType.ntEntityReference)
                {
                    // For an entity reference, NodeValue holds the entity name, and the five
                    // predefined names map to their characters, e.g. "amp" gives "&".
                    Str = TempNode.NodeValue;
                    if (Str == "apos") Res += "\'";
                    else if (Str == "amp") Res += "&";
                    else if (Str == "lt") Res += "<";
                    else if (Str == "gt") Res += ">";
                    else if (Str == "quot") Res += "\"";
                    else if (SBStrUtils.__Global.StrToIntDef(Str, -1) >= 0)
                    {
                        // A name that parses as a non-negative integer is treated as a character
                        // code, e.g. "65" gives "A"; the ushort cast keeps only the low 16 bits.
                        // Any other name is written back as "&name;".
                        Str = new string(((char) (ushort) (SBStrUtils.__Global.StrToInt(Str))), 1);
                        Res += Str;
                    }
                    else
                        Res += ("&" + Str + ";");
                }
                else
                    Res += TempNode.NodeValue;
            }
            return Res;
        }

        protected internal override void SetNodeValue(string aValue)
        {
            // The joined value cannot be split back across the grouped nodes, so assignment is
            // refused.
            throw
                new SBUtils.EElNotImplementedError("NodeValue setter is not implemented");
        }

        public TElXPathCompoundTextNode() : base(null)
        {
            // The list starts empty, so CanAdd accepts the first node offered.
            FNodes = new System.Collections.ArrayList();
        }

        public override void Destroy()
        {
            // FreeAndNil takes an object by ref, so the list passes through a local and the nulled
            // result is written back, which leaves FNodes null.
            object TempObject = FNodes;
            SBUtils.__Global.FreeAndNil(ref TempObject);
            FNodes = (System.Collections.ArrayList)(TempObject);
            base.Destroy();
        }

        public void AppendTo(TElXMLNodeSet List)
        {
            TElXMLDOMNode TempNode;
            int i;
            for (int stop = FNodes.Count - 1, i_ = 0; i_ <= stop; i_++)
            {
                i = i_;
                TempNode = ((TElXMLDOMNode)(FNodes[i]));
                // The nodes themselves are added to the set, not copies, and they also stay in
                // this group.
                List.Add(TempNode);
            }
        }

        public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
        {
            throw new SBUtils.EElNotImplementedError("CloneNode method is not implemented");
        }

        public void Add(TElXMLDOMNode Node)
        {
            FNodes.Add(Node);
        }

        public bool CanAdd(TElXMLDOMNode TestNode)
        {
            TElXMLDOMNode TempNode;
            int i;
            bool Result;
            Result = true;
            // With no nodes yet, any node is accepted; the first one added then fixes the parent
            // that later nodes must match.
            if (FNodes.Count == 0) return Result;
            for (int stop = FNodes.Count - 1, i_ = 0; i_ <= stop; i_++)
            {
                i = i_;
                TempNode = ((TElXMLDOMNode)(FNodes[i]));
                // Parents are compared by reference, so they must be the same object.
                if (!object.ReferenceEquals(TempNode.ParentNode, TestNode.ParentNode))
                {
                    Result = false;
                    return Result;
                }
            }
            return Result;
        }
    }
}
