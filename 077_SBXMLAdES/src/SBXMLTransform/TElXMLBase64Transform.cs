/*
 * Implements the base64 transform for byte, node and node-list input, and every overload leaves
 * its output in FTransformedData. By default the input is treated as base64 text and decoded. With
 * OldMode set, node input is first canonicalized and the resulting bytes are encoded to base64
 * instead. The node overloads gather bytes and hand them to the byte overload, which does the
 * conversion and raises 725511 on failure.
 */
using System;
using SBXMLCore;
using SBUtils;
using SBEncoding;
using SBXMLDefs;
using SBStrUtils;
using SBXMLUtils;

namespace SBXMLTransform
{
    /// <summary>
    /// This class implements the Base64 (RFC 2045-2049) transform.
    /// </summary>
    public class TElXMLBase64Transform : TElXMLTransform
    {
        public new class MetaClass : TElXMLTransform.MetaClass
        {
            /// <summary>
            /// Single metaclass shared by the static helpers and GetMetaClass, and registered by
            /// __Global.Initialize.
            /// </summary>
            internal static readonly TElXMLBase64Transform.MetaClass fInstance = new TElXMLBase64Transform.MetaClass();
            public MetaClass()
            {
            }

            public static TElXMLBase64Transform.MetaClass Instance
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
                    return typeof(TElXMLBase64Transform);
                }
            }

            public override object @new()
            {
                return new TElXMLBase64Transform();
            }

            public override string GetDefaultTransformAlgorithmURI()
            {
                return "http://www.w3.org/2000/09/xmldsig#base64";
            }

            public override bool IsTransformAlgorithmSupported(string Algorithm)
            {
                return Algorithm == "http://www.w3.org/2000/09/xmldsig#base64";
            }
        }

        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLBase64Transform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
        }

        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return TElXMLBase64Transform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
        }

        /// <summary>
        /// Returns 1, the tdtBinary value, whenever it does not throw. Null or empty input gives an
        /// empty output with no encoding or decoding.
        /// </summary>
        public override short TransformData(byte[] Data)
        {
            ClearData();
            int l;
            short result = 1;
            if (((Data != null) ? Data.Length : 0) <= 0)
            {
                SBUtils.__Global.SetLength(ref FTransformedData, 0);
                return result;
            }
            
            if (FOldMode)
            {
                // Each codec is called twice: the first call, made with l at 0, obtains a length
                // in l, the buffer is sized to it, and only the second call's outcome is checked
                // before the final trim to l.
                l = 0;
                SBEncoding.__Global.Base64Encode(Data, ref FTransformedData, ref l, false);
                SBUtils.__Global.SetLength(ref FTransformedData, l);
                if (!SBEncoding.__Global.Base64Encode(Data, ref FTransformedData, ref l, false)) throw new EElXMLTransformError(725511, __Global.SXMLFailedBase64Transform);
                SBUtils.__Global.SetLength(ref FTransformedData, l);
            }
            else
            {
                l = 0;
                SBEncoding.__Global.Base64Decode(Data, ref FTransformedData, ref l);
                SBUtils.__Global.SetLength(ref FTransformedData, l);
                // Base64Decode reports failure with a non-zero return, while Base64Encode above
                // returns a bool.
                if (SBEncoding.__Global.Base64Decode(Data, ref FTransformedData, ref l) != 0) throw new EElXMLTransformError(725511, __Global.SXMLFailedBase64Transform);
                SBUtils.__Global.SetLength(ref FTransformedData, l);
            }

            return result;
        }

        /// <summary>
        /// New mode decodes an element's text or the data of a node of type 3 or 4; any other node
        /// kind, such as a comment, reaches the byte overload as null and yields empty output. Old
        /// mode encodes the node's cmCanonical form.
        /// </summary>
        public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
        {
            short result;
            if (FOldMode) result = TransformData(__Global.TransformNodeToData(Node, Reference, __Global.cmCanonical));
            else if (Node is TElXMLDOMElement) result = TransformData(SBUtils.__Global.BytesOfString(SBXMLUtils.__Global.GetTextFromXMLElement(Node as TElXMLDOMElement)));
            else if ((Node.NodeType == 3) || (Node.NodeType == 4)) result = TransformData(SBUtils.__Global.BytesOfString((Node as TElXMLDOMCharacterData).Data));
            else result = TransformData((byte[]) null);
            return result;
        }
		
        public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
        {
            string All = "";
            int i;
            short result;
            // New mode joins the text of element and character-data entries in list order and
            // skips all others, so text "ab" followed by an element holding "cd" is decoded as the
            // single string "abcd". Nodes must not be null on this path.
            if (FOldMode) result = TransformData(__Global.TransformNodesToData(Nodes, Reference, __Global.cmCanonical, ""));
            else
            {
                All = "";
                try{
                    int stop = Nodes.Length - 1;
                    i = 0;
                    if (i <= stop)
                    do{
                        if (Nodes.get_ItemDefault(i) is TElXMLDOMElement) All += SBXMLUtils.__Global.GetTextFromXMLElement(Nodes.get_ItemDefault(i) as TElXMLDOMElement);
                        else if ((Nodes.get_ItemDefault(i).NodeType == 3) || (Nodes.get_ItemDefault(i).NodeType == 4)) All += (Nodes.get_ItemDefault(i) as TElXMLDOMCharacterData).Data;
                       i++;
                    }while (i != stop + 1);
                    result = TransformData(SBUtils.__Global.BytesOfString(All));
                } 
			finally{
				SBUtils.__Global.ReleaseString(ref All);
			}
        }
        return result;
    }

        public override TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLBase64Transform.MetaClass.fInstance;
        }

        /// <summary>
        /// False, the default, means decoding; true selects the encoding behaviour. Clone carries
        /// the value over.
        /// </summary>
        internal bool OldMode
        {
            get
            {
                return FOldMode;
            }

            set
            {
                FOldMode = value;
            }
        }
        
        protected internal bool FOldMode;

        /// <summary>
        /// Copies the algorithm URI, XML element and mode, but no transformed output.
        /// </summary>
        protected internal override TElXMLTransform Clone()
        {
            TElXMLTransform result;
            result = new TElXMLBase64Transform();
            result.FTransformAlgorithmURI = FTransformAlgorithmURI;
            result.XMLElement = FXMLElement;
            ((result) as TElXMLBase64Transform).FOldMode = FOldMode;
            return result;
        }

        public TElXMLBase64Transform() : base()
        {
            // The property set stays empty, so this transform declares no tdt flags.
            FTransformProperties = new SBUtils.TElSet(new object[]{});
            FOldMode = false;
        }
    }

}
