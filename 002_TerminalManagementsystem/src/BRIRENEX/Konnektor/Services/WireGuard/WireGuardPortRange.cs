using Microsoft.Extensions.Configuration;

namespace BRIRENEX.Konnektor.Services.WireGuard
{
    /// <summary>
    /// Erlaubter Bereich der WireGuard-Eingangsports (appsettings: WireGuardConfig:ListenPortMin / WireGuardConfig:ListenPortMax).
    /// </summary>
    public sealed class WireGuardPortRange
    {
        public int Min { get; }
        public int Max { get; }

        private WireGuardPortRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>Liest den Bereich aus der Konfiguration; ohne Angabe gilt 51820 bis 51920.</summary>
        public static WireGuardPortRange FromConfiguration(IConfiguration configuration)
        {
            int min = configuration.GetValue("WireGuardConfig:ListenPortMin", 51820);
            int max = configuration.GetValue("WireGuardConfig:ListenPortMax", 51920);
            return new WireGuardPortRange(min, max);
        }

        public bool Contains(int port) => port >= Min && port <= Max;

        public string Describe() => $"{Min} bis {Max}";
    }
}
