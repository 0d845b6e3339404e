// Stand-in for the CVGuiDataContract namespace of the product's other assemblies, which are not available here.
// CommServe error replies come as CVGui_GenericResp; the reply carries the same fields as AppMsg.GenericResp.
namespace CVGuiDataContract
{
    [System.Xml.Serialization.XmlType("CVGui_GenericResp")]
    public partial class GenericResp : AppMsg.GenericResp
    {
    }
}
