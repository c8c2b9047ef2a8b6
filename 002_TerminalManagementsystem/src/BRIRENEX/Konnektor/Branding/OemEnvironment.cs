namespace BRIRENEX.Konnektor.Branding
{
    /// <summary>
    /// Das OEM-Branding der Installation: Partnername und Logo (Web und Druck).
    /// Konfiguration: Branding:Partner, Branding:Logo (relativ zu wwwroot).
    /// </summary>
    public sealed class OemBranding
    {
        public string Partner { get; init; } = "Standard";

        /// <summary>Web-Pfad des Logos, z. B. /images/logo.png</summary>
        public string LogoPath { get; init; } = "/images/logo.png";

        /// <summary>Dateipfad des Logos fuer PDF-Berichte</summary>
        public string PrintLogoPath { get; init; } = "";
    }

    public static class OemEnvironment
    {
        private static OemBranding? _branding;

        /// <summary>
        /// Liest das Branding aus der Konfiguration und merkt es sich fuer spaetere Aufrufe von Branding(env).
        /// </summary>
        public static OemBranding UseBranding(IWebHostEnvironment env, IConfiguration config)
        {
            var logo = config["Branding:Logo"] ?? "/images/logo.png";
            _branding = new OemBranding
            {
                Partner = config["Branding:Partner"] ?? "Standard",
                LogoPath = logo,
                PrintLogoPath = Path.Combine(env.WebRootPath ?? env.ContentRootPath, logo.TrimStart('/'))
            };
            return _branding;
        }

        public static OemBranding Branding(IWebHostEnvironment env)
        {
            return _branding ?? new OemBranding { PrintLogoPath = Path.Combine(env.WebRootPath ?? env.ContentRootPath, "images", "logo.png") };
        }
    }

    /// <summary>
    /// Branding je Request: das Logo als URL unter dem PathBase der Anwendung.
    /// </summary>
    public sealed class RequestBranding
    {
        private readonly IHttpContextAccessor _accessor;
        private readonly OemBranding _branding;

        public RequestBranding(IHttpContextAccessor accessor, OemBranding branding)
        {
            _accessor = accessor;
            _branding = branding;
        }

        public string Logo => $"{_accessor.HttpContext?.Request.PathBase}{_branding.LogoPath}";
    }

    /// <summary>
    /// Darstellung des Logos im Layout (Branding:LogoHeight, Pixel).
    /// </summary>
    public sealed class OemLogoStyle
    {
        public int Height { get; init; } = 40;

        public static OemLogoStyle FromConfiguration(IConfiguration config)
        {
            return new OemLogoStyle { Height = config.GetValue("Branding:LogoHeight", 40) };
        }
    }
}
