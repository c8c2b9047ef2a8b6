/*
 * LAN/WAN settings: an access flag, mode strings, a bandwidth value and intranet routes, each
 * route given as a network segment and a next hop.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseIntranetRoute
{
    public string networkSegment { get; set; }
    public string nextHop { get; set; }
}

public class CAPIJsonRiseLanWanConfig
{
    public bool ANLW_IA_BESTANDSNETZE { get; set; }
    public string ANLW_INTERNET_MODUS { get; set; }
    public string ANLW_INTRANET_ROUTES_MODUS { get; set; }
    public List<CAPIJsonRiseIntranetRoute> ANLW_LEKTR_INTRANET_ROUTES { get; set; }
    /// <summary>
    /// Non-nullable int, so a missing bandwidth key reads as 0.
    /// </summary>
    public int QOS_BANDWIDTH { get; set; }
}
