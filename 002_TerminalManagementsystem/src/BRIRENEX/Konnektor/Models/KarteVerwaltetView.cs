using System.ComponentModel.DataAnnotations;

namespace BRIRENEX.Konnektor.Models
{
	/// <summary>
	/// One PIN status result for a connector, terminal and slot, with the client context used for
	/// the query.
	/// </summary>
	public class PinStatusItem
	{
		/// <summary>
		/// Konnektorinformationen
		/// </summary>
		[Display(Name = "Konnektor")]
		public string? Konnektor { get; set; }
		/// <summary>
		/// Erhobene Kartenterminal-Informationen
		/// </summary>
		[Display(Name = "Kartenterminal")]
		public string? Kartenterminal { get; set; }
		/// <summary>
		/// Slot-Nummer
		/// </summary>
		[Display(Name = "Slot")]
		public string? Slot { get; set; }
		/// <summary>
		/// Antwort der PIN-Status-Abfrage
		/// </summary>
		[Display(Name = "PIN-Status")]
		public string? PinStatus { get; set; }
		/// <summary>
		/// Antwort der PIN.QES-Status-Abfrage
		/// </summary>
		[Display(Name = "PIN.QES-Status")]
		public string? Pin2Status { get; set; }
		/// <summary>
		/// ClientSystem.MandantId
		/// </summary>
		[Display(Name = "MandantId")]
		public string? MandantId { get; set; }
		/// <summary>
		/// ClientSystem.ClientSystemId
		/// </summary>
		[Display(Name = "ClientSystemId")]
		public string? ClientSystemId { get; set; }
		/// <summary>
		/// Erhebungszeitpunkt des PIN-Status
		/// </summary>
		[Display(Name = "Pin-Status seit")]
		public DateTime GetPinStatusTimestamp { get; set; }
		/// <summary>
		/// Erhebungszeitpunkt des PIN.QES-Status
		/// </summary>
		[Display(Name = "Pin.QES-Status seit")]
		public DateTime GetPin2StatusTimestamp { get; set; }
	}

	/// <summary>
	/// Pairs one card with its PIN status rows. Both properties may be null, so views must check
	/// before use.
	/// </summary>
	public class KarteVerwaltetView
	{
		[Display(Name = "PIN-Status")]
		public List<PinStatusItem>? PinStatusListe { get; set; }
		public KarteVerwaltet? Karte { get; set; }
	}


}
