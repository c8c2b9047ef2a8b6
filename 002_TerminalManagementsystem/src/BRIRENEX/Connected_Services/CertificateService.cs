/*
 * Sends one certificate-expiry query over SOAP 1.1 and reads its answer. A caller fills a
 * CheckCertificateExpiration body with a ContextType and an optional CryptType. The public client
 * overload wraps that body in an unwrapped message contract and passes it to the WCF channel. The
 * reply comes back as CheckCertificateExpirationResponse1, whose body holds an array of
 * ICCSN/validity pairs. Every type and the contract use one namespace constant, so the
 * XmlSerializer writes and reads all elements in that namespace.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

// SOAP-Client des CertificateService (BasicHttpBinding, SOAP 1.1), von Hand geschrieben;
// nur die Mitglieder, die die Aufrufer verwenden.
namespace CertificateService
{
    public static class CertificateServiceNamespace
    {
        /// <summary>
        /// Every XmlType, body member and SOAP action string below is built from this constant, so
        /// changing it changes every element name and action on the wire at once.
        /// </summary>
        public const string Value = "http://ws.gematik.de/conn/CertificateService/v6.0";
    }

    [XmlType(Namespace = CertificateServiceNamespace.Value)]
    public class ContextType
    {
        public string MandantId { get; set; }
        public string ClientSystemId { get; set; }
        public string WorkplaceId { get; set; }
    }

    [XmlType(Namespace = CertificateServiceNamespace.Value)]
    public enum CryptType { RSA, ECC }

    [XmlType(AnonymousType = true, Namespace = CertificateServiceNamespace.Value)]
    public class CheckCertificateExpiration
    {
        public ContextType Context { get; set; }
        public CryptType Crypt { get; set; }
        /// <summary>
        /// XmlSerializer's Specified pattern: Crypt is written only while this is true, so leaving
        /// it false omits the element, although Crypt itself defaults to RSA.
        /// </summary>
        [XmlIgnore]
        public bool CryptSpecified { get; set; }
    }

    [XmlType(Namespace = CertificateServiceNamespace.Value)]
    public class CertificateExpirationType
    {
        public string ICCSN { get; set; }
        public DateTime validity { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = CertificateServiceNamespace.Value)]
    public class CheckCertificateExpirationResponse
    {
        [XmlElement("CertificateExpiration")]
        public CertificateExpirationType[] CertificateExpiration { get; set; }
    }

    /// <summary>
    /// IsWrapped = false makes the single body member the SOAP body element, named after the member
    /// and placed in the service namespace.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class CheckCertificateExpirationRequest
    {
        [MessageBodyMember(Namespace = CertificateServiceNamespace.Value, Order = 0)]
        public CheckCertificateExpiration CheckCertificateExpiration;
    }

    [MessageContract(IsWrapped = false)]
    public class CheckCertificateExpirationResponse1
    {
        [MessageBodyMember(Namespace = CertificateServiceNamespace.Value, Order = 0)]
        public CheckCertificateExpirationResponse CheckCertificateExpirationResponse;
    }

    [ServiceContract(Namespace = CertificateServiceNamespace.Value, ConfigurationName = "CertificateService.CertificateServicePortType")]
    public interface CertificateServicePortType
    {
        /// <summary>
        /// ReplyAction "*" accepts a reply with any action header, and SupportFaults lets SOAP
        /// faults surface as exceptions on the awaited task.
        /// </summary>
        [OperationContract(Action = CertificateServiceNamespace.Value + "#CheckCertificateExpiration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<CheckCertificateExpirationResponse1> CheckCertificateExpirationAsync(CheckCertificateExpirationRequest request);
    }

    public class CertificateServicePortTypeClient : ClientBase<CertificateServicePortType>, CertificateServicePortType
    {
        public CertificateServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        /// <summary>
        /// The explicit interface implementation forwards to the WCF channel, and the public
        /// overload below hides the message wrapper from callers.
        /// </summary>
        Task<CheckCertificateExpirationResponse1> CertificateServicePortType.CheckCertificateExpirationAsync(CheckCertificateExpirationRequest request)
            => Channel.CheckCertificateExpirationAsync(request);

        public Task<CheckCertificateExpirationResponse1> CheckCertificateExpirationAsync(CheckCertificateExpiration CheckCertificateExpiration)
            => ((CertificateServicePortType)this).CheckCertificateExpirationAsync(new CheckCertificateExpirationRequest { CheckCertificateExpiration = CheckCertificateExpiration });
    }
}
