using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

/// <summary>
/// eHex-Konnektoren sprechen die Secunet-Schnittstelle; nur die Vendor-ID ist eine andere.
/// </summary>
public class EHexKonnektorRoutingApi : SecunetKonnektorRoutingApi, IKonnektorRoutingApi
{
    public EHexKonnektorRoutingApi(TMSContext context) : base(context)
    {
    }

    public new bool Handles(string vendorId) => vendorId == KonnektorProvider.getProviderIdeHex();
}
