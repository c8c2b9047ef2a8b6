/*
 * Holds one operational state record as settable properties with no logic: nullable flags, text
 * fields (times included, kept as strings) and a string-to-string map of error parameters.
 */
using System.Collections.Generic;

namespace RiseConnector.APIModel
{
    public class CAPIJsonRiseOperationalState
    {
        /// <summary>
        /// Nullable, so an unset value stays null instead of reading as false.
        /// </summary>
        public bool? active { get; set; }
        public string description { get; set; }
        public string errorCondition { get; set; }
        public string errorConditionWithParameter { get; set; }
        public string maxDetectionTime { get; set; }
        public bool? resettable { get; set; }
        public string severity { get; set; }
        public string type { get; set; }
        public string validFrom { get; set; }
        public Dictionary<string,string> errorParameterMap { get; set; }
    }
}
