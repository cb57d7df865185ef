namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://svn.vendor.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    public class CAdESParameters
    {
    }
}
