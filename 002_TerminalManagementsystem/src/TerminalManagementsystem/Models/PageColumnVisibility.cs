/*
 * Entities for column display: a PageColumnVisibility row says whether one column on one page is
 * visible for one user, and PageColumns maps a string key to a column name.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class PageColumnVisibility
    {
        [Key]
        public int PageColumnOrderId { get; set; }
        public string? Benutzer { get; set; }
        public string? SeitenName { get; set; }
        public string? Spaltenbezeichnung { get; set; }
        public bool Sichtbar { get; set; }
    }
    public class PageColumns
    {
        [Key]
        public string ind { get; set; } = default!;
        public string colname { get; set; } = default!;
    }
}
