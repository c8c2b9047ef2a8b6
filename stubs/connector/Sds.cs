// Stand-in for connector devices: the service directory (connector.sds) and the SOAP 1.1 services
// EventService, CardService and CertificateService, answered from the connector's state.
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using SD = ServiceDirectory;

namespace ConnectorStub;

/// <summary>
/// Serves, for the connector that Program.For picks from the request, a service directory and one
/// SOAP 1.1 endpoint that dispatches on the service in the path and the local name of the first
/// Body element. The directory lists EventService, CardService and CertificateService with their
/// versions and TLS endpoints on Program.SdsPort. Each request is deserialized with XmlSerializer
/// rooted at the incoming element and handled under the connector's Lock against its shared state.
/// The reply element is named after the request plus "Response", in the request's namespace. An
/// unknown call context gives an error Status with 4004 instead of a fault. A missing Body or an
/// unknown operation gives a Client fault with HTTP 500, and PIN operations change the card's PIN
/// state in place.
/// </summary>
public static class Sds
{
    private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

    public static void Map(WebApplication app)
    {
        app.MapGet("/connector.sds", (HttpContext ctx) =>
        {
            var k = Program.For(ctx);
            if (k == null) return Results.NotFound();
            var port = Program.SdsPort;
            string url(string service) => $"https://{k.Ip}:{port}/soap/{service}";
            SD.VersionType version(string v, string service, string ns) => new SD.VersionType
            {
                Version = v, TargetNamespace = ns, Abstract = service + " " + v,
                EndpointTLS = new SD.EndpointType { Location = url(service) }
            };
            var services = new SD.ConnectorServices
            {
                TLSMandatory = true,
                ClientAutMandatory = false,
                ProductInformation = new SD.ProductInformation
                {
                    InformationDate = DateTime.Today,
                    ProductTypeInformation = new SD.ProductTypeInformation { ProductType = "Konnektor", ProductTypeVersion = "5.1.0" },
                    ProductIdentification = new SD.ProductIdentification
                    {
                        ProductVendorID = k.Vendor, ProductCode = k.Vendor + "-K1",
                        ProductVersion = new SD.ProductVersion { Item = new SD.ProductVersionLocal { HWVersion = k.HwVersion, FWVersion = k.FwVersion } }
                    },
                    ProductMiscellaneous = new SD.ProductMiscellaneous { ProductVendorName = k.VendorName, ProductName = k.ProductName }
                },
                ServiceInformation = new[]
                {
                    new SD.ServiceType { Name = "EventService", Abstract = "EventService", Versions = new[] { version("7.2.0", "EventService", EventService.EventServiceNamespace.Value) } },
                    new SD.ServiceType { Name = "CardService", Abstract = "CardService", Versions = new[] { version("8.1.2", "CardService", CardService.CardServiceNamespace.Value) } },
                    new SD.ServiceType { Name = "CertificateService", Abstract = "CertificateService", Versions = new[] { version("6.0.1", "CertificateService", CertificateService.CertificateServiceNamespace.Value) } }
                }
            };
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(new StringWriter(sb), new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(SD.ConnectorServices)).Serialize(w, services);
            }
            return Results.Text(sb.ToString(), "application/xml", Encoding.UTF8);
        });

