/*
 * Card terminal record: address, host name and port, admin credentials, a physical flag and a list
 * of slots. Each slot pairs a slot number with a cardIccsn string.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseSlots
{
    public string cardIccsn { get; set; }
    public int slotNo { get; set; }
}

public class CAPIJsonRiseCardTerminal
{
    public string adminPassword { get; set; }
    public string adminUserName { get; set; }
    public string ctId { get; set; }
    public string hostName { get; set; }
    public string ipAddress { get; set; }
    public bool isPhysical { get; set; }
    public List<CAPIJsonRiseSlots> slots { get; set; }
    /// <summary>
    /// Non-nullable int, so a missing port key leaves 0 rather than null.
    /// </summary>
    public int tcpPort { get; set; }
}
