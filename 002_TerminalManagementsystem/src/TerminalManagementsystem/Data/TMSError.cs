/*
 * Named integer error codes, grouped by hundreds, that callers use instead of bare numbers;
 * changing a value changes what code that compares against the literal number sees.
 */
namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Fehlercodes der TmsApi (Feld Errorcode der Antwort).
    /// </summary>
    public static class TMSError
    {
        /// <summary>
        /// 1001 to 1006 cover token and user checks, 1101 to 1105 event and report lookups, and
        /// 1201 to 1208 connection rights, subnets and WireGuard.
        /// </summary>
        public const int AuthorizationTokenNichtGefunden = 1001;
        public const int APIAuthorizationTokenIstUngueltig = 1002;
        public const int APIGetTokenFehlgeschlagen = 1003;
        public const int APINutzerNichtGefunden = 1004;
        public const int APINutzerAuthentifizierungFehlgeschlagen = 1005;
        public const int APINutzerAuthorisierungFehlgeschlagen = 1006;
        public const int APIKeinEreignisnameNichtGefunden = 1101;
        public const int APIKeinErgebnisGefunden = 1102;
        public const int APIExecEventKeinEreignisname = 1103;
        public const int APIReportKeinEreignisname = 1104;
        public const int APIReportKeinErgebnisGefunden = 1105;
        public const int APIVerbindungsrechtFehlt = 1201;
        public const int APIKeinSubnetz = 1202;
        public const int APIUngueltigeAnzahlKonfigurationen = 1203;
        /// <summary>
        /// 1204 and 1205 are separate codes despite near-identical names, so a comparison must use
        /// the exact one.
        /// </summary>
        public const int APIKeineFreieWireGuardKonfiguration = 1204;
        public const int APIKeineFreieWireGuardKonfigurationVorhanden = 1205;
        public const int APIFehlerInWireGuardKonfiguration = 1206;
        public const int APIWireGuardSubnetzeNichtGefunden = 1207;
        public const int APIWireGuardSchnittstellenNichtGefunden = 1208;
    }
}
