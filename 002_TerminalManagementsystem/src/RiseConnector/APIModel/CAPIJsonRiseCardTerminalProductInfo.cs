/*
 * Product data of a card terminal, all kept as strings: local firmware and hardware versions,
 * product code, name and type, and vendor id and name. The date stays unparsed.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardTerminalProductInfo
{
    public string fwVersionLocal { get; set; }
    public string hwVersionLocal { get; set; }
    public string informationDate { get; set; }
    public string productCode { get; set; }
    public string productName { get; set; }
    public string productType { get; set; }
    public string productTypeVersion { get; set; }
    public string productVendorID { get; set; }
    public string productVendorName { get; set; }
}
