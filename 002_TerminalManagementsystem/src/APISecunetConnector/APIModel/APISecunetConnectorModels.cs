/*
 * Plain data classes with public get/set properties and no behaviour, describing what is sent to
 * and returned by a connector's management interface: logins, backups, an information model,
 * certificates, status, network settings, updates and logs. Objects nest through lists or single
 * instances of one another, so CAPIInfomodell is the root of a tree that reaches through
 * CAPIKartenterminal down to CAPIKarte and CAPIKartenversion. Several entities point to others
 * only by internal id strings, not object references. No class has a constructor or initialiser,
 * so every List and object property is null until assigned or filled by a deserializer. Nullable
 * value types can be absent, while plain bool, int and long read false or 0 when unset.
 */
using System.Collections.Generic;

namespace APISecunetConnector.APIModel
{

    /// <summary>
    /// Holds one backup as a single string, and the class fixes no encoding for it, so whoever
    /// writes backupFile and whoever reads it must agree on one.
    /// </summary>
    public class CAPIBackupFile
    {
        public string backupFile { get; set; }
    }

    /// <summary>
    /// Holds username and password together with newPassword in a separate field, so one object
    /// carries both the current and a replacement password.
    /// </summary>
    public class CAPIAnmeldedaten
    {
        public string newPassword { get; set; }
        public string password { get; set; }
        public string username { get; set; }
    }

    /// <summary>
    /// Joins three entities, each by two strings: a public id (arbeitsplatzId, clientSystemId,
    /// mandantId) and an internal id.
    /// </summary>
    public class CAPIAufrufkontextMapping
    {
        public string arbeitsplatzId { get; set; }
        public string arbeitsplatzInternalId { get; set; }
        public string clientSystemId { get; set; }
        public string clientSystemInternalId { get; set; }
        public string mandantId { get; set; }
        public string mandantInternalId { get; set; }
    }

    /// <summary>
    /// CAPIInfomodellBackup uses this in place of CAPIAufrufkontextMapping, so the mappings in a
    /// backup keep only the three internal ids and no public ones.
    /// </summary>
    public class CAPIAufrufkontextMappingBackup
    {
        public string arbeitsplatzInternalId { get; set; }
        public string clientSystemInternalId { get; set; }
        public string mandantInternalId { get; set; }
    }

    /// <summary>
    /// Refers to card terminals only by internal id strings, kept in separate local and remote
    /// lists, and both lists stay null until set, so check them before iterating.
    /// </summary>
    public class CAPIArbeitsplatz
    {
        public string arbeitsplatzId { get; set; }
        public string internalId { get; set; }
        public List<string> localCardTerminalInternalIds { get; set; }
        public List<string> remoteCardTerminalInternalIds { get; set; }
    }

    /// <summary>
    /// errorMaxRetry is int?, so null means no value was given, whereas the three bool flags cannot
    /// be absent and read false when unset.
    /// </summary>
    public class CAPIClientSystemAnbindung
    {
        public string authenticationMode { get; set; }
        public bool dvdTlsNotMandatory { get; set; }
        public int? errorMaxRetry { get; set; }
        public bool serverAuthenticationUseSoftwareKey { get; set; }
        public bool tlsMandatory { get; set; }
    }


