/*
 * Holds a Mandant id and workplace id as strings, plus three nullable flags and three nullable
 * string lists.
 */
namespace TerminalManagementsystem.Models
{
    public class GetWorkplaces
    {
        public string mandantid { get; set; }
        public string workplaceid { get; set; }
        /// <summary>
        /// A null flag stays distinct from false.
        /// </summary>
        public bool? apisin { get; set; }
        public bool? apisein { get; set; }
        public bool? apisrpin { get; set; }
        public List<string>? rpinkts { get; set; }
        public List<string>? entferntkts { get; set; }
        public List<string>? lokalkts { get; set; }
    }
}
