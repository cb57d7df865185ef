namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://svn.vendor.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    public class PDFSignature
    {

        private string authorNameField;

        private string contactInfoField;

        private bool invisibleField;

        private string locationField;

        private int pageField;

        private string reasonField;

        public PDFSignature()
        {
            this.invisibleField = false;
            this.pageField = 0;
            this.reasonField = "Podpisano za pomocą podpisu kwalifikowanego aplikacją RALSAVEL";
        }

        public string AuthorName
        {
            get
            {
                return this.authorNameField;
            }
            set
            {
                this.authorNameField = value;
            }
        }

        public string ContactInfo
        {
            get
            {
                return this.contactInfoField;
            }
            set
            {
                this.contactInfoField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Invisible
        {
            get
            {
                return this.invisibleField;
            }
            set
            {
                this.invisibleField = value;
            }
        }

        public string Location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int Page
        {
            get
            {
                return this.pageField;
            }
            set
            {
                this.pageField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute("Podpisano za pomocą podpisu kwalifikowanego aplikacją RALSAVEL")]
        public string Reason
        {
            get
            {
                return this.reasonField;
            }
            set
            {
                this.reasonField = value;
            }
        }
    }
}
