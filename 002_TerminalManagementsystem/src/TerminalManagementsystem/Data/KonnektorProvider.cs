/*
 * Exposes four fixed five-letter provider identifiers through static getters. The fields are
 * readonly, so each getter always returns the same string. Nothing here maps these identifiers to
 * names.
 */
namespace TerminalManagementsystem.Data

{
    public static class KonnektorProvider

    {
        private static readonly string _secunetid = "SECUN";  // Secunet AG
        private static readonly string _kocoid = "KOCOC";  // KOCO Connector GmbH
        private static readonly string _riseid = "RISEG";  // RISE
        private static readonly string _ehexid = "EHEXP";  // e-Health Experts GmbH

        public static string getProviderIdSecunet()
        {
            return _secunetid;
        }

        public static string getProviderIdKoCo()
        {
            return _kocoid;
        }

        public static string getProviderIdRise()
        {
            return _riseid;
        }

        public static string getProviderIdeHex()
        {
            return _ehexid;
        }

    }
}
