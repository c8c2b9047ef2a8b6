/*
 * Merges key/value pairs into a JSON settings file, creating the file as an empty object when it
 * is absent. For each entry the current JSON text is parsed, the colon-separated key is walked
 * recursively to set the value, and the result is serialized back to text, so later entries see
 * earlier ones.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BRIRENEX.Konnektor.Data
{
    //Updates values in the application settings JSON file (colon separated keys for nested values).
    public class AppSettingsUpdater
    {
        private const string EmptyJson = "{}";

        public void UpdateAppSetting(Dictionary<string, Object> newentries, string settinsgFileName = "appsettings.json")
        {
            //fall back to the default settings file if the given one does not exist
            if (!File.Exists(settinsgFileName))
                settinsgFileName = "appsettings.json";

            if (!File.Exists(settinsgFileName))
                File.WriteAllText(settinsgFileName, EmptyJson);

            // Any exception is swallowed, for instance from a key segment whose existing value is
            // not a JSON object; because the file is written only after the loop, it then keeps
            // its earlier content.
            try
            {
                var jsonString = File.ReadAllText(settinsgFileName);
                foreach (var entry in newentries)
                {
                    var dict = UpdateJson(entry.Key, entry.Value, jsonString);
                    jsonString = JsonSerializer.Serialize(dict, new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    });
                }
                File.WriteAllText(settinsgFileName, jsonString);
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Updates a key that can contain ':' to a nested json.
        /// </summary>
        private Dictionary<string, object>? UpdateJson(string key, Object value, String jsonSegment)
        {
            // Comments and trailing commas are accepted when reading, but comments are not kept in
            // the rewritten file.
            var dict = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonSegment, new JsonSerializerOptions
            {
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            });

            var keys = key.Split(':');
            if (keys.Length > 1)
            {
                var restofkey = String.Join(':', keys.Skip(1));
                // An existing nested value is a JsonElement whose text is parsed again in the
                // recursive call; e.g. "Logging:LogLevel:Default" sets Default inside LogLevel
                // inside Logging, and any missing level starts from an empty object.
                var subsection = dict.ContainsKey(keys[0]) && dict[keys[0]] != null ? dict[keys[0]].ToString() : EmptyJson;

                dict[keys[0]] = UpdateJson(restofkey, value, subsection);
            }
            else
                dict[key] = value;

            return dict;
        }
    }
}
