/*
 * Display row for one card inside a terminal tree. It holds a numeric card id, and the slot, card
 * type, ICCSN, expiry and PIN status are all kept as plain strings.
 */
namespace BRIRENEX.Konnektor.Models
{
	public class KartenBaum
	{
		public int KarteId { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "Slot")]
		public string? Slot { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "Kartentyp")]
		public string? CardType { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "ICCSN")]
		public string? Iccsn { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "Ablauf")]
		public string? ExpirationDate { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "PIN-STatus")]
		public string? PINStatus { get; set; }
	}
}
