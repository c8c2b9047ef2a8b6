/*
 * Display node for one card terminal with its MAC, IP, SICCT name and connection flag. Karten
 * holds its KartenBaum children, forming a terminal-to-card tree.
 */
namespace BRIRENEX.Konnektor.Models
{
	public class KartenterminalBaum
	{
		public int KartenterminalId { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "MAC-Adresse")]
		public string? MACAddress { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "IP-Adresse")]
		public string? IPAdress { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "SICCT Name")]
		public string? CardTerminalName { get; set; }

		[System.ComponentModel.DataAnnotations.Display(Name = "Verbunden")]
		public bool isConnected { get; set; }

		public List<KartenBaum>? Karten { get; set; }
	}
}
