/*
 * Passes input through without change: bytes are cloned and a single node is deep-cloned, while a
 * list gets a new list object plus a copy of the reference array. Each TransformData call first
 * clears earlier results and then returns 1, 2 or 4, the tdt value for the output field it fills.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBEncoding;
using SBStrUtils;
namespace SBXMLTransform
{
    /// <summary>
    /// This class does nothing at all - simply copies the input to the output.
    /// </summary>
 
    public class TElXMLNullTransform : TElXMLTransform
    {
        public new class MetaClass : TElXMLTransform.MetaClass
        {
            internal static readonly TElXMLNullTransform.MetaClass fInstance = new TElXMLNullTransform.MetaClass();
            public MetaClass()
            {
            }

            public static TElXMLNullTransform.MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLNullTransform);
                }
            }

            public override object @new()
            {
                return new TElXMLNullTransform();
            }

            public override string GetDefaultTransformAlgorithmURI()
            {
                return "http://www.w3.org/2000/09/xmldsig#null";
            }

            public override bool IsTransformAlgorithmSupported(string Algorithm)
            {
                return Algorithm == "http://www.w3.org/2000/09/xmldsig#null";
            }
        }

        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLNullTransform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
        }

        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return TElXMLNullTransform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
        }

        public override short TransformData(byte[] Data)
        {
            ClearData();
            short result = 1;
            FTransformedData = SBUtils.__Global.CloneArray(Data);
            return result;
        }

        /// <summary>
        /// A null Node returns 2 with every output still cleared. When Reference is null, the input
        /// node's parent is stored as the reference.
        /// </summary>
        public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
        {
            ClearData();
            short result = 2;
            if(Node == null) return result;
            FTransformedNode = Node.CloneNode(true);
            if (Reference != null) FReferenceNode = Reference;
            else FReferenceNode = Node.ParentNode;
            return result;
        }
        /// <summary>
        /// A null or empty list returns 4 with outputs cleared. The new list is built over the
        /// parent of the first input node, and references are copied entry by entry, so later
        /// changes to the caller's array do not reach FReferenceNodes.
        /// </summary>
        public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
        {
            ClearData();
            int i;
            short result = 4;
            if ((Nodes == null) || (Nodes.Length <= 0)) return result;

            FTransformedNodes = new TElXMLDOMNodeList(Nodes.get_Item(0).ParentNode, false);

            int Count = (Reference != null) ? Reference.Length : 0;
            if (Count > 0)
            {
                FReferenceNodes = new TElXMLDOMNode[Count];
                int stop = Count - 1;
                i = 0;
                if (i <= stop)
                do{
                    FReferenceNodes[i] = Reference[i];
                   i++;
                }while (i != stop + 1);
            }
            return result;
        }
        public override TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLNullTransform.MetaClass.fInstance;
        }

        /// <summary>
        /// The property set is not copied, because the constructor already sets the same one.
        /// </summary>
        protected internal override TElXMLTransform Clone()
        {
            TElXMLTransform result;
            result = new TElXMLNullTransform();
            result.FTransformAlgorithmURI = FTransformAlgorithmURI;
            result.XMLElement = FXMLElement;
            return result;
        }
		
        /// <summary>
        /// Reports true only when the other transform is also a TElXMLNullTransform; ReverseOrder
        /// does not change the answer.
        /// </summary>
        protected internal override bool ConcatTransforms(TElXMLTransform Transform, bool ReverseOrder)
        {
            bool result;
            if (Transform is TElXMLNullTransform) result = true;
            else result = false;
            return result;
        }

        public TElXMLNullTransform() : base()
        {
            // Declares binary and single-node support; tdtNodes is not in the set.
            FTransformProperties = new SBUtils.TElSet(new object[]{(short)__Global.tdtBinary, (short)__Global.tdtNode});
        }
    }
}
