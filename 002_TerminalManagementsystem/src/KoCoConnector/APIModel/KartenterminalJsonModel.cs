/*
 * Plain JSON body classes for card terminal lists, requests and pairing, card lists and PIN
 * checks, with no behaviour of their own. Only the two ACTION_ID properties carry
 * JsonPropertyName, which maps them to the key ACTION-ID because a hyphen cannot appear in a C#
 * identifier. Every other key is the property name as written.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace KoCoConnector.APIModel
{
    /// Korrelieren
    public class CAPIJsonKoCoKorrelierenRequest
    {
        public string CTID { get; set; }
        public string CORRELATION { get; set; }
    }
    ///Kartenterminalverwaltung
    public class CAPIJsonKoCoKartenterminalResponse
    {
        /// <summary>
        /// total is a long read separately from rows; each row is the CAPIJsonKoCoKARTENTERMINAL
        /// shape, with its string-typed flags.
        /// </summary>
        public long total { get; set; }
        public List<CAPIJsonKoCoKARTENTERMINAL> rows { get; set; }
    }

    public class CAPIJsonKoCoKartenterminalRequest
    {
        public string IP_ADRESS { get; set; }
        /// <summary>
        /// An int, so the port must be a JSON number; a missing key reads as 0.
        /// </summary>
        public int TCP_PORT { get; set; }
        public string MAC_ADRESS { get; set; }
        public string HOSTNAME { get; set; }
    }

    public class CAPIJsonKoCoKartenterminalAktualisieren
    {
        public string CTID { get; set; }
        public string IP_ADRESS { get; set; }
        public int TCP_PORT { get; set; }
        public string HOSTNAME { get; set; }
        public string ADMIN_USERNAME { get; set; }
        public string ADMIN_PASSWORD { get; set; }
        public string MGM_KSR_AUTO_UPDATE_CT { get; set; }
    }

    public class CAPIJsonKoCoKartenterminalPairingResponse
    {
        public string FINGERPRINT { get; set; }
        public string CERT { get; set; }
        /// <summary>
        /// Nullable and may stay null. CAPIJsonKoCoKartenterminalPairingRequest2 maps the same key,
        /// so a value read here can be copied there unchanged.
        /// </summary>
        [JsonPropertyName("ACTION-ID")]
        public string? ACTION_ID { get; set; }
        public bool OK { get; set; }
    }

    public class CAPIJsonKoCoKartenterminalPairingRequest1
    {
        /// <summary>
        /// CtId, not CTID, is the key here, and it differs from CTID under case-sensitive matching.
        /// </summary>
        public string CtId { get; set; }
    }

    public class CAPIJsonKoCoKartenterminalPairingRequest2
    {
        public bool FingerprintOK { get; set; }
        [JsonPropertyName("ACTION-ID")]
        public string? ACTION_ID { get; set; }
        public bool Activate { get; set; }
        public string CtId { get; set; }
    }

    ///Kartenverwaltung

    public class CAPIJsonKoCoKartenResponse
    {
        public long total { get; set; }
        public List<CAPIJsonKoCoKARTE> rows { get; set; }
    }

    public class CAPIJsonKoCoKARTE
    {
        public string ICCSN { get; set; }
        public string CT_ID { get; set; }
        public string CT_HOSTNAME { get; set; }
        public string CARDHOLDERNAME { get; set; }
        public string CERTEXPIRATIONDATE { get; set; }
        public string INSERTTIME { get; set; }
        /// <summary>
        /// SLOTNO is an int, so a quoted or null slot number fails to bind under default
        /// System.Text.Json settings.
        /// </summary>
        public int SLOTNO { get; set; }
        public string TYPE { get; set; }
        public string CARDHANDLE { get; set; }
    }

    ///PIN-Verfahren

    public class CAPIJsonKoCoPINVerifyRequest
    {
        public string MANDANT { get; set; }
        public string CARDHANDLE { get; set; }
        public string CLIENTSYSTEM { get; set; }
        public string WORKPLACE { get; set; }
    }

    public class CAPIJsonKoCoPINStatusRequest
    {
        public string MANDANT { get; set; }
        public string CARDHANDLE { get; set; }
        public string CLIENTSYSTEM { get; set; }
    }

    public class CAPIJsonKoCoPINStatusResponse
    {
        /// <summary>
        /// success and OK are separate keys, and both default to false when absent.
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// LEFTRETRIES defaults to 0 when the key is missing, which cannot be told apart from no
        /// retries left.
        /// </summary>
        public int LEFTRETRIES { get; set; }
        public string PINSTATUS { get; set; }
        public bool OK { get; set; }
    }
}
