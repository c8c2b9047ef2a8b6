/*
 * State of one card terminal under upper-case keys: identity and role, network address and port,
 * connection and version flags, product information and slot usage.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardTerminalState
{
    public string ACTIVEROLE { get; set; }
    public string ADMIN_USERNAME { get; set; }
    public bool CONNECTED { get; set; }
    public string CORRELATION { get; set; }
    public string CTID { get; set; }
    public string EHEALTH_INTERFACE_VERSION { get; set; }
    public string HOSTNAME { get; set; }
    public string IP_ADDRESS { get; set; }
    public bool IS_PHYSICAL { get; set; }
    public string MAC_ADDRESS { get; set; }
    public CAPIJsonRiseCardTerminalProductInfo PRODUCTINFORMATION { get; set; }
    /// <summary>
    /// SLOTCOUNT is a plain count, while SLOTS_USED lists slot numbers. Because it is an int, a
    /// missing SLOTCOUNT key reads as 0.
    /// </summary>
    public int SLOTCOUNT { get; set; }
    /// <summary>
    /// Null when the key is absent, not an empty list.
    /// </summary>
    public List<int> SLOTS_USED { get; set; }
    public string SMKT_AUT { get; set; }
    public int TCP_PORT { get; set; }
    public bool VALID_VERSION { get; set; }
}
