/*
 * A generic parse-tree node that holds a parent link, a source position range and a child list
 * created on first use. Adding a child through that list calls back ChildAdded, which sets the
 * child's parent. Ancestor searches climb ParentNode one level at a time. Offset searches descend
 * through the first child whose range contains the offset. IsInvalid is worked out on each read,
 * so a node reports invalid if it or any descendant was flagged. Subclasses supply NodeType and
 * may override DisplayText, IsRoot and ChildAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaRel.ParserFramework
{
    public abstract class ASTNodeBase<TASTNodeType> : IASTNodeBase<TASTNodeType>
    {
        protected ASTNodeBase()
        {
            // An empty position has offset -1, so until a real range is assigned this node's range
            // contains only offset -1 and FindNode never picks it for a real offset.
            TextPositionRange = new TextPositionRange(TextPosition.Empty(), TextPosition.Empty());
        }

        /// <summary>
        /// Stays null until ChildNodes is first read, so ChildNodeCount and the Find methods answer
        /// without allocating a list.
        /// </summary>
        private ASTNodeList<TASTNodeType> _childNodes;

        private bool _isInvalid = false;

        public ASTNodeBase<TASTNodeType> ParentNode { get; set; }
        public ITextPositionRange TextPositionRange { get; set; }
        public bool IsInvalid
        {
            get
            {
                // Setting the flag to false does not clear invalid children, because the getter
                // checks them again on every read.
                if (_isInvalid)
                    return _isInvalid;

                if(HasChildren)
                    return ChildNodes.Any(x => x.IsInvalid);

                return _isInvalid;

            }
            set { _isInvalid = value; }
        }


        /// <summary>
        /// The list is created with this node as owner, so every Add through it sets the child's
        /// ParentNode.
        /// </summary>
        public ASTNodeList<TASTNodeType> ChildNodes => _childNodes ?? (_childNodes = new ASTNodeList<TASTNodeType>(this));

        public int ChildNodeCount => _childNodes?.Count() ?? 0;

        public bool HasChildren => ChildNodeCount > 0;

        /// <summary>
        /// An override that skips the base call leaves ParentNode unset, and then FindFirstAncestor
        /// cannot climb past that child.
        /// </summary>
        public virtual void ChildAdded(ASTNodeBase<TASTNodeType> child)
        {
            child.ParentNode = this;
        }

        public bool IsType(TASTNodeType nodeType)
        {
            return Equals(NodeType(), nodeType);
        }

        public abstract TASTNodeType NodeType();

        /// <summary>
        /// The search starts at the parent, so this node is never returned even when it matches; it
        /// returns null once the root is passed.
        /// </summary>
        public ASTNodeBase<TASTNodeType> FindFirstAncestor(TASTNodeType aType)
        {
            if (ParentNode == null)
                return null;

            if (!ParentNode.IsType(aType))
                return ParentNode.FindFirstAncestor(aType);


            return ParentNode;
        }

        public ASTNodeBase<TASTNodeType> FindFirstAncestor(IList<TASTNodeType> aType)
        {
            if (ParentNode == null)
                return null;

            if (!aType.Any(type => ParentNode.IsType(type)))
                return ParentNode.FindFirstAncestor(aType);


            return ParentNode;
        }


        /// <summary>
        /// Follows only the first matching child at each level and returns the deepest node of the
        /// type on that path; e.g. for path A(X) then B(Y) then C(Z) and type X, C and B do not
        /// match, so A is returned.
        /// </summary>
        public ASTNodeBase<TASTNodeType> FindDescendant(int offset, TASTNodeType aType)
        {
            if (_childNodes == null || !_childNodes.Any())
                return null;


            ASTNodeBase<TASTNodeType> node = FindNode(offset);
            if (node == null)
                return null;


            ASTNodeBase<TASTNodeType> nestedNode = node.FindDescendant(offset, aType);
            if (nestedNode != null)
                return nestedNode;


            return node.IsType(aType) ? node : null;

        }

        /// <summary>
        /// Only direct children are checked, in list order, and Contains includes both ends, so an
        /// offset on the boundary of two adjacent children goes to the earlier one.
        /// </summary>
        public ASTNodeBase<TASTNodeType> FindNode(int offset)
        {
            if (_childNodes != null && _childNodes.Any())
            {
                return _childNodes.FirstOrDefault(item => item.TextPositionRange.Contains(offset));
            }

            return null;
        }

        public ASTNodeBase<TASTNodeType> FindNodeRecursive(int offset)
        {
            if (_childNodes == null || !_childNodes.Any())
                return null;

            ASTNodeBase<TASTNodeType> node = FindNode(offset);
            if (node == null)
                return null;

            ASTNodeBase<TASTNodeType> nestedNode = node.FindNodeRecursive(offset);
            // Returns the deepest node on the path; null comes back only when no direct child
            // contains the offset.
            return nestedNode ?? node;
        }

        public virtual string DisplayText => "";

        public virtual bool IsRoot()
        {
            return false;
        }

        /// <summary>
        /// True when the node's offset range contains the offset, both ends inclusive.
        /// </summary>
        public bool IntersectsWith(int offset)
        {
            return TextRange.IntersectsWith(offset);
        }

        /// <summary>
        ///   Gets the absolute text range for the member.
        /// </summary>
        public TextRange TextRange
        {
            get
            {
                // A new TextRange is built on every read, so changing it does not change the node.
                return new TextRange(TextPositionRange.StartPosition.Offset, TextPositionRange.EndPosition.Offset);
            }
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
