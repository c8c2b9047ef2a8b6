/*
 * Holds the NTP time as an unparsed string under the key NTP_TIME.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseNTPTime
{
    public string NTP_TIME { get; set; }
}
