using PdfSharp.Fonts;

namespace BRIRENEX.Konnektor.Data
{
    /// <summary>
    /// Liefert PDFsharp die Schrift Manrope (normal und fett) fuer die PDF-Berichte.
    /// Gesucht wird in wwwroot/fonts, danach im Schriftordner des Systems (Debian: fonts-manrope).
    /// </summary>
    public class PdfSharpFontResolver : IFontResolver
    {
        private readonly string[] _fontDirectories;

        public PdfSharpFontResolver(IWebHostEnvironment env)
        {
            _fontDirectories = new[]
            {
                Path.Combine(env.WebRootPath ?? env.ContentRootPath, "fonts"),
                "/usr/share/fonts/truetype/manrope"
            };
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(bold ? "Manrope-Bold" : "Manrope-Regular");
        }

        public byte[]? GetFont(string faceName)
        {
            foreach (var directory in _fontDirectories)
            {
                var file = Path.Combine(directory, faceName + ".ttf");
                if (File.Exists(file))
                {
                    return File.ReadAllBytes(file);
                }
            }
            return null;
        }
    }
}
