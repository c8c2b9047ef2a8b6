/*
 * Plain JSON body classes for network settings, the clock, update offers, update planning and
 * status, product and operational status, and OTP requests; none has behaviour. No serializer
 * attributes appear, so each key is the property name exactly as written. A missing key leaves
 * strings and lists null and numbers and bools at 0 or false. The update classes are near copies
 * of each other: the card terminal variants add CTID, the request variants add a lower-case check
 * flag, and CAPIJsonKoCoAktualisierungPlanung bundles one connector entry with a list of card
 * terminal entries.
 */
using System;
using System.Collections.Generic;

namespace KoCoConnector.APIModel
{
    ///Netzwerkkonfiguration

    public class ANLW_LEKTR_INTRANET_ROUTE
    {
        /// <summary>
        /// Both values are plain strings; no address or segment format is checked here.
        /// </summary>
        public string SEGMENT { get; set; }
        public string HOP { get; set; }
    }

    public class ANLW_AKTIVE_BESTANDSNETZ
    {
        /// <summary>
        /// ACTIVE reads as false when the key is missing.
        /// </summary>
        public bool ACTIVE { get; set; }
        public string ID { get; set; }
        public string NAME { get; set; }
        public string NETWORKADRESS { get; set; }
    }

    public class CAPIJsonKoCoNetzwerkKonfiguration
    {
        /// <summary>
        /// Almost every setting is a string, DHCP states and modes included. Only the two MTU
        /// values and ANLW_WAN_TRAFFICSHAPING are longs, so they must arrive as JSON numbers and
        /// read as 0 when absent.
        /// </summary>
        public string DHCP_CLIENT_WAN_STATE { get; set; }
        public string ANLW_WAN_ADAPTER_MODUS { get; set; }
        public string ANLW_IAG_ADDRESS { get; set; }
        /// <summary>
        /// A single string, whereas ANLW_AKTIVE_BESTANDSNETZE is a list of objects; the two keys
        /// carry different JSON shapes.
        /// </summary>
        public string ANLW_IA_BESTANDSNETZE { get; set; }
        public long ANLW_WAN_MTU { get; set; }
        public string ANLW_WAN_SUBNETMASK { get; set; }
        public string NET_SIS { get; set; }
        public string ANLW_LAN_SUBNETMASK { get; set; }
        public List<ANLW_LEKTR_INTRANET_ROUTE> ANLW_LEKTR_INTRANET_ROUTES { get; set; }
        public string NET_TI_GESICHERTE_FD { get; set; }
        public string ANLW_WAN_NETWORK_SEGMENT { get; set; }
        public string DNS_TOP_LEVEL_DOMAIN_TI { get; set; }
        public string DHCP_CLIENT_LAN_STATE { get; set; }
        public string NET_TI_OFFENE_FD { get; set; }
        public long ANLW_LAN_MTU { get; set; }
        public string MGM_KONN_HOSTNAME { get; set; }
        public string ANLW_INTRANET_ROUTES_MODUS { get; set; }
        public string ANLW_LAN_IP_ADDRESS { get; set; }
        public string ANLW_ANBINDUNGS_MODUS { get; set; }
        public long ANLW_WAN_TRAFFICSHAPING { get; set; }
        public string DNS_TOP_LEVEL_DOMAIN_TI_WA { get; set; }
        public string ANLW_WAN_IP_ADDRESS { get; set; }
        public string ANLW_LAN_NETWORK_SEGMENT { get; set; }
        public List<ANLW_AKTIVE_BESTANDSNETZ> ANLW_AKTIVE_BESTANDSNETZE { get; set; }
        public string NET_TI_DEZENTRAL { get; set; }
        public string ANLW_INTERNET_MODUS { get; set; }
        public string NET_TI_ZENTRAL { get; set; }
    }

    /// Sytemuhr

    public class CAPIJsonKoCoSystemuhr
    {
        /// <summary>
        /// Kept as a string; no time format is enforced here.
        /// </summary>
        public string TIME_TO_SET { get; set; }
    }

    /// Konnektoraktualisierung

    public class CAPIJsonKoCoKonnektorAktualisierung
    {
        /// <summary>
        /// check is lower-case and defaults to false; the Response variants below lack it.
        /// </summary>
        public bool check { get; set; }
        public string FW_VERSION { get; set; }
        public string FW_VERSION_CURRENT { get; set; }
        public string HW_VERSION { get; set; }
        /// <summary>
        /// IS_NEWER is a string, so a JSON true fails to bind under default System.Text.Json
        /// settings.
        /// </summary>
        public string IS_NEWER { get; set; }
        public string SHORTNAME { get; set; }
        /// <summary>
        /// UPDATE_ID is a string here but an int in CAPIJsonKoCoAktualisierungStatusResponse and
        /// CAPIJsonKoCoAktualisierungDeleteJob, so moving an ID between them needs parsing, e.g.
        /// "12" to 12.
        /// </summary>
        public string UPDATE_ID { get; set; }
        public string UPDATE_ID_SUFFIX { get; set; }
        public string VENDOR_ID { get; set; }
    }

