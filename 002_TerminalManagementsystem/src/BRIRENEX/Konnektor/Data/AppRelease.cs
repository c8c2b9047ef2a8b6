/*
 * Reads the build's version and release date from assembly attributes once, when the static
 * properties initialize. The version prefers the informational version, otherwise the three-part
 * assembly version, and the date comes only from the ReleaseDate metadata entry.
 */
using System.Globalization;
using System.Reflection;

namespace BRIRENEX.Konnektor.Data
{
    //Static, read-only display information about the application build.
    public static class AppRelease
    {
        //Semantic version without the (possibly commit hash suffixed) SourceRevisionId.
        public static string Version { get; } = ReadVersion();

        //Release date from the "ReleaseDate" assembly metadata, if present and valid.
        public static DateOnly? Date { get; } = ReadDate();

        /// <summary>
        /// A missing or unparseable date shows as "unbekannt"; otherwise it shows a two-digit day
        /// and month and a four-digit year, separated by dots.
        /// </summary>
        public static string DateForDisplay => Date?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) ?? "unbekannt";

        private static string ReadVersion()
        {
            var asm = typeof(AppRelease).Assembly;
            var informationalVersion = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(informationalVersion))
            {
                var plus = informationalVersion.IndexOf('+');
                // Everything from the first '+' on is dropped, e.g. "1.4.2+a1b2" becomes "1.4.2".
                return plus < 0 ? informationalVersion : informationalVersion[..plus];
            }
            return asm.GetName().Version?.ToString(3) ?? "unbekannt";
        }

        private static DateOnly? ReadDate()
        {
            var raw = typeof(AppRelease).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "ReleaseDate")?.Value;

            // A missing key, a null value or any text not exactly in yyyy-MM-dd form gives null
            // rather than an exception.
            return DateOnly.TryParseExact(raw, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var date) ? date : null;
        }
    }
}
