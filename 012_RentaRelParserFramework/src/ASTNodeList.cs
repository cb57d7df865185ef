/*
 * An ordered child list that belongs to one tree node. Each Add tells the owner about the new item
 * so the item gets its parent link. First, Last and Previous return null at the ends instead of
 * throwing, while the indexer and Items still throw for a bad index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RentaRel.ParserFramework
{
    public class ASTNodeList<TASTNodeType> : IEnumerable<ASTNodeBase<TASTNodeType>>
    {
        private readonly List<ASTNodeBase<TASTNodeType>> _list;
        /// <summary>
        /// When this is null, Add only stores the item and sets no parent.
        /// </summary>
        readonly ASTNodeBase<TASTNodeType> _parentNode;

        public ASTNodeBase<TASTNodeType> this[int index]{ get { return _list[index];}}

        public int Count()
        {
            return _list.Count;
        }

        /// <summary>
        /// Returns null on an empty list, unlike the LINQ First that throws.
        /// </summary>
        public ASTNodeBase<TASTNodeType> First()
        {
            if(_list.Count > 0)
                return _list[0];
            return null;
        }

        public ASTNodeBase<TASTNodeType> Last()
        {
            if(_list.Count > 0)
                return _list[_list.Count - 1];
            return null;
        }


        /// <summary>
        /// Returns null for the first item and for an item not in the list.
        /// </summary>
        public ASTNodeBase<TASTNodeType> Previous(ASTNodeBase<TASTNodeType> item)
        {
            int index = IndexOf(item);
            if(index != -1 && index > 0)
            {
                return this[index - 1];
            }
            return null;
        }


        public ASTNodeBase<TASTNodeType> Items(int index)
        {
            return _list[index];
        }

        public void Clear()
        {
            // Removed children keep their ParentNode.
            _list.Clear();
        }

        public bool Contains(ASTNodeBase<TASTNodeType> item)
        {
            return _list.Contains(item);
        }

        public int IndexOf(ASTNodeBase<TASTNodeType> item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// The returned index is that of the first equal item, so re-adding X to [X, Y] gives [X,
        /// Y, X] but returns 0.
        /// </summary>
        public int Add(ASTNodeBase<TASTNodeType> item)
        {
            _list.Add(item);
            _parentNode?.ChildAdded(item);
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Goes through Add so that each item is given its parent.
        /// </summary>
        public void AddRange(IEnumerable<ASTNodeBase<TASTNodeType>> items)
        {
            foreach (ASTNodeBase<TASTNodeType> item in items)
            {
                Add(item);
            }
        }

        public ASTNodeList(ASTNodeBase<TASTNodeType> parentNode)
        {
            _parentNode = parentNode;
            _list = new List<ASTNodeBase<TASTNodeType>>();
        }

        public IEnumerator<ASTNodeBase<TASTNodeType>> GetEnumerator()
        {
            return ((IEnumerable<ASTNodeBase<TASTNodeType>>) _list).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<ASTNodeBase<TASTNodeType>>) _list).GetEnumerator();
        }
    }
}
