/*
 * Hand-written SOAP 1.1 client for four PIN operations of a card service: reading PIN status,
 * verifying, changing and unblocking a PIN. Plain data classes carry the XML bodies, and each is
 * wrapped in an unwrapped message contract so it becomes the whole SOAP body. The service contract
 * ties each operation to its SOAPAction, and the client class forwards calls to the WCF channel.
 * Callers build a body object, such as VerifyPin, and pass it to the public overload, which wraps
 * it in the matching request message; the reply is unwrapped from the matching "...Response1"
 * message.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

// SOAP-Client des CardService (BasicHttpBinding, SOAP 1.1), von Hand geschrieben;
// nur die Mitglieder, die die Aufrufer verwenden.
namespace CardService
{
    /// <summary>
    /// Single source for the XML namespace of every type, body member, contract and action string,
    /// so changing it changes every element name and every SOAPAction sent.
    /// </summary>
    public static class CardServiceNamespace
    {
        public const string Value = "http://ws.gematik.de/conn/CardService/v8.1";
    }

    /// <summary>
    /// Caller identity sent with every request; XmlSerializer writes the properties as elements in
    /// declaration order and leaves out those that are null.
    /// </summary>
    [XmlType(Namespace = CardServiceNamespace.Value)]
    public class ContextType
    {
        public string MandantId { get; set; }
        public string ClientSystemId { get; set; }
        public string WorkplaceId { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// XmlSerializer matches enum values by member name as text, so a reply carrying a name not
    /// listed here fails deserialization.
    /// </summary>
    [XmlType(Namespace = CardServiceNamespace.Value)]
    public enum Result { OK, Warning, Error }

    [XmlType(Namespace = CardServiceNamespace.Value)]
    public class ErrorTrace
    {
        public string ErrorText { get; set; }
    }

    /// <summary>
    /// XmlElement on the array maps each repeated Trace element straight into it, with no enclosing
    /// list element; it stays null if the reply has no Trace.
    /// </summary>
    [XmlType(Namespace = CardServiceNamespace.Value)]
    public class Error
    {
        [XmlElement("Trace")]
        public ErrorTrace[] Trace { get; set; }
    }

    /// <summary>
    /// Shared by all responses; callers test Error for null to tell a failed call from a successful
    /// one.
    /// </summary>
    [XmlType(Namespace = CardServiceNamespace.Value)]
    public class Status
    {
        public Result Result { get; set; }
        public Error Error { get; set; }
    }

    /// <summary>
    /// Member names must equal the XML values exactly, including case and underscores.
    /// </summary>
    [XmlType(Namespace = CardServiceNamespace.Value)]
    public enum PinStatusEnum { VERIFIED, TRANSPORT_PIN, EMPTY_PIN, BLOCKED, VERIFIABLE, DISABLED }

    [XmlType(Namespace = CardServiceNamespace.Value)]
    public enum PinResultEnum { OK, ERROR, WARNING, REJECTED, WASBLOCKED, NOWBLOCKED, TRANSPORT_PIN }

    /// <summary>
    /// AnonymousType marks the request and response classes as element-local types; their element
    /// name comes from the MessageBodyMember field that holds them.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class GetPinStatus
    {
        public ContextType Context { get; set; }
        public string CardHandle { get; set; }
        public string PinTyp { get; set; }
    }

    /// <summary>
    /// LeftTries is kept as a string and passed on unparsed, so a missing element simply stays
    /// null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class GetPinStatusResponse
    {
        public Status Status { get; set; }
        public PinStatusEnum PinStatus { get; set; }
        public string LeftTries { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class VerifyPin
    {
        public ContextType Context { get; set; }
        public string CardHandle { get; set; }
        public string PinTyp { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class ChangePin
    {
        public ContextType Context { get; set; }
        public string CardHandle { get; set; }
        public string PinTyp { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class UnblockPin
    {
        public ContextType Context { get; set; }
        public string CardHandle { get; set; }
        public string PinTyp { get; set; }
        /// <summary>
        /// XmlSerializer writes SetNewPin only when SetNewPinSpecified is true; XmlIgnore keeps the
        /// flag itself out of the XML, so leaving it false omits the element.
        /// </summary>
        public bool SetNewPin { get; set; }
        [XmlIgnore]
        public bool SetNewPinSpecified { get; set; }
    }

    /// <summary>
    /// Common body of the three PIN operation replies; the empty subclasses below differ only in
    /// their element name.
    /// </summary>
    [XmlType(Namespace = CardServiceNamespace.Value)]
    public class PinResponseType
    {
        public Status Status { get; set; }
        public PinResultEnum PinResult { get; set; }
        public string LeftTries { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class VerifyPinResponse : PinResponseType { }

    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class ChangePinResponse : PinResponseType { }

    [XmlType(AnonymousType = true, Namespace = CardServiceNamespace.Value)]
    public class UnblockPinResponse : PinResponseType { }

    /// <summary>
    /// IsWrapped = false makes the single body member the entire SOAP body, and Order = 0 fixes its
    /// position; the same pattern repeats for every request and response pair below.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class GetPinStatusRequest { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public GetPinStatus GetPinStatus; }
    [MessageContract(IsWrapped = false)]
    public class GetPinStatusResponse1 { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public GetPinStatusResponse GetPinStatusResponse; }
    [MessageContract(IsWrapped = false)]
    public class VerifyPinRequest { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public VerifyPin VerifyPin; }
    [MessageContract(IsWrapped = false)]
    public class VerifyPinResponse1 { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public VerifyPinResponse VerifyPinResponse; }
    [MessageContract(IsWrapped = false)]
    public class ChangePinRequest { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public ChangePin ChangePin; }
    [MessageContract(IsWrapped = false)]
    public class ChangePinResponse1 { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public ChangePinResponse ChangePinResponse; }
    [MessageContract(IsWrapped = false)]
    public class UnblockPinRequest { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public UnblockPin UnblockPin; }
    [MessageContract(IsWrapped = false)]
    public class UnblockPinResponse1 { [MessageBodyMember(Namespace = CardServiceNamespace.Value, Order = 0)] public UnblockPinResponse UnblockPinResponse; }

    /// <summary>
    /// ConfigurationName is the key under which WCF would look up endpoint configuration; here the
    /// binding and address come in through the constructor instead.
    /// </summary>
    [ServiceContract(Namespace = CardServiceNamespace.Value, ConfigurationName = "CardService.CardServicePortType")]
    public interface CardServicePortType
    {
        /// <summary>
        /// The action string is the namespace plus "#GetPinStatus"; ReplyAction "*" accepts a reply
        /// with any action header, and SupportFaults lets SOAP faults surface as exceptions.
        /// </summary>
        [OperationContract(Action = CardServiceNamespace.Value + "#GetPinStatus", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<GetPinStatusResponse1> GetPinStatusAsync(GetPinStatusRequest request);

        [OperationContract(Action = CardServiceNamespace.Value + "#VerifyPin", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<VerifyPinResponse1> VerifyPinAsync(VerifyPinRequest request);

        [OperationContract(Action = CardServiceNamespace.Value + "#ChangePin", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<ChangePinResponse1> ChangePinAsync(ChangePinRequest request);

        [OperationContract(Action = CardServiceNamespace.Value + "#UnblockPin", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<UnblockPinResponse1> UnblockPinAsync(UnblockPinRequest request);
    }

    /// <summary>
    /// Only constructor takes the binding and address explicitly, so OperatePIN.Call builds both
    /// for each call.
    /// </summary>
    public class CardServicePortTypeClient : ClientBase<CardServicePortType>, CardServicePortType
    {
        public CardServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        /// <summary>
        /// Explicit interface implementations pass the request message to the WCF channel
        /// unchanged.
        /// </summary>
        Task<GetPinStatusResponse1> CardServicePortType.GetPinStatusAsync(GetPinStatusRequest request) => Channel.GetPinStatusAsync(request);
        Task<VerifyPinResponse1> CardServicePortType.VerifyPinAsync(VerifyPinRequest request) => Channel.VerifyPinAsync(request);
        Task<ChangePinResponse1> CardServicePortType.ChangePinAsync(ChangePinRequest request) => Channel.ChangePinAsync(request);
        Task<UnblockPinResponse1> CardServicePortType.UnblockPinAsync(UnblockPinRequest request) => Channel.UnblockPinAsync(request);

        /// <summary>
        /// Convenience overloads wrap a bare body object in its message contract, then route
        /// through the explicit implementation above.
        /// </summary>
        public Task<GetPinStatusResponse1> GetPinStatusAsync(GetPinStatus GetPinStatus)
            => ((CardServicePortType)this).GetPinStatusAsync(new GetPinStatusRequest { GetPinStatus = GetPinStatus });
        public Task<VerifyPinResponse1> VerifyPinAsync(VerifyPin VerifyPin)
            => ((CardServicePortType)this).VerifyPinAsync(new VerifyPinRequest { VerifyPin = VerifyPin });
        public Task<ChangePinResponse1> ChangePinAsync(ChangePin ChangePin)
            => ((CardServicePortType)this).ChangePinAsync(new ChangePinRequest { ChangePin = ChangePin });
        public Task<UnblockPinResponse1> UnblockPinAsync(UnblockPin UnblockPin)
            => ((CardServicePortType)this).UnblockPinAsync(new UnblockPinRequest { UnblockPin = UnblockPin });
    }
}
