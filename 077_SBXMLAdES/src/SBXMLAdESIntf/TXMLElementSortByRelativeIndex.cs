/*
 * Orders DOM elements by ascending RelativeIndex for sorting with a non-generic comparer; the
 * result is the difference of the two indexes, so its sign gives the order.
 */
using System.Collections.Generic;
using SBXMLAdES;
using SBUtils;
using System.Collections;
using SBConstants;
using SBX509;
using SBStrUtils;
using SBPKCS12;
using SBCRL;
using SBOCSPCommon;
using SBOCSPClient;
using SBXMLCore;
using SBXMLDefs;
using SBTSPClient;
using SBPKCS7;
using SBASN1Tree;
using SBCrypto;
using SBSHA;
using SBSHA2;


namespace SBXMLAdESIntf
{
    internal class TXMLElementSortByRelativeIndex : System.Collections.IComparer
    {
        public int Compare(object X, object Y)
        {

            return ((X as TElXMLDOMElement).RelativeIndex - (Y as TElXMLDOMElement).RelativeIndex);

        }
    }

}