    /// <summary>
    /// Holds a single certificate string and a certificates list side by side, with key type,
    /// curve, keystore and password fields; generateNew is bool?, so it can be true, false or not
    /// given.
    /// </summary>
    public class CAPIClientSystemCertificate
    {
        public string certificate { get; set; }
        public List<string> certificates { get; set; }
        public string cryptType { get; set; }
        public string eccCurve { get; set; }
        public string filename { get; set; }
        public bool? generateNew { get; set; }
        public string internalId { get; set; }
        public string keystore { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Has the same filename, keystore, password and generateNew fields as
    /// CAPIClientSystemCertificate, without the certificate, key type or id fields.
    /// </summary>
    public class CAPIServerCertificate
    {
        public string filename { get; set; }
        public bool? generateNew { get; set; }
        public string keystore { get; set; }
        public string password { get; set; }
    }

    public class CAPIClientSystemUserCredential
    {
        public string internalId { get; set; }
        public string password { get; set; }
        public string username { get; set; }
    }

    /// <summary>
    /// Owns its certificates and user credentials as nested objects, unlike CAPIArbeitsplatz, which
    /// holds its terminals only by id.
    /// </summary>
    public class CAPIClientsystem
    {
        public List<CAPIClientSystemCertificate> certificates { get; set; }
        public string clientSystemId { get; set; }
        public string internalId { get; set; }
        public List<CAPIClientSystemUserCredential> userCredentials { get; set; }
    }

    /// <summary>
    /// All three flags are bool?, so an entry can leave any of them unset, and iccsn is the only
    /// string field.
    /// </summary>
    public class CAPIManagedSmbMgmt
    {
        public bool? autoPin { get; set; }
        public bool? autoPinVerificationEnabled { get; set; }
        public bool? hsm { get; set; }
        public string iccsn { get; set; }
    }

    /// <summary>
    /// Pairs an Arbeitsplatz internal id with a card terminal internal id; CAPIMandant holds a list
    /// of these pairs.
    /// </summary>
    public class CAPIRemotePinCardTerminals
    {
        public string arbeitsplatzInternalId { get; set; }
        public string cardTerminalInternalId { get; set; }
    }

    /// <summary>
    /// Mixes id references (assignedCardTerminalInternalIds and the pairs in
    /// remotePinCardTerminals) with nested CAPIManagedSmbMgmt objects.
    /// </summary>
    public class CAPIMandant
    {
        public List<string> assignedCardTerminalInternalIds { get; set; }
        public string internalId { get; set; }
        public List<CAPIManagedSmbMgmt> managedSmbs { get; set; }
        public string mandantId { get; set; }
        public List<CAPIRemotePinCardTerminals> remotePinCardTerminals { get; set; }
    }

    /// <summary>
    /// Every version part is a string, so ordering or comparing versions needs parsing outside this
    /// class.
    /// </summary>
    public class CAPIKartenversion
    {
        public string atr { get; set; }
        public string cos { get; set; }
        public string dataStructure { get; set; }
        public string gdo { get; set; }
        public string keyInfo { get; set; }
        public string logging { get; set; }
        public string objectSystem { get; set; }
        public string ptPers { get; set; }
    }

    /// <summary>
    /// Describes one card in a terminal slot; hasEccCert and hasRsaCert are plain bool and read
    /// false when unset, while expirationDate, insertTime and slotNo are nullable and may be null.
    /// </summary>
    public class CAPIKarte
    {
        public string cardTerminalHostname { get; set; }
        public string cardTerminal { get; set; }
        public string cardTerminalMacAddress { get; set; }
        public string cardhandle { get; set; }
        public string commonName { get; set; }
        public string generation { get; set; }
        public bool hasEccCert { get; set; }
        public long? expirationDate { get; set; }
        public string iccsn { get; set; }
        public string telematikid { get; set; }
        public string iccsnMaster { get; set; }
        public long? insertTime { get; set; }
        public bool hasRsaCert { get; set; }
        public int? slotNo { get; set; }
        public string type { get; set; }
        public CAPIKartenversion version { get; set; }
    }

    /// <summary>
    /// Version data is held as strings, and informationDate, a long?, is the only numeric field.
    /// </summary>
    public class CAPIKartenterminalProductinformation
    {
        public string ehealthInterfaceVersion { get; set; }
        public string firmwareGroupVersion { get; set; }
        public string firmwareVersion { get; set; }
        public string hardwareVersion { get; set; }
        public long? informationDate { get; set; }
        public string manufactirer { get; set; }
        public string model { get; set; }
        public string productTypeVersion { get; set; }
        public string sicctVersion { get; set; }
        public string softwareVersion { get; set; }
    }

    /// <summary>
    /// The full terminal record holds addressing (hostname, ipAddress, port, macAddress), an admin
    /// login, pairing and certificate data, runtime state such as connected, and the card slots;
    /// every value-typed field here is nullable, so any of them may be missing.
    /// </summary>
    public class CAPIKartenterminal
    {
        public string adminPassword { get; set; }
        public string adminUsername { get; set; }
        public string authCertificate { get; set; }
        public bool? autoUpdate { get; set; }
        public string cardTerminaId { get; set; }
        public bool? connected { get; set; }
        public string correlation { get; set; }
        public long? expirationAuthCertificate { get; set; }
        public string hostname { get; set; }
        public string internalId { get; set; }
        public string ipAddress { get; set; }
        public string label { get; set; }
        public string macAddress { get; set; }
        public string pairingConnetcorSubjectName { get; set; }
        public bool? physical { get; set; }
        public long? port { get; set; }
        public CAPIKartenterminalProductinformation productinformation { get; set; }
        public bool? rebewPairingNeeded { get; set; }
        public int? slotCount { get; set; }
        /// <summary>
        /// Each entry describes one slot's card, and since slotCount is a separate field, nothing
        /// here keeps it equal to the length of this list.
        /// </summary>
        public List<CAPIKarte> slotInfos { get; set; }
        public string userRole { get; set; }
        public bool? validSicctVersion { get; set; }
    }

    /// <summary>
    /// Keeps only the addressing and admin login fields of CAPIKartenterminal and drops runtime
    /// state, certificates and slot data; CAPIInfomodellBackup stores terminals in this form.
    /// </summary>
    public class CAPIKartenterminalBackup
    {
        public string adminPassword { get; set; }
        public string adminUsername { get; set; }
        public string hostname { get; set; }
        public string internalId { get; set; }
        public string ipAddress { get; set; }
        public string label { get; set; }
        public string macAddress { get; set; }
        public long? port { get; set; }
    }

    public class CAPIInfomodell
    {
        public List<CAPIArbeitsplatz> arbeitsplaetze { get; set; }
        public List<CAPIAufrufkontextMapping> aufrufkontexte { get; set; }
        public List<CAPIClientsystem> clientSystems { get; set; }
        public List<CAPIKartenterminal> kartenTerminals { get; set; }
        public List<CAPIMandant> mandanten { get; set; }
    }

    /// <summary>
    /// Has the same five lists as CAPIInfomodell, but aufrufkontexte and kartenTerminals use the
    /// reduced backup types while the other three lists reuse the full classes.
    /// </summary>
    public class CAPIInfomodellBackup
    {
        public List<CAPIArbeitsplatz> arbeitsplaetze { get; set; }
        public List<CAPIAufrufkontextMappingBackup> aufrufkontexte { get; set; }
        public List<CAPIClientsystem> clientSystems { get; set; }
        public List<CAPIKartenterminalBackup> kartenTerminals { get; set; }
        public List<CAPIMandant> mandanten { get; set; }
    }

    /// <summary>
    /// informationDate is a non-nullable long and reads 0 when no value is set.
    /// </summary>
    public class CAPIKonnektorVersion
    {
        public long informationDate { get; set; }
        public string productType { get; set; }
        public string productTypeVersion { get; set; }
        public string productVendorId { get; set; }
        public string productVendorName { get; set; }
        public string productCode { get; set; }
        public string productName { get; set; }
        public string hwVersion { get; set; }
        public string fwVersion { get; set; }
        public string serialNumber { get; set; }
        public string version { get; set; }
        public string buildTime { get; set; }
        public string gitBranch { get; set; }
        public string gitHash { get; set; }
        public string lastCommitMessage { get; set; }
        public string lastCommitTime { get; set; }
        /// <summary>
        /// Declared as object, so its runtime type depends on the deserializer that fills it, and
        /// code reading it must test the type before use.
        /// </summary>
        public object fmVersions { get; set; }
        public string smcKSupportHint { get; set; }
    }

    /// <summary>
    /// Splits errors into per-field and general messages, both held as plain string lists.
    /// </summary>
    public class CAPIValidierung
    {
        public List<string> fieldErrors { get; set; }
        public List<string> generalErrors { get; set; }
    }

    /// <summary>
    /// Pairs a backup information model with validation errors, and nothing here stops both from
    /// being set or both from being null, so readers check each one.
    /// </summary>
    public class CAPIRestresultInfomodellBackup
    {
        public CAPIInfomodellBackup data { get; set; }
        public CAPIValidierung errors { get; set; }
    }

    /// <summary>
    /// passwort and umfang are free strings, and no allowed values for umfang are defined here.
    /// </summary>
    public class CAPIBackupRequest
    {
        public string passwort { get; set; }
        public string umfang { get; set; }
    }

    public class CAPIBackupInformationen
    {
        public string publicKey { get; set; }
        public string piblicKeyHash { get; set; }
        public string timeStamp { get; set; }
    }

    /// <summary>
    /// port is a string here but a long? in CAPIKartenterminal and CAPIKartenterminalBackup, so
    /// copying between them needs a parse or format step, e.g. "8080" to 8080.
    /// </summary>
    public class CAPIKartenterminalBearbeitenDynamisch
    {
        public string hostname { get; set; }
        public string internalId { get; set; }
        public string ipAddress { get; set; }
        public string port { get; set; }
    }

    /// <summary>
    /// autoUpdate is a plain bool here, unlike the bool? in CAPIKartenterminal, so an unset value
    /// reads false, and validateAdminSession has no counterpart in the full record.
    /// </summary>
    public class CAPIKartenterminalBearbeitenStatisch
    {
        public string adminPassword { get; set; }
        public string adminUsername { get; set; }
        public bool autoUpdate { get; set; }
        public string internalId { get; set; }
        public string label { get; set; }
        public bool validateAdminSession { get; set; }
    }

    public class CAPITokenResult
    {
        public string confirmationToken { get; set; }
        public string tokenType { get; set; }
    }

    /// <summary>
    /// lastActivation and lastDeactivation are long? and null when not given, while
    /// successfulRegistered is a plain bool that defaults to false.
    /// </summary>
    public class CAPIOnlineAnbindung
    {
        public string additionalInfomation { get; set; }
        public string contractId { get; set; }
        public string contractStatus { get; set; }
        public long? lastActivation { get; set; }
        public long? lastDeactivation { get; set; }
        public string mandantId { get; set; }
        public string registrationServerUri { get; set; }
        public string smcbIccsn { get; set; }
        public bool successfulRegistered { get; set; }
    }

    /// <summary>
    /// Wraps a single CAPIOnlineAnbindung under a data property.
    /// </summary>
    public class CAPIOnlineAnbindungData
    {
        public CAPIOnlineAnbindung data { get; set; }
    }

    public class CAPIFreischaltungDurchfuehren
    {
        public bool mitPinEingabe { get; set; }
        public CAPIOnlineAnbindung contractId { get; set; }
    }

    /// <summary>
    /// retries is int?, so a missing count (null) stays distinct from 0 retries.
    /// </summary>
    public class CAPIPinStatus
    {
        public int? retries { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Every field is a string, including date and time values such as ExpiringDate and
    /// LastSyncSuccess, so any date handling must parse them first.
    /// </summary>
    public class CAPIOperationsStateParameter
    {
        public string Value { get; set; }
        public string Bedeutung { get; set; }
        public string CtID { get; set; }
        public string ExpiringDate { get; set; }
        public string Serial { get; set; }
        public string Iccsn { get; set; }
        public string NextUpdateCRL { get; set; }
        public string LastSyncSuccess { get; set; }
        public string LastSyncAttempt { get; set; }
        public string LastUpdateBNetzAVL { get; set; }
    }

    /// <summary>
    /// Gives severity and error type each as a string plus a numeric level, and parameters is a
    /// free-form string-to-string dictionary that is null until set.
    /// </summary>
    public class CAPIOperationState
    {
        public string mainCondition { get; set; }
        public string subCondition { get; set; }
        public string severity { get; set; }
        public int? severityLevel { get; set; }
        public string errorType { get; set; }
        public int? errorTypeLevel { get; set; }
        public bool? value { get; set; }
        public long? validFrom { get; set; }
        public Dictionary<string, string> parameters { get; set; }
    }

    /// <summary>
    /// Each VPN flag has its own state-date field, and every scalar field is nullable.
    /// </summary>
    public class CAPIConnectorStatus
    {
        public List<CAPIOperationState> operatingStates { get; set; }
        public bool? restartRequired { get; set; }
        public bool? vpnSisConnected { get; set; }
        public long? vpnSisConnectionStateDate { get; set; }
        public bool? vpnTiConnected { get; set; }
        public long? vpnTiConnectionStateDate { get; set; }
    }

    public class CAPINetworkNextHopOptionalTuple
    {
        public string network { get; set; }
        public string nexthop { get; set; }
    }

    public class CAPIClientIntranetRoutes
    {
        public List<CAPINetworkNextHopOptionalTuple> route { get; set; }
    }

    /// <summary>
    /// bandwidthLimits is an untyped object, and the route list sits inside the
    /// CAPIClientIntranetRoutes wrapper, so a null wrapper and an empty route list are different
    /// states; serviceTimeout is a plain long and reads 0 when unset.
    /// </summary>
    public class CAPINetzwerkAllgemeinKonfiguration
    {
        public object bandwidthLimits { get; set; }
        public CAPIClientIntranetRoutes clientIntranetRoutes { get; set; }
        public string internetMode { get; set; }
        public string intranetRoutesMode { get; set; }
        public long serviceTimeout { get; set; }
    }

    public class CAPIGeplantesUpdate
    {
        /// <summary>
        /// schedule is a millisecond time stamp, long? as in CAPIUpdateEinplanen and
        /// CAPIKsrGesplanteUpdates.
        /// </summary>
        public long? schedule { get; set; }
        public string updateId { get; set; }
    }

    /// <summary>
    /// Repeats the schedule and updateId of CAPIGeplantesUpdate and adds a cardTerminalIds list and
    /// a nachTerminals flag; it does not inherit from that class, so the shared fields are declared
    /// in both.
    /// </summary>
    public class CAPIUpdateEinplanen
    {
        public List<string> cardTerminalIds { get; set; }
        public bool? nachTerminals { get; set; }
        public long? schedule { get; set; }
        public string updateId { get; set; }
    }

    /// <summary>
    /// time and timeZone are both strings, and combining them into a DateTime is left to the code
    /// that uses them.
    /// </summary>
    public class CAPIZeit
    {
        public string time { get; set; }
        public string timeZone { get; set; }
    }

    /// <summary>
    /// Every field is a string, including bytes and both timestamp forms.
    /// </summary>
    public class CAPILogEntry
    {
        public string bytes { get; set; }
        public string message { get; set; }
        public string severity { get; set; }
        public string timestamp { get; set; }
        public string timestampAsDateTime { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// active and licenced are separate flags, and validFrom and validTo are strings, unlike the
    /// long time stamps used in other classes here.
    /// </summary>
    public class CAPIFeature
    {
        public bool active { get; set; }
        public int count { get; set; }
        public string feature { get; set; }
        public bool licenced { get; set; }
        public string validFrom { get; set; }
        public string validTo { get; set; }
    }

    /// <summary>
    /// fileSize is a non-nullable long and reads 0 when unset, while manualUploaded is long? and
    /// may be null.
    /// </summary>
    public class CAPIUpdateFile
    {
        public long fileSize { get; set; }
        public string filename { get; set; }
        public long? manualUploaded { get; set; }
        public string notes { get; set; }
    }

    /// <summary>
    /// upgradeVersion, sameVersion and downgradeVersion are three independent bools, and nothing in
    /// the class keeps exactly one of them true.
    /// </summary>
    public class CAPIUpdateInformationMgmt
    {
        public string productVendorId { get; set; }
        public string productCode { get; set; }
        public string hwVersion { get; set; }
        public string fwVersion { get; set; }
        public bool upgradeVersion { get; set; }
        public bool sameVersion { get; set; }
        public bool downgradeVersion { get; set; }
        public string updateId { get; set; }
        public string phase { get; set; }
        public bool trialUpdate { get; set; }
        public string productName { get; set; }
        public long? creationDate { get; set; }
        public long? completionDate { get; set; }
        public long? deploymentDeadline { get; set; }
        public long? deplymentStartDate { get; set; }
        public string fmPriority { get; set; }
        public List<CAPIUpdateFile> firmwareFiles { get; set; }
        public List<CAPIUpdateFile> documentationFiles { get; set; }
        public List<string> receivedForRequestFwVersion { get; set; }
        public string firmwareReleaseNotes { get; set; }
        public string firmwareGroupReleaseNotes { get; set; }
        public long? downloadSuccessful { get; set; }
        public bool downloaded { get; set; }
        public bool manualUpdate { get; set; }
        public bool terminalUpdate { get; set; }
        public bool critical { get; set; }
    }

    /// <summary>
    /// Ties an updateId to one terminalId, a firmware version and a schedule; CAPIKsrInfo lists
    /// these in scheduledUpdates.
    /// </summary>
    public class CAPIKsrGesplanteUpdates
    {
        public string fwVersion { get; set; }
        public long? schedule { get; set; }
        public string terminalId { get; set; }
        public string updateId { get; set; }
    }

    /// <summary>
    /// Gives update information in separate card terminal and connector lists, next to three plain
    /// string lists for downloaded, downloading and installing updates.
    /// </summary>
    public class CAPIKsrInfo
    {
        public long? lastUpdate { get; set; }
        public List<CAPIUpdateInformationMgmt> cardTerminalUpdateInformation { get; set; }
        public List<CAPIUpdateInformationMgmt> connectorUpdateInformation { get; set; }
        public List<string> downloadedUpdates { get; set; }
        public List<string> downloadingUpdates { get; set; }
        public List<string> installingUpdates { get; set; }
        public List<CAPIKsrGesplanteUpdates> scheduledUpdates { get; set; }
    }

    /// <summary>
    /// Carries a new password and the current one; CAPIAnmeldedaten names the same pair password
    /// and newPassword.
    /// </summary>
    public class CAPIChangePasswortRequest
    {
        public string password { get; set; }
        public string passwordCurrent { get; set; }
    }
}
