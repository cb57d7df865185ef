namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
    using System.Xml.Serialization;

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersInput
    {

        private SessionParametersInputAuthorizingData authorizingDataField;

        private SessionParametersInputQualifiedSignature qualifiedSignatureField;

        private SessionParametersInputTrustedProfile trustedProfileField;

        public SessionParametersInputAuthorizingData AuthorizingData
        {
            get
            {
                return this.authorizingDataField;
            }
            set
            {
                this.authorizingDataField = value;
            }
        }

        public SessionParametersInputQualifiedSignature QualifiedSignature
        {
            get
            {
                return this.qualifiedSignatureField;
            }
            set
            {
                this.qualifiedSignatureField = value;
            }
        }

        public SessionParametersInputTrustedProfile TrustedProfile
        {
            get
            {
                return this.trustedProfileField;
            }
            set
            {
                this.trustedProfileField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersInputAuthorizingData
    {
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersInputQualifiedSignature
    {

        private string autoSelectCertificateField;

        public string AutoSelectCertificate
        {
            get
            {
                return this.autoSelectCertificateField;
            }
            set
            {
                this.autoSelectCertificateField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersInputTrustedProfile
    {
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersOutput
    {

        private SessionParametersOutputAuthorizingData authorizingDataField;

        private SessionParametersOutputQualifiedSignature qualifiedSignatureField;

        private SessionParametersOutputTrustedProfile trustedProfileField;

        public SessionParametersOutputAuthorizingData AuthorizingData
        {
            get
            {
                return this.authorizingDataField;
            }
            set
            {
                this.authorizingDataField = value;
            }
        }

        public SessionParametersOutputQualifiedSignature QualifiedSignature
        {
            get
            {
                return this.qualifiedSignatureField;
            }
            set
            {
                this.qualifiedSignatureField = value;
            }
        }

        public SessionParametersOutputTrustedProfile TrustedProfile
        {
            get
            {
                return this.trustedProfileField;
            }
            set
            {
                this.trustedProfileField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersOutputAuthorizingData
    {
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersOutputQualifiedSignature
    {

        private string selectedCertificateField;

        private string signedUsingCertificateField;

        public string SelectedCertificate
        {
            get
            {
                return this.selectedCertificateField;
            }
            set
            {
                this.selectedCertificateField = value;
            }
        }

        public string SignedUsingCertificate
        {
            get
            {
                return this.signedUsingCertificateField;
            }
            set
            {
                this.signedUsingCertificateField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SessionParametersOutputTrustedProfile
    {
    }
}