    //Kartenterminal-Update
    public class CAPIJsonKoCoKartenterminalAktualisierung
    {
        public bool check { get; set; }
        /// <summary>
        /// CTID is the only field this class adds to the connector variant, and it ties each entry
        /// to one card terminal.
        /// </summary>
        public string CTID { get; set; }
        public string FW_VERSION { get; set; }
        public string FW_VERSION_CURRENT { get; set; }
        public string HW_VERSION { get; set; }
        public string IS_NEWER { get; set; }
        public string SHORTNAME { get; set; }
        public string UPDATE_ID { get; set; }
        public string UPDATE_ID_SUFFIX { get; set; }
        public string VENDOR_ID { get; set; }
    }

    public class CAPIJsonKoCoKartenterminalAktualisierungResponse
    {
        public string HW_VERSION { get; set; }
        public string CTID { get; set; }
        public string SHORTNAME { get; set; }
        public string FW_VERSION_CURRENT { get; set; }
        public string UPDATE_ID { get; set; }
        public string IS_NEWER { get; set; }
        public string FW_VERSION { get; set; }
        public string UPDATE_ID_SUFFIX { get; set; }
        public string VENDOR_ID { get; set; }
    }

    public class CAPIJsonKoCoKonnektorAktualisierungResponse
    {
        public string FW_VERSION { get; set; }
        public string FW_VERSION_CURRENT { get; set; }
        public string HW_VERSION { get; set; }
        public string IS_NEWER { get; set; }
        public string SHORTNAME { get; set; }
        public string UPDATE_ID { get; set; }
        public string UPDATE_ID_SUFFIX { get; set; }
        public string VENDOR_ID { get; set; }
    }

    /// Aktualisierung
    public class CAPIJsonKoCoAktualisierungStatusResponse
    {
        public string EXECUTIONERROR { get; set; }
        public string SHORTNAME { get; set; }
        public string UPDATE_STATUS_DESC { get; set; }
        /// <summary>
        /// UPDATE_STATUS_STEP and UPDATE_ID are ints, so a quoted number fails to bind by default
        /// and a missing key reads as 0.
        /// </summary>
        public int UPDATE_STATUS_STEP { get; set; }
        public string EXECUTIONTIME { get; set; }
        public int UPDATE_ID { get; set; }
        public string ADDITIONAL_INFO { get; set; }
        public string FW_VERSION { get; set; }
        public string UPDATE_STATUS_ENUM_NAME { get; set; }
        public string VENDOR_ID { get; set; }
    }

    public class CAPIJsonKoCoAktualisierungDeleteJob
    {
        public int UPDATE_ID { get; set; }
    }

    public class CAPIJsonKoCoAktualisierungAbruf
    {
        /// <summary>
        /// total is int?, so a JSON null binds as null, unlike the long totals elsewhere. Each rows
        /// entry is an Object, so System.Text.Json yields JsonElements that the caller must
        /// interpret.
        /// </summary>
        public int? total { get; set; }
        public List<Object> rows { get; set; }
    }

    public class CAPIJsonKoCoAktualisierungPlanung
    {
        /// <summary>
        /// A single connector entry, which may be null when absent, next to a list of card terminal
        /// entries.
        /// </summary>
        public CAPIJsonKoCoKonnektorAktualisierung CONNUPDATE { get; set; }
        public List<CAPIJsonKoCoKartenterminalAktualisierung> CTUPDATES { get; set; }
    }

    /// Statusanzeige

    public class CAPIJsonKoCoStatusProduktinformationen
    {
        public string PRODUCTINFORMATION_PRODUCT_TYPE_ID { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_TYPE_VERSION { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_VENDOR_NAME { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_VENDOR_ID { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_NAME { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_CODE { get; set; }
        public string PRODUCTINFORMATION_HW_VERSION { get; set; }
        public string PRODUCTINFORMATION_FW_VERSION { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_VERSION_CENTRAL { get; set; }
        public string PRODUCTINFORMATION_FW_GRP_VERSION { get; set; }
        public string PRODUCTINFORMATION_PRODUCT_INFODATE { get; set; }
        public string MGM_KONN_HOSTNAME { get; set; }
        /// <summary>
        /// TSL_SEQUENZNUMMER and BNETZAVL_SEQUENZNUMMER are the only ints here; every time and date
        /// stays a string.
        /// </summary>
        public int TSL_SEQUENZNUMMER { get; set; }
        public string TSL_STATUS_STARTINGTIME { get; set; }
        public string TSL_NEXT_UPDATE { get; set; }
        public string TSL_TYP { get; set; }
        public string TSL_FINGERPRINT { get; set; }
        public string BNETZAVL_NEXT_UPDATE { get; set; }
        public string BNETZAVL_LAST_VALIDATION_TIME { get; set; }
        public int BNETZAVL_SEQUENZNUMMER { get; set; }
        public string BNETZAVL_VALIDITY { get; set; }
    }

    public class CAPIJsonKoCoStatusOperationalState
    {
        /// <summary>
        /// Keys with a double underscore must keep both underscores to match.
        /// </summary>
        public string OPERATIONALSTATE__TIMESTAMP { get; set; }
        public string OPERATIONALSTATE__CONDITION { get; set; }
        public string OPERATIONALSTATE__TYPE { get; set; }
        public string OPERATIONALSTATE__SEVERITY { get; set; }
        public string OPERATIONALSTATE__PARAMETERS { get; set; }
    }

    ///OTP

    public class CAPIJsonKoCoOTP
    {
        public string ID { get; set; }
    }

    public class CAPIJsonKoCoOTPResponse
    {
        /// <summary>
        /// The OTP is carried as a string next to the OK flag.
        /// </summary>
        public string OTP { get; set; }
        public bool OK { get; set; }
    }
}
