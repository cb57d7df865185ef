using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBXMLAdES
{
#if !SB_NO_XML_ADES

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLSignatureProductionPlace : TElXMLAdESElement
    {
        protected string FPostalCode;
        protected string FStateOrProvince;
        protected string FCountryName;
        protected string FCity;

        public TElXMLSignatureProductionPlace(short AVersion) :
            this(AVersion, "SignatureProductionPlace")
        { }

        public TElXMLSignatureProductionPlace(short AVersion, string AName) :
            base(AVersion, AName)
        {


        }

        public override void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLSignatureProductionPlace))
                throw new SBXMLDefs.EElXMLAdESError("Invalid type cast");
            base.Assign(Source);
            FCity = (Source as TElXMLSignatureProductionPlace).FCity;
            FStateOrProvince = (Source as TElXMLSignatureProductionPlace).FStateOrProvince;
            FPostalCode = (Source as TElXMLSignatureProductionPlace).FPostalCode;
            FCountryName = (Source as TElXMLSignatureProductionPlace).FCountryName;
        }

        public override void Clear()
        {
            base.Clear();
            FCity = "";
            FStateOrProvince = "";
            FPostalCode = "";
            FCountryName = "";
        }

        public override bool IsEmpty()
        {
            return ((((FCity == null) || (FCity.Length == 0)) && ((FStateOrProvince == null) || (FStateOrProvince.Length == 0))) && ((FPostalCode == null) || (FPostalCode.Length == 0))) && ((FCountryName == null) || (FCountryName.Length == 0));
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
            if (!(Element is SBXMLCore.TElXMLDOMElement) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) || (Element.NamespaceURI != FNamespaceURI))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            FXMLElement = Element;

            SBXMLCore.TElXMLDOMElement el = SBXMLSec.__Global.FindChildElementXAdES(Element, "City", FNamespaceURI);
            if (el != null)
                FCity = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);

            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "StateOrProvince", FNamespaceURI);
            if (el != null)
                FStateOrProvince = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);

            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "PostalCode", FNamespaceURI);
            if (el != null)
                FPostalCode = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);

            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "CountryName", FNamespaceURI);
            if (el != null)
                FCountryName = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement el;
            SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Result;

            if (FCity != null && FCity.Length > 0)
            {
                el = Document.CreateElementNS(FNamespaceURI, "City");
                if (Formatter != null)
                    Formatter.AppendElementWithText(Result, el, FCity, 0);
                else
                {
                    SBXMLSec.__Global.AddTextToXMLElement(FCity, el);
                    Result.AppendChild(el);
                }
            }

            if (FStateOrProvince != null && FStateOrProvince.Length > 0)
            {
                el = Document.CreateElementNS(FNamespaceURI, "StateOrProvince");
                if (Formatter != null)
                    Formatter.AppendElementWithText(Result, el, FStateOrProvince, 0);
                else
                {
                    SBXMLSec.__Global.AddTextToXMLElement(FStateOrProvince, el);
                    Result.AppendChild(el);
                }
            }

            if (FPostalCode != null && FPostalCode.Length > 0)
            {
                el = Document.CreateElementNS(FNamespaceURI, "PostalCode");
                if (Formatter != null)
                    Formatter.AppendElementWithText(Result, el, FPostalCode, 0);
                else
                {
                    SBXMLSec.__Global.AddTextToXMLElement(FPostalCode, el);
                    Result.AppendChild(el);
                }
            }

            if (FCountryName != null && FCountryName.Length > 0)
            {
                el = Document.CreateElementNS(FNamespaceURI, "CountryName");
                if (Formatter != null)
                    Formatter.AppendElementWithText(Result, el, FCountryName, 0);
                else
                {
                    SBXMLSec.__Global.AddTextToXMLElement(FCountryName, el);
                    Result.AppendChild(el);
                }
            }


            return Result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        // properties

        public string City
        {
            get
            {
                return FCity;
            }

            set
            {
                FCity = value;
            }

        }

        public string StateOrProvince
        {
            get
            {
                return FStateOrProvince;
            }

            set
            {
                FStateOrProvince = value;
            }

        }

        public string PostalCode
        {
            get
            {
                return FPostalCode;
            }

            set
            {
                FPostalCode = value;
            }

        }

        public string CountryName
        {
            get
            {
                return FCountryName;
            }

            set
            {
                FCountryName = value;
            }

        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
            {}

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLSignatureProductionPlace);
                }
            }

            public override object @new(short AVersion, string AName)
            {
                return new TElXMLSignatureProductionPlace(AVersion, AName);
            }

            public override object @new(short AVersion)
            {
                return new TElXMLSignatureProductionPlace(AVersion);
            }
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLCertifiedRole : TElXMLEncapsulatedPKIData
    {
        public TElXMLCertifiedRole(short AVersion) :
            base(AVersion, "CertifiedRole")
        { }

        public TElXMLCertifiedRole(short AVersion, string AName) :
            base(AVersion, AName)
        { }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
        {
            protected internal MetaClass()
            { }

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLCertifiedRole);
                }
            }

            public override object @new(short AVersion, string AName)
            {
                return new TElXMLCertifiedRole(AVersion, AName);
            }

            public override object @new(short AVersion)
            {
                return new TElXMLCertifiedRole(AVersion);
            }
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLClaimedRole : TElXMLAnyType
    {
        public TElXMLClaimedRole(short AVersion) :
            base(AVersion, "ClaimedRole")
        { }

        public TElXMLClaimedRole(short AVersion, string AName) :
            base(AVersion, AName)
        { }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAnyType.MetaClass
        {
            protected internal MetaClass()
            { }

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLClaimedRole);
                }
            }

            public override object @new(short AVersion, string AName)
            {
                return new TElXMLClaimedRole(AVersion, AName);
            }

            public override object @new(short AVersion)
            {
                return new TElXMLClaimedRole(AVersion);
            }
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLClaimedRolesList : TElXMLAnyTypeList
    {
        public int AddText(short AVersion, SBXMLCore.TElXMLDOMDocument OwnerDocument, string Text)
        {
            TElXMLClaimedRole elm = new TElXMLClaimedRole(AVersion);
            elm.Value = OwnerDocument.CreateElement("temp");
            elm.Value.AppendChild(OwnerDocument.CreateTextNode(Text));
            return Add(elm);
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLSignerRole : TElXMLAdESElement
    {
        protected TElXMLClaimedRolesList FClaimedRoles;
        protected TElXMLEncapsulatedPKIDataList FCertifiedRoles;

        public TElXMLSignerRole(short AVersion) :
            this(AVersion, "SignerRole")
        { }

        public TElXMLSignerRole(short AVersion, string AName) :
            base(AVersion, AName)
        {
            FClaimedRoles = new TElXMLClaimedRolesList();
            FCertifiedRoles = new TElXMLEncapsulatedPKIDataList();
        }

        public override void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLSignerRole))
                throw new SBXMLDefs.EElXMLAdESError("Invalid type cast");
            base.Assign(Source);
            FClaimedRoles.Assign((Source as TElXMLSignerRole).FClaimedRoles, FVersion);
            FCertifiedRoles.Assign((Source as TElXMLSignerRole).FCertifiedRoles, FVersion);
        }

        public override void Clear()
        {
            base.Clear();
            FClaimedRoles.Clear();
            FCertifiedRoles.Clear();
        }

        public override bool IsEmpty()
        {
            return (FClaimedRoles.Count == 0) && (FCertifiedRoles.Count == 0);
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

            if (!(Element is SBXMLCore.TElXMLDOMElement) || 
              (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
              (Element.NamespaceURI != FNamespaceURI))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            FXMLElement = Element;

            SBXMLCore.TElXMLDOMElement el = SBXMLSec.__Global.FindChildElementXAdES(Element, "ClaimedRoles", FNamespaceURI);
            if (el != null)
            {
                SBXMLCore.TElXMLDOMNode child = el.FirstChild;
                while (child != null)
                {
                    if ((child.NodeType == SBXMLCore.TXMLNodeType.ntElement) && (SBUtils.__Global.LowerCase(child.LocalName) == "claimedrole"))
                    {
                      TElXMLClaimedRole cm = new TElXMLClaimedRole(FVersion);
                      try
                      {
                         cm.LoadFromXML(child as SBXMLCore.TElXMLDOMElement);
                         FClaimedRoles.Add(cm);
                      } catch
                      {
                         object fr = cm;
                         SBUtils.__Global.FreeAndNil(ref fr);
                         cm = fr as TElXMLClaimedRole;
                         throw;
                      }
                    }
                    child = child.NextSibling;
                }
            }

            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertifiedRoles", FNamespaceURI);
            if (el != null)
            {
                SBXMLCore.TElXMLDOMNode child = el.FirstChild;
                while (child != null)
                {
                    if ((child.NodeType == SBXMLCore.TXMLNodeType.ntElement) && (SBUtils.__Global.LowerCase(child.LocalName) == "certifiedrole"))
                    {
                      TElXMLCertifiedRole cm = new TElXMLCertifiedRole(FVersion);
                      try
                      {
                         cm.LoadFromXML(child as SBXMLCore.TElXMLDOMElement);
                         FCertifiedRoles.Add(cm);
                      } catch
                      {
                         object fr = cm;
                         SBUtils.__Global.FreeAndNil(ref fr);
                         cm = fr as TElXMLCertifiedRole;
                         throw;
                      }
                    }
                    child = child.NextSibling;
                }
            }
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement el;
            SBXMLCore.TElXMLDOMElement sub, Result;
            sub = null;
            Result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Result;

            if (FClaimedRoles.Count > 0)
            {
                sub = Document.CreateElementNS(FNamespaceURI, "ClaimedRoles");
                if (Formatter != null)
                    Formatter.Push(Result);
                for (int i = 0, _stop = FClaimedRoles.Count - 1; i <= _stop; i++)
                {
                    #region Setting name

                    FClaimedRoles[i].FName = "ClaimedRole";

                    #endregion

                    if (Formatter != null)
                        Formatter.AppendElement(sub, FClaimedRoles[i], Document);
                    else
                    {
                        el = FClaimedRoles[i].SaveToXML(Document);
                        sub.AppendChild(el);
                    }
                }
                
                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Result, sub);
                }
                else
                    Result.AppendChild(sub);
            }

            if (FCertifiedRoles.Count > 0)
            {
                sub = Document.CreateElementNS(FNamespaceURI, "CertifiedRoles");
                if (Formatter != null)
                    Formatter.Push(Result);
                for (int i = 0, _stop = FCertifiedRoles.Count - 1; i <= _stop; i++)
                {
                    #region Setting name

                    FCertifiedRoles[i].FName = "CertifiedRole";

                    #endregion

                    if (Formatter != null)
                        Formatter.AppendElement(sub, FCertifiedRoles[i], Document);
                    else
                    {
                        el = FCertifiedRoles[i].SaveToXML(Document);
                        sub.AppendChild(el);
                    }
                }
                
                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Result, sub);
                }
                else
                    Result.AppendChild(sub);
            }

            return Result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        // properties

        public TElXMLClaimedRolesList ClaimedRoles
        {
            get
            {
                return FClaimedRoles;
            }
        }

        public TElXMLEncapsulatedPKIDataList CertifiedRoles
        {
            get
            {
                return FCertifiedRoles;
            }
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
            {}

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLSignerRole);
                }
            }

            public override object @new(short AVersion, string AName)
            {
                return new TElXMLSignerRole(AVersion, AName);
            }

            public override object @new(short AVersion)
            {
                return new TElXMLSignerRole(AVersion);
            }
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLCompleteCertificateRefs : TElXMLAdESElement
    {
        protected string FID;
        protected TElXMLCertIDList FCertRefs;

        public TElXMLCompleteCertificateRefs(short AVersion) :
            this(AVersion, "CompleteCertificateRefs")
        { }

        public TElXMLCompleteCertificateRefs(short AVersion, string AName) :
            base(AVersion, AName)
        {
            FCertRefs = new TElXMLCertIDList();
        }

        public override void Clear()
        {
            base.Clear();
            FID = "";
            FCertRefs.Clear();
        }

        public override bool IsEmpty()
        {
            return ((FID == null) || (FID.Length == 0)) && (FCertRefs.Count == 0);
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

            if (!(Element is SBXMLCore.TElXMLDOMElement) || 
              (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
              (Element.NamespaceURI != FNamespaceURI))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            FXMLElement = Element;

            FID = Element["Id"];
            SBXMLCore.TElXMLDOMElement el = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertRefs", FNamespaceURI);
            if (el != null)
            {
                SBXMLCore.TElXMLDOMNode child = el.FirstChild;
                while (child != null)
                {
                    if ((child.NodeType == SBXMLCore.TXMLNodeType.ntElement) && (SBUtils.__Global.LowerCase(child.LocalName) == "cert"))
                    {
                      TElXMLCertID cm = new TElXMLCertID(FVersion);
                      try
                      {
                         cm.LoadFromXML(child as SBXMLCore.TElXMLDOMElement);
                         FCertRefs.Add(cm);
                      } catch
                      {
                         object fr = cm;
                         SBUtils.__Global.FreeAndNil(ref fr);
                         cm = fr as TElXMLCertID;
                         throw;
                      }
                    }
                    child = child.NextSibling;
                }
            }
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement el;
            SBXMLCore.TElXMLDOMElement sub, Result;
            sub = null;
            Result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Result;
            if (FID != null && FID.Length > 0)
                Result["Id"] = FID;
            sub = Document.CreateElementNS(FNamespaceURI, "CertRefs");
            if (Formatter != null)
                Formatter.Push(Result);
            for (int i = 0, _stop = FCertRefs.Count - 1; i <= _stop; i++)
            {
                if (Formatter != null)
                    Formatter.AppendElement(sub, FCertRefs[i], Document);
                else
                {
                    el = FCertRefs[i].SaveToXML(Document);
                    sub.AppendChild(el);
                }
            }
            
            if (Formatter != null)
            {
                Formatter.Pop();
                Formatter.AppendElement(Result, sub);
            }
            else
                Result.AppendChild(sub);

            return Result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        //properties

        public string ID
        {
            get
            {
                return FID;
            }

            set
            {
                FID = value;
            }

        }

        public TElXMLCertIDList CertRefs
        {
            get
            {
                return FCertRefs;
            }
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
            {}

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLCompleteCertificateRefs);
                }
            }

            public override object @new(short AVersion, string AName)
            {
                return new TElXMLCompleteCertificateRefs(AVersion, AName);
            }

            public override object @new(short AVersion)
            {
                return new TElXMLCompleteCertificateRefs(AVersion);
            }
        }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLCRLIdentifier : TElXMLAdESElement
    {
        protected string FIssuer;
        protected string FIssueTime;
        protected int FNumber;
        protected string FURI;

        protected DateTime GetIssueTimeUTC()
        {
            return __Global.XMLStringToDateTime(FIssueTime);
        }

        protected void SetIssueTimeUTC(DateTime Value)
        {
            FIssueTime = __Global.DateTimeToXMLString(Value);
        }

        public TElXMLCRLIdentifier(short AVersion) :
            this(AVersion, "CRLIdentifier")
        { }

        public TElXMLCRLIdentifier(short AVersion, string AName) :
            base(AVersion, AName)
        { 
          FNumber = -1;
        }

        public override void Clear()
        {
            base.Clear();
            FIssuer = "";
            FIssueTime = "";
            FNumber = -1;
            FURI = "";
        }

        public override bool IsEmpty()
        {
            return (((FIssuer == null) || (FIssuer.Length == 0)) && ((FURI == null) || (FURI.Length == 0))) && (((FIssueTime == null) || (FIssueTime.Length == 0))) && (FNumber < 0);
        }

        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

            if (!(Element is SBXMLCore.TElXMLDOMElement) || 
              (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
              (Element.NamespaceURI != FNamespaceURI))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            FXMLElement = Element;

            FURI = Element["URI"];
            SBXMLCore.TElXMLDOMElement el = SBXMLSec.__Global.FindChildElementXAdES(Element, "Issuer", FNamespaceURI);
            if (el != null)
                FIssuer = SBXMLSec.__Global.GetStrictTextFromXMLElement(el);

            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "IssueTime", FNamespaceURI);
            if (el != null)
                FIssueTime = SBUtils.__Global.Trim(SBXMLSec.__Global.GetStrictTextFromXMLElement(el));

            el = SBXMLSec.__Global.FindChildElementXAdES(Element, "Number", FNamespaceURI);
            if (el != null)
                FNumber = SBStrUtils.__Global.StrToInt(SBUtils.__Global.Trim(SBXMLSec.__Global.GetStrictTextFromXMLElement(el)));
        }

        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement el;
            SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Result;

            if (FURI != null && FURI.Length > 0)
                Result["URI"] = FURI;

            el = Document.CreateElementNS(FNamespaceURI, "Issuer");
            if (Formatter != null)
                Formatter.AppendElementWithText(Result, el, FIssuer, 0);
            else
            {
                SBXMLSec.__Global.AddTextToXMLElement(FIssuer, el);
                Result.AppendChild(el);
            }

            el = Document.CreateElementNS(FNamespaceURI, "IssueTime");
            if (Formatter != null)
                Formatter.AppendElementWithText(Result, el, FIssueTime, 0);
            else
            {
                SBXMLSec.__Global.AddTextToXMLElement(FIssueTime, el);
                Result.AppendChild(el);
            }

            if (Number >= 0)
            {
                el = Document.CreateElementNS(FNamespaceURI, "Number");
                if (Formatter != null)
                    Formatter.AppendElementWithText(Result, el, SBStrUtils.__Global.IntToStr(Number), 0);
                else
                {
                    SBXMLSec.__Global.AddTextToXMLElement(SBStrUtils.__Global.IntToStr(Number), el);
                    Result.AppendChild(el);
                }
            }

            return Result;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        // properties

        public string Issuer
        {
            get
            {
                return FIssuer;
            }

            set
            {
                FIssuer = value;
            }

        }

        public string IssueTime
        {
            get
            {
                return FIssueTime;
            }

            set
            {
                FIssueTime = value;
            }

        }

        public DateTime IssueTimeUTC
        {
            get
            {
                return GetIssueTimeUTC();
            }

            set
            {
                SetIssueTimeUTC(value);
            }
        }

        public int Number
        {
            get
            {
                return FNumber;
            }

            set
            {
                FNumber = value;
            }

        }

        public string URI
        {
            get
            {
                return FURI;
            }

            set
            {
                FURI = value;
            }

        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
            {}

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLCRLIdentifier);
                }
            }

            public override object @new(short AVersion, string AName)
            {
                return new TElXMLCRLIdentifier(AVersion, AName);
            }

            public override object @new(short AVersion)
            {
                return new TElXMLCRLIdentifier(AVersion);
            }
        }
    }
#endif
}
