/*
 * Queries card terminals, inserted cards and connector resource state over SOAP 1.1. All three
 * calls follow the same path. A public overload takes the bare body carrying its ContextType and
 * wraps it in an unwrapped message contract. The explicit interface implementation then sends it
 * over the WCF channel. The reply arrives in a wrapper whose only field is the response body. Each
 * response body carries a Status whose Result and Error traces report problems inside a normal
 * reply. One namespace constant keeps serialized elements matching on both sides.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

// SOAP-Client des EventService (BasicHttpBinding, SOAP 1.1), von Hand geschrieben;
// nur die Mitglieder, die die Aufrufer verwenden.
namespace EventService
{
    public static class EventServiceNamespace
    {
        /// <summary>
        /// This namespace differs from the certificate client's, so this ContextType and that one
        /// are separate types despite the same name and cannot be passed across.
        /// </summary>
        public const string Value = "http://ws.gematik.de/conn/EventService/v7.2";
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ContextType
    {
        public string MandantId { get; set; }
        public string ClientSystemId { get; set; }
        public string WorkplaceId { get; set; }
        /// <summary>
        /// Unlike the certificate context, this one also has UserId; XmlSerializer omits a null
        /// string element, so an unset UserId is simply not sent.
        /// </summary>
        public string UserId { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public enum Result { OK, Warning, Error }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ErrorTrace
    {
        public string ErrorText { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class Error
    {
        /// <summary>
        /// Flat list: each Trace element becomes one array entry, with no enclosing wrapper
        /// element.
        /// </summary>
        [XmlElement("Trace")]
        public ErrorTrace[] Trace { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class Status
    {
        /// <summary>
        /// Result is a non-nullable enum whose first member is OK, so a reply lacking a Result
        /// element reads as OK.
        /// </summary>
        public Result Result { get; set; }
        public Error Error { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventServiceNamespace.Value)]
    public class GetCardTerminals
    {
        public ContextType Context { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventServiceNamespace.Value)]
    public class GetCards
    {
        public ContextType Context { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventServiceNamespace.Value)]
    public class GetResourceInformation
    {
        public ContextType Context { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class CardTerminalInfoTypeIPAddress
    {
        /// <summary>
        /// The property is named Item but maps only to the IPV4Address element, so no other child
        /// element of IPAddress is read into it.
        /// </summary>
        [XmlElement("IPV4Address")]
        public string Item { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ProductTypeInformation
    {
        public string ProductType { get; set; }
        public string ProductTypeVersion { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ProductVersionLocal
    {
        public string HWVersion { get; set; }
        public string FWVersion { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ProductVersion
    {
        /// <summary>
        /// The two attributes form an element choice: XmlSerializer picks the element name from the
        /// runtime type, so Item holds a string for Central or a ProductVersionLocal for Local, and
        /// callers must type-check before use.
        /// </summary>
        [XmlElement("Central", typeof(string))]
        [XmlElement("Local", typeof(ProductVersionLocal))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ProductIdentification
    {
        public string ProductVendorID { get; set; }
        public string ProductCode { get; set; }
        public ProductVersion ProductVersion { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ProductMiscellaneous
    {
        public string ProductVendorName { get; set; }
        public string ProductName { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ProductInformation
    {
        /// <summary>
        /// Non-nullable DateTime: if the element is absent, the value stays DateTime.MinValue.
        /// </summary>
        public DateTime InformationDate { get; set; }
        public ProductTypeInformation ProductTypeInformation { get; set; }
        public ProductIdentification ProductIdentification { get; set; }
        public ProductMiscellaneous ProductMiscellaneous { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class CardTerminalInfoType
    {
        public string CtId { get; set; }
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public CardTerminalInfoTypeIPAddress IPAddress { get; set; }
        public string Slots { get; set; }
        /// <summary>
        /// Bool elements must hold xsd boolean text (true, false, 1 or 0); any other text makes
        /// deserialization of the whole reply throw.
        /// </summary>
        public bool IS_PHYSICAL { get; set; }
        /// <summary>
        /// XmlArrayItem makes this a wrapped list: one WorkplaceIds element containing repeated
        /// WorkplaceId children.
        /// </summary>
        [XmlArrayItem("WorkplaceId")]
        public string[] WorkplaceIds { get; set; }
        public bool Connected { get; set; }
        public ProductInformation ProductInformation { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventServiceNamespace.Value)]
    public class GetCardTerminalsResponse
    {
        public Status Status { get; set; }
        /// <summary>
        /// Wrapped list: one CardTerminals element with a CardTerminal child per terminal.
        /// </summary>
        [XmlArrayItem("CardTerminal")]
        public CardTerminalInfoType[] CardTerminals { get; set; }
    }

    /// <summary>
    /// Reply text must match one of these names exactly; an unlisted card type makes XmlSerializer
    /// throw rather than map it to UNKNOWN.
    /// </summary>
    [XmlType(Namespace = EventServiceNamespace.Value)]
    public enum CardTypeType { EGK, HBA, SMCB, HSM_B, KVK, ZOD_2_0, UNKNOWN }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class VersionInfoType
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class CardInfoTypeCardVersion
    {
        public VersionInfoType COSVersion { get; set; }
        public VersionInfoType ObjectSystemVersion { get; set; }
        public VersionInfoType CardPTPersVersion { get; set; }
        public VersionInfoType DataStructureVersion { get; set; }
        public VersionInfoType LoggingVersion { get; set; }
        public VersionInfoType ATRVersion { get; set; }
        public VersionInfoType GDOVersion { get; set; }
        public VersionInfoType KeyInfoVersion { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class CardInfoType
    {
        public string CardHandle { get; set; }
        public CardTypeType CardType { get; set; }
        public CardInfoTypeCardVersion CardVersion { get; set; }
        public string Iccsn { get; set; }
        public string CtId { get; set; }
        public string SlotId { get; set; }
        public DateTime InsertTime { get; set; }
        public string CardHolderName { get; set; }
        public string Kvnr { get; set; }
        /// <summary>
        /// Like the other dates here, a card without this element reports DateTime.MinValue.
        /// </summary>
        public DateTime CertificateExpirationDate { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventServiceNamespace.Value)]
    public class GetCardsResponse
    {
        public Status Status { get; set; }
        /// <summary>
        /// Wrapped list: one Cards element with a Card child per card.
        /// </summary>
        [XmlArrayItem("Card")]
        public CardInfoType[] Cards { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public enum ConnectorVPNTIStatusConnectionStatus { Online, Offline }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public enum ConnectorVPNSISStatusConnectionStatus { Online, Offline }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ConnectorVPNTIStatus
    {
        public ConnectorVPNTIStatusConnectionStatus ConnectionStatus { get; set; }
        public DateTime Timestamp { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ConnectorVPNSISStatus
    {
        public ConnectorVPNSISStatusConnectionStatus ConnectionStatus { get; set; }
        public DateTime Timestamp { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public enum ErrorStateSeverity { Info, Warning, Error, Fatal }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public enum ErrorStateType { Operation, Security, Infrastructure }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ErrorState
    {
        public string ErrorCondition { get; set; }
        public ErrorStateSeverity Severity { get; set; }
        public ErrorStateType Type { get; set; }
        public bool Value { get; set; }
        public DateTime ValidFrom { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class ConnectorOperatingState
    {
        /// <summary>
        /// Flat list: the ErrorState elements sit directly inside OperatingState.
        /// </summary>
        [XmlElement("ErrorState")]
        public ErrorState[] ErrorState { get; set; }
    }

    [XmlType(Namespace = EventServiceNamespace.Value)]
    public class Connector
    {
        public ConnectorVPNTIStatus VPNTIStatus { get; set; }
        public ConnectorVPNSISStatus VPNSISStatus { get; set; }
        public ConnectorOperatingState OperatingState { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventServiceNamespace.Value)]
    public class GetResourceInformationResponse
    {
        public Status Status { get; set; }
        public Connector Connector { get; set; }
    }

    /// <summary>
    /// Each request/response class below is an unwrapped message contract; its single body member
    /// is serialized as the SOAP body element, named after the field and placed in the service
    /// namespace.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class GetCardTerminalsRequest
    {
        [MessageBodyMember(Namespace = EventServiceNamespace.Value, Order = 0)]
        public GetCardTerminals GetCardTerminals;
    }

    /// <summary>
    /// Wraps the body type of nearly the same name; callers read its GetCardTerminalsResponse field
    /// to reach Status and CardTerminals.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class GetCardTerminalsResponse1
    {
        [MessageBodyMember(Namespace = EventServiceNamespace.Value, Order = 0)]
        public GetCardTerminalsResponse GetCardTerminalsResponse;
    }

    [MessageContract(IsWrapped = false)]
    public class GetCardsRequest
    {
        [MessageBodyMember(Namespace = EventServiceNamespace.Value, Order = 0)]
        public GetCards GetCards;
    }

    [MessageContract(IsWrapped = false)]
    public class GetCardsResponse1
    {
        [MessageBodyMember(Namespace = EventServiceNamespace.Value, Order = 0)]
        public GetCardsResponse GetCardsResponse;
    }

    [MessageContract(IsWrapped = false)]
    public class GetResourceInformationRequest
    {
        [MessageBodyMember(Namespace = EventServiceNamespace.Value, Order = 0)]
        public GetResourceInformation GetResourceInformation;
    }

    [MessageContract(IsWrapped = false)]
    public class GetResourceInformationResponse1
    {
        [MessageBodyMember(Namespace = EventServiceNamespace.Value, Order = 0)]
        public GetResourceInformationResponse GetResourceInformationResponse;
    }

    [ServiceContract(Namespace = EventServiceNamespace.Value, ConfigurationName = "EventService.EventServicePortType")]
    public interface EventServicePortType
    {
        /// <summary>
        /// The action is the namespace value plus "#" plus the operation name; for example, this
        /// one ends in #GetCardTerminals. ReplyAction "*" accepts any reply action.
        /// </summary>
        [OperationContract(Action = EventServiceNamespace.Value + "#GetCardTerminals", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<GetCardTerminalsResponse1> GetCardTerminalsAsync(GetCardTerminalsRequest request);

        [OperationContract(Action = EventServiceNamespace.Value + "#GetCards", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<GetCardsResponse1> GetCardsAsync(GetCardsRequest request);

        [OperationContract(Action = EventServiceNamespace.Value + "#GetResourceInformation", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<GetResourceInformationResponse1> GetResourceInformationAsync(GetResourceInformationRequest request);
    }

    /// <summary>
    /// Built only from an explicit Binding and EndpointAddress. As a ClientBase, each instance owns
    /// one channel, which must be closed or aborted after use and cannot be reused once faulted.
    /// </summary>
    public class EventServicePortTypeClient : ClientBase<EventServicePortType>, EventServicePortType
    {
        public EventServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        /// <summary>
        /// These explicit implementations hand the message contract to the channel; they are
        /// reached only through the interface casts in the public overloads below.
        /// </summary>
        Task<GetCardTerminalsResponse1> EventServicePortType.GetCardTerminalsAsync(GetCardTerminalsRequest request) => Channel.GetCardTerminalsAsync(request);
        Task<GetCardsResponse1> EventServicePortType.GetCardsAsync(GetCardsRequest request) => Channel.GetCardsAsync(request);
        Task<GetResourceInformationResponse1> EventServicePortType.GetResourceInformationAsync(GetResourceInformationRequest request) => Channel.GetResourceInformationAsync(request);

        /// <summary>
        /// Wraps the bare body in its request contract and calls through the interface, so the
        /// channel sends it and the wrapped reply is returned unchanged.
        /// </summary>
        public Task<GetCardTerminalsResponse1> GetCardTerminalsAsync(GetCardTerminals GetCardTerminals)
            => ((EventServicePortType)this).GetCardTerminalsAsync(new GetCardTerminalsRequest { GetCardTerminals = GetCardTerminals });

        public Task<GetCardsResponse1> GetCardsAsync(GetCards GetCards)
            => ((EventServicePortType)this).GetCardsAsync(new GetCardsRequest { GetCards = GetCards });

        public Task<GetResourceInformationResponse1> GetResourceInformationAsync(GetResourceInformation GetResourceInformation)
            => ((EventServicePortType)this).GetResourceInformationAsync(new GetResourceInformationRequest { GetResourceInformation = GetResourceInformation });
    }
}
