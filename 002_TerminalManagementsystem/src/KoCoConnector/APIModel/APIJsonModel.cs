/*
 * Plain data classes with public get/set auto-properties and no logic, shaped as JSON bodies: OK
 * replies, error traces, an info model made of ID lists, and payloads for certificates,
 * configuration export and import, client settings, registration and log entries. No attribute
 * renames anything, so each property name is its JSON key. Under default System.Text.Json settings
 * keys match case-sensitively, so changing even the case of a name changes the key it reads and
 * writes. A key missing from the JSON leaves strings, lists and objects null and bools false, so
 * callers must null-check lists before iterating.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace KoCoConnector.APIModel
{
    /// <summary>
    /// OK, NOP and noSIS default to false when their keys are absent, so an omitted OK cannot be
    /// told apart from an explicit false; MESSAGE then stays null.
    /// </summary>
    public class CAPIJsonKoCoOKResponse
    {
        public bool OK { get; set; }
        public bool NOP { get; set; }
        public bool noSIS { get; set; }
        public string MESSAGE { get; set; }
    }

    /// <summary>
    /// TRACES stays null, not empty, when the key is missing, so check it before iterating.
    /// </summary>
    public class CAPIJsonKoCoError
    {
        public string KONNEKTORERROR { get; set; }
        public string MESSAGEID { get; set; }
        public List<CAPIJsonKoCoTrace> TRACES { get; set; }
    }

    /// <summary>
    /// Trace keys are camelCase, unlike the all-caps keys of CAPIJsonKoCoError that holds them.
    /// Every field, code and severity included, is kept as an unparsed string.
    /// </summary>
    public class CAPIJsonKoCoTrace
    {
        public string msg { get; set; }
        public string code { get; set; }
        public string detailMsg { get; set; }
        public string errorType { get; set; }
        public string severity { get; set; }
        public string eventID { get; set; }
        public string logReference { get; set; }
    }

    /// <summary>
    /// Each property is an independent list and nothing here links them. The ID_L/ID_R records only
    /// pair two ID strings, and nothing checks that either ID exists in another list. Note that the
    /// key is RPINKTS, with a trailing S that its element class lacks.
    /// </summary>
    public class CAPIJsonKoCoInfomodell
    {
        public List<CAPIJsonKoCoCSAPS> CSAPS { get; set; }
        public List<CAPIJsonKoCoSMBEN> SMBEN { get; set; }
        public List<CAPIJsonKoCoKARTENTERMINALS> KARTENTERMINALS { get; set; }
        public List<CAPIJsonKoCoKT2M> KT2M { get; set; }
        public List<CAPIJsonKoCoMANDANTEN> MANDANTEN { get; set; }
        public List<CAPIJsonKoCoRPINKT> RPINKTS { get; set; }
        public List<CAPIJsonKoCoCLIENTSYSTEME> CLIENTSYSTEME { get; set; }
        public List<CAPIJsonKoCoCS2M> CS2M { get; set; }
        public List<CAPIJsonKoCoAP2M> AP2M { get; set; }
        public List<CAPIJsonKoCoSMB2M> SMB2M { get; set; }
        public List<CAPIJsonKoCoARBEITSPLAETZE> ARBEITSPLAETZE { get; set; }
        public List<CAPIJsonKoCoKTE2AP> KTE2AP { get; set; }
        public List<CAPIJsonKoCoKT2AP> KT2AP { get; set; }
    }

    public class CAPIJsonKoCoCSAPS
    {
        public string ID_M { get; set; }
        public string ID_CS { get; set; }
        public string ID_AP { get; set; }
    }

    public class CAPIJsonKoCoSMBEN
    {
        public string ID { get; set; }
        public string ICCSN { get; set; }
    }

    /// <summary>
    /// PHYSICAL is a real bool and SLOT_LIST a list of ints, so a quoted "true" or "1" fails to
    /// bind under default System.Text.Json settings.
    /// </summary>
    public class CAPIJsonKoCoKARTENTERMINALS
    {
        public string ID { get; set; }
        public bool PHYSICAL { get; set; }
        public List<int> SLOT_LIST { get; set; }
    }

    /// <summary>
    /// Unlike CAPIJsonKoCoKARTENTERMINALS, IS_PHYSICAL and CONNECTED are strings here, so a JSON
    /// true or false throws under default System.Text.Json settings instead of binding. TCP_PORT is
    /// an int, so a quoted "8080" also fails unless number handling allows strings. SLOTCOUNT and
    /// SLOTS_USED are Object, so System.Text.Json fills them with a JsonElement whose kind must be
    /// checked before conversion.
    /// </summary>
    public class CAPIJsonKoCoKARTENTERMINAL
    {
        public string CTID { get; set; }
        public string IS_PHYSICAL { get; set; }
        public string MAC_ADRESS { get; set; }
        public string HOSTNAME { get; set; }
        public string IP_ADRESS { get; set; }
        public int TCP_PORT { get; set; }
        public Object SLOTCOUNT { get; set; }
        public Object SLOTS_USED { get; set; }
        /// <summary>
        /// Keys with a double underscore must keep both underscores to match.
        /// </summary>
        public string PRODUCTINFORMATION__CENTRAL { get; set; }
        public string PRODUCTINFORMATION__PRODUKTTYP { get; set; }
        public string PRODUCTINFORMATION__INFODATE { get; set; }
        public string PRODUCTINFORMATION__NAME { get; set; }
        public string PRODUCTINFORMATION__HERSTELLER { get; set; }
        public string PRODUCTINFORMATION__VERSION { get; set; }
        public string VALID_VERSION { get; set; }
        public string SMKT_AUT { get; set; }
        public string CORRELATION { get; set; }
        public string CONNECTED { get; set; }
        public string ACTIVEROLE { get; set; }
        public string ACTIVE_PAIRING { get; set; }
        public string ADMIN_USERNAME { get; set; }
        public string ADMIN_PASSWORD { get; set; }
        public string EHEALTH_INTERFACE_VERSION { get; set; }
    }

    public class CAPIJsonKoCoKT2M
    {
        public string ID_L { get; set; }
        public string ID_R { get; set; }
    }

    public class CAPIJsonKoCoMANDANTEN
    {
        public string ID { get; set; }
    }

    public class CAPIJsonKoCoRPINKT
    {
        public string ID_M { get; set; }
        public string ID_AP { get; set; }
        public string ID_KT { get; set; }
    }

    public class CAPIJsonKoCoCLIENTSYSTEME
    {
        public string ID { get; set; }
    }

    public class CAPIJsonKoCoCS2M
    {
        public string ID_L { get; set; }
        public string ID_R { get; set; }
    }

    public class CAPIJsonKoCoAP2M
    {
        public string ID_L { get; set; }
        public string ID_R { get; set; }
    }

    public class CAPIJsonKoCoSMB2M
    {
        public string ID_L { get; set; }
        public string ID_R { get; set; }
    }

    public class CAPIJsonKoCoARBEITSPLAETZE
    {
        public string ID { get; set; }
    }

    public class CAPIJsonKoCoKTE2AP
    {
        public string ID_L { get; set; }
        public string ID_R { get; set; }
    }

    public class CAPIJsonKoCoKT2AP
    {
        public string ID_L { get; set; }
        public string ID_R { get; set; }
    }

    /// Zertifikatsache ( Client-Zertifikat-Konfiguration )

    public class CAPIJsonKoCoAbrufCert
    {
        /// <summary>
        /// All certificate attributes, including the validity period and the SHA-256 fingerprint,
        /// are carried as strings; nothing here parses or checks them.
        /// </summary>
        public string CS_ID { get; set; }
        public string CERTIFICATE { get; set; }
        public string CERTIFICATE_DN { get; set; }
        public string CERTIFICATE_ISSUER { get; set; }
        public string CERTIFICATE_VALIDITY_PERIOD { get; set; }
        public string CERTIFICATE_SHA256_FINGERPRINT { get; set; }
        public string CERTIFICATE_CRYPTOGRAPHIC_METHOD { get; set; }
    }

    public class CAPIJsonKoCoClientCertDelete
    {
        public string CS_ID { get; set; }
    }

    public class CAPIJsonKoCoClientCertUpload
    {
        public string CS_ID { get; set; }
        public string CERTIFICATE { get; set; }
    }

    /// Backupwiederherstellung

    public class CAPIJsonKoCoExportConfigICCSN
    {
        /// <summary>
        /// The key is lower-case iccsn, while CAPIJsonKoCoSMBEN uses ICCSN; with case-sensitive
        /// matching these are different keys.
        /// </summary>
        public string iccsn { get; set; }
    }

    /// <summary>
    /// token and password are lower-case keys next to an upper-case OK, and each must keep its own
    /// casing.
    /// </summary>
    public class CAPIJsonKoCoExportConfigResponse
    {
        public string token { get; set; }
        public bool OK { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// CfgReference appears in Response2, Request3, Response3 and Request4. Response3 and Request4
    /// share CT_CONFIGS and Konnektor_C_SAK_AUT_FINGERPRINT with identical types, so values read
    /// from one response can be assigned straight into the next request. These shared names and
    /// types are the only link between the classes.
    /// </summary>
    public class CAPIJsonKoCoImportConfigRequest1
    {
        public string ImportPw { get; set; }
    }

    public class CAPIJsonKoCoImportConfigResponse2
    {
        public string CfgReference { get; set; }
        /// <summary>
        /// Under default System.Text.Json settings SigningTime must be an ISO 8601 string; any
        /// other format, or null, throws rather than binding.
        /// </summary>
        public DateTime SigningTime { get; set; }
        /// <summary>
        /// Typed Object, so System.Text.Json stores whatever JSON shape arrived as a JsonElement.
        /// </summary>
        public Object Certificate { get; set; }
        public bool OK { get; set; }
    }

    public class CAPIJsonKoCoImportConfigRequest3
    {
        public string CfgReference { get; set; }
    }

    public class CAPIJsonKoCoDeleteCTID
    {
        public string CTID { get; set; }
    }

    public class CAPIJsonKoCoImportCTID
    {
        public string CTID { get; set; }
    }

    public class CAPIJsonKoCoConnectCTID
    {
        /// <summary>
        /// The key CtId is distinct from the CTID key of CAPIJsonKoCoDeleteCTID and
        /// CAPIJsonKoCoImportCTID under case-sensitive matching.
        /// </summary>
        public string CtId { get; set; }
    }

    public class CAPIJsonKoCoImportConfigResponse3
    {
        public string CfgReference { get; set; }
        public string Konnektor_C_SAK_AUT_FINGERPRINT { get; set; }
        /// <summary>
        /// Each entry is a CAPIJsonKoCoImportCTID, so it carries only a CTID string.
        /// </summary>
        public List<CAPIJsonKoCoImportCTID> CT_CONFIGS { get; set; }
        public bool OK { get; set; }
    }

    public class CAPIJsonKoCoImportConfigRequest4
    {
        public List<CAPIJsonKoCoImportCTID> CT_CONFIGS { get; set; }
        public string Konnektor_C_SAK_AUT_FINGERPRINT { get; set; }
        public string CfgReference { get; set; }
    }

    /// Anwendungsfallkonfiguration

    public class CAPIJsonKoCoClientANCL_CUP
    {
        public string CS_ID { get; set; }
        public string USER_ID { get; set; }
        public string PASSWORD { get; set; }
    }

    public class CAPIJsonKoCoClientKonfiguration
    {
        /// <summary>
        /// The four ANCL flags are strings, so a JSON true or false would not bind into them under
        /// default settings. ANCL_CUP_LIST stays null when absent.
        /// </summary>
        public string ANCL_CAUT_MODE { get; set; }
        public string ANCL_DVD_OPEN { get; set; }
        public string ANCL_TLS_MANDATORY { get; set; }
        public string ANCL_CAUT_MANDATORY { get; set; }
        public List<CAPIJsonKoCoClientANCL_CUP> ANCL_CUP_LIST { get; set; }
    }

    ///ZGDP-Management

    public class CAPIJsonKoCoRegistrierungService
    {
        /// <summary>
        /// MGM_ZGDP_CONTRACTID and MGM_ZGDP_SMCB use the same keys as the two fields of
        /// CAPIJsonKoCoRegistrierungRequest. The access flag and its time are kept as strings.
        /// </summary>
        public string MGM_ZGDP_CONTRACTID { get; set; }
        public string MGM_ZGDP_REGSERVER { get; set; }
        public string MGM_ZGDP_SMCB { get; set; }
        public string MGM_TI_ACCESS_GRANTED { get; set; }
        public string MGM_TI_ACCESS_GRANTED_DATETIME { get; set; }
        public string MGM_TI_ACCESS_GRANTED_USED_SMCB { get; set; }
    }

    public class CAPIJsonKoCoRegistrierungRequest
    {
        public string MGM_ZGDP_CONTRACTID { get; set; }
        public string MGM_ZGDP_SMCB { get; set; }
    }

    public class CAPIJsonKoCoRegistrierungResponse
    {
        /// <summary>
        /// Only OK is a bool; the registration time and the statuses stay unparsed strings.
        /// </summary>
        public bool OK { get; set; }
        public string REGISTRATION_ADDITIONALINFO { get; set; }
        public string REGISTRATION_TIME { get; set; }
        public string REGISTRATION_STATUS { get; set; }
        public string CONTRACT_STATUS { get; set; }
    }

    ///Protokolleinträge

    public class CAPIJsonKoCoProtokolleintragRow
    {
        /// <summary>
        /// ID is a long and must arrive as a JSON number; TIMESTAMP is left as an unparsed string.
        /// </summary>
        public long ID { get; set; }
        public string TIMESTAMP { get; set; }
        public string SEVERITY { get; set; }
        public string TEXT { get; set; }
        public string PARAMETERS { get; set; }
    }

    public class CAPIJsonKoCoProtokolleintragResponse
    {
        /// <summary>
        /// total is its own field and nothing here ties it to rows.Count. rows stays null when the
        /// key is absent.
        /// </summary>
        public long total { get; set; }
        public List<CAPIJsonKoCoProtokolleintragRow> rows { get; set; }
    }
}