        app.MapPost("/soap/{service}", async (HttpContext ctx, string service) =>
        {
            var k = Program.For(ctx);
            if (k == null) return Results.NotFound();
            var envelope = await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted);
            var body = envelope.Root?.Element(XName.Get("Body", SoapNs))?.Elements().FirstOrDefault();
            if (body == null) return Fault("Kein SOAP-Body");
            object response;
            lock (k.Lock)
            {
                response = (service, body.Name.LocalName) switch
                {
                    ("EventService", "GetCardTerminals") => GetCardTerminals(k, Read<EventService.GetCardTerminals>(body)),
                    ("EventService", "GetCards") => GetCards(k, Read<EventService.GetCards>(body)),
                    ("EventService", "GetResourceInformation") => GetResourceInformation(k, Read<EventService.GetResourceInformation>(body)),
                    ("CardService", "GetPinStatus") => GetPinStatus(k, Read<CardService.GetPinStatus>(body)),
                    ("CardService", "VerifyPin") => Pin(k, Read<CardService.VerifyPin>(body), new CardService.VerifyPinResponse()),
                    ("CardService", "ChangePin") => Pin(k, Read<CardService.ChangePin>(body), new CardService.ChangePinResponse()),
                    ("CardService", "UnblockPin") => Pin(k, Read<CardService.UnblockPin>(body), new CardService.UnblockPinResponse()),
                    ("CertificateService", "CheckCertificateExpiration") => CheckCertificateExpiration(k, Read<CertificateService.CheckCertificateExpiration>(body)),
                    _ => null
                };
            }
            if (response == null) return Fault($"Unbekannte Operation {service}.{body.Name.LocalName}");
            return Envelope(response, body.Name.LocalName + "Response", body.Name.NamespaceName);
        });
    }

    private static T Read<T>(XElement element)
    {
        var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(element.Name.LocalName) { Namespace = element.Name.NamespaceName });
        using var reader = element.CreateReader();
        return (T)serializer.Deserialize(reader);
    }

    private static IResult Envelope(object body, string name, string ns)
    {
        var sb = new StringBuilder();
        using (var w = XmlWriter.Create(new StringWriter(sb), new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            w.WriteStartElement("s", "Envelope", SoapNs);
            w.WriteStartElement("s", "Body", SoapNs);
            new XmlSerializer(body.GetType(), new XmlRootAttribute(name) { Namespace = ns }).Serialize(w, body);
            w.WriteEndElement();
            w.WriteEndElement();
        }
        return Results.Text(sb.ToString(), "text/xml; charset=utf-8", Encoding.UTF8);
    }

    private static IResult Fault(string text)
    {
        var xml = $"<s:Envelope xmlns:s=\"{SoapNs}\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring>{System.Security.SecurityElement.Escape(text)}</faultstring></s:Fault></s:Body></s:Envelope>";
        return Results.Text(xml, "text/xml; charset=utf-8", Encoding.UTF8, 500);
    }

    private static CallContext Context(Connector k, string m, string cs, string wp) => k.FindContext(m, cs, wp);

    private static EventService.Status EventError(string text) => new()
    {
        Result = EventService.Result.Error,
        Error = new EventService.Error { Trace = new[] { new EventService.ErrorTrace { ErrorText = text } } }
    };

    private static CardService.Status CardError(string text) => new()
    {
        Result = CardService.Result.Error,
        Error = new CardService.Error { Trace = new[] { new CardService.ErrorTrace { ErrorText = text } } }
    };

    private const string UnknownContext = "4004: Ungültige Mandanten-ID, Clientsystem-ID oder Arbeitsplatz-ID";

    private static EventService.GetCardTerminalsResponse GetCardTerminals(Connector k, EventService.GetCardTerminals request)
    {
        var ctx = Context(k, request.Context?.MandantId, request.Context?.ClientSystemId, request.Context?.WorkplaceId);
        if (ctx == null) return new() { Status = EventError(UnknownContext), CardTerminals = Array.Empty<EventService.CardTerminalInfoType>() };
        return new()
        {
            Status = new EventService.Status { Result = EventService.Result.OK },
            CardTerminals = k.TerminalsOf(ctx).Select(t => new EventService.CardTerminalInfoType
            {
                CtId = t.CtId,
                Name = t.Hostname,
                MacAddress = t.Mac.Replace(":", "-"),
                IPAddress = new EventService.CardTerminalInfoTypeIPAddress { Item = t.Ip },
                Slots = t.Slots.ToString(),
                IS_PHYSICAL = true,
                Connected = t.Connected,
                WorkplaceIds = k.Workplaces.Where(w => w.CtIds.Contains(t.CtId)).Select(w => w.Id).ToArray(),
                ProductInformation = new EventService.ProductInformation
                {
                    InformationDate = DateTime.Today,
                    ProductTypeInformation = new EventService.ProductTypeInformation { ProductType = "KT", ProductTypeVersion = "1.5.0" },
                    ProductIdentification = new EventService.ProductIdentification
                    {
                        ProductVendorID = "DECHY", ProductCode = "ST1506",
                        ProductVersion = new EventService.ProductVersion { Item = new EventService.ProductVersionLocal { HWVersion = "1.0.0", FWVersion = "4.0.3" } }
                    },
                    ProductMiscellaneous = new EventService.ProductMiscellaneous { ProductVendorName = "Cherry", ProductName = "ST-1506" }
                }
            }).ToArray()
        };
    }

    private static EventService.GetCardsResponse GetCards(Connector k, EventService.GetCards request)
    {
        var ctx = Context(k, request.Context?.MandantId, request.Context?.ClientSystemId, request.Context?.WorkplaceId);
        if (ctx == null) return new() { Status = EventError(UnknownContext), Cards = Array.Empty<EventService.CardInfoType>() };
        return new()
        {
            Status = new EventService.Status { Result = EventService.Result.OK },
            Cards = k.CardsOf(ctx).Select(c => new EventService.CardInfoType
            {
                CardHandle = c.Handle,
                CardType = Enum.Parse<EventService.CardTypeType>(c.Type),
                Iccsn = c.Iccsn,
                CtId = c.CtId,
                SlotId = c.Slot.ToString(),
                InsertTime = c.InsertTime,
                CardHolderName = c.Holder,
                CertificateExpirationDate = c.Expiry,
                CardVersion = new EventService.CardInfoTypeCardVersion
                {
                    COSVersion = new EventService.VersionInfoType { Major = 4, Minor = 4, Revision = 0 },
                    ObjectSystemVersion = new EventService.VersionInfoType { Major = 4, Minor = 6, Revision = 0 }
                }
            }).ToArray()
        };
    }

    private static EventService.GetResourceInformationResponse GetResourceInformation(Connector k, EventService.GetResourceInformation request)
    {
        var ctx = Context(k, request.Context?.MandantId, request.Context?.ClientSystemId, request.Context?.WorkplaceId);
        if (ctx == null) return new() { Status = EventError(UnknownContext) };
        return new()
        {
            Status = new EventService.Status { Result = EventService.Result.OK },
            Connector = new EventService.Connector
            {
                VPNTIStatus = new EventService.ConnectorVPNTIStatus
                {
                    ConnectionStatus = k.TiUp ? EventService.ConnectorVPNTIStatusConnectionStatus.Online : EventService.ConnectorVPNTIStatusConnectionStatus.Offline,
                    Timestamp = k.TiSince.ToLocalTime()
                },
                VPNSISStatus = new EventService.ConnectorVPNSISStatus
                {
                    ConnectionStatus = k.SisUp ? EventService.ConnectorVPNSISStatusConnectionStatus.Online : EventService.ConnectorVPNSISStatusConnectionStatus.Offline,
                    Timestamp = k.SisSince.ToLocalTime()
                },
                OperatingState = new EventService.ConnectorOperatingState
                {
                    ErrorState = k.OpStates.Select(o => new EventService.ErrorState
                    {
                        ErrorCondition = o.Condition,
                        Severity = Enum.Parse<EventService.ErrorStateSeverity>(o.Severity),
                        Type = Enum.Parse<EventService.ErrorStateType>(o.Type),
                        Value = o.Value,
                        ValidFrom = o.ValidFrom
                    }).ToArray()
                }
            }
        };
    }

    /// <summary>The card addressed by handle in a known context, or the error text.</summary>
    private static (Card, PinState, string) PinTarget(Connector k, CardService.ContextType context, string handle, string pinTyp)
    {
        var ctx = Context(k, context?.MandantId, context?.ClientSystemId, context?.WorkplaceId);
        if (ctx == null) return (null, null, UnknownContext);
        var card = k.CardsOf(ctx).FirstOrDefault(c => c.Handle == handle);
        if (card == null) return (null, null, "4101: Karte nicht gefunden (CardHandle " + handle + ")");
        if (pinTyp == null || !card.Pins.TryGetValue(pinTyp, out var pin)) return (card, null, "4072: PIN-Typ " + pinTyp + " nicht vorhanden");
        return (card, pin, null);
    }

    private static CardService.GetPinStatusResponse GetPinStatus(Connector k, CardService.GetPinStatus request)
    {
        var (_, pin, error) = PinTarget(k, request.Context, request.CardHandle, request.PinTyp);
        if (error != null) return new() { Status = CardError(error) };
        return new()
        {
            Status = new CardService.Status { Result = CardService.Result.OK },
            PinStatus = Enum.Parse<CardService.PinStatusEnum>(pin.Status),
            LeftTries = pin.Status == "VERIFIABLE" || pin.Status == "VERIFIED" || pin.Status == "BLOCKED" ? pin.LeftTries.ToString() : null
        };
    }

    /// <summary>
    /// The PIN is entered at the terminal: a verifiable PIN is verified, a transport PIN must be
    /// changed first, a blocked PIN is refused until it is unblocked with the PUK.
    /// </summary>
    private static T Pin<T>(Connector k, object request, T response) where T : CardService.PinResponseType
    {
        var (context, handle, pinTyp) = request switch
        {
            CardService.VerifyPin v => (v.Context, v.CardHandle, v.PinTyp),
            CardService.ChangePin c => (c.Context, c.CardHandle, c.PinTyp),
            CardService.UnblockPin u => (u.Context, u.CardHandle, u.PinTyp),
            _ => (null, null, null)
        };
        var (card, pin, error) = PinTarget(k, context, handle, pinTyp);
        if (error != null)
        {
            response.Status = CardError(error);
            return response;
        }
        response.Status = new CardService.Status { Result = CardService.Result.OK };
        switch (request)
        {
            case CardService.VerifyPin:
                // A PIN that is neither blocked nor a transport PIN always ends as VERIFIED with
                // three tries here, because this stub never simulates a wrong entry. A real PIN
                // entry at the terminal can fail and lower the remaining tries.
                if (pin.Status == "BLOCKED") { response.PinResult = CardService.PinResultEnum.WASBLOCKED; response.LeftTries = "0"; }
                else if (pin.Status == "TRANSPORT_PIN") { response.PinResult = CardService.PinResultEnum.TRANSPORT_PIN; }
                else { pin.Status = "VERIFIED"; pin.LeftTries = 3; response.PinResult = CardService.PinResultEnum.OK; }
                break;
            case CardService.ChangePin:
                if (pin.Status == "BLOCKED") { response.PinResult = CardService.PinResultEnum.WASBLOCKED; response.LeftTries = "0"; }
                else { pin.Status = "VERIFIABLE"; pin.LeftTries = 3; response.PinResult = CardService.PinResultEnum.OK; }
                break;
            case CardService.UnblockPin:
                if (pin.Status != "BLOCKED") { response.PinResult = CardService.PinResultEnum.REJECTED; response.LeftTries = pin.LeftTries.ToString(); }
                else { pin.Status = "VERIFIABLE"; pin.LeftTries = 3; response.PinResult = CardService.PinResultEnum.OK; }
                break;
        }
        k.Log("Info", "OP", "CARD/PIN/" + request.GetType().Name.ToUpper(), $"CardHandle={card.Handle}%PinTyp={pinTyp}%Result={response.PinResult}");
        return response;
    }

    private static CertificateService.CheckCertificateExpirationResponse CheckCertificateExpiration(Connector k, CertificateService.CheckCertificateExpiration request)
    {
        var ctx = Context(k, request.Context?.MandantId, request.Context?.ClientSystemId, request.Context?.WorkplaceId);
        var cards = ctx == null ? new List<Card>() : k.CardsOf(ctx).Where(c => c.Type != "EGK");
        return new()
        {
            CertificateExpiration = cards.Select(c => new CertificateService.CertificateExpirationType { ICCSN = c.Iccsn, validity = c.Expiry }).ToArray()
        };
    }
}
