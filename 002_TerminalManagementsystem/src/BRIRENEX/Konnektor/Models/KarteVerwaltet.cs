/*
 * A record of one managed card: its version fields, the card holder data, the PIN and the
 * certificate expiry. The Display attributes supply German labels, and a dotted day.month.year
 * format is used for the expiry date.
 */
using System.ComponentModel.DataAnnotations;

namespace BRIRENEX.Konnektor.Models
{
	public class KarteVerwaltet
	{

		/// <summary>
		/// The Key attribute makes KarteGesammeltId the primary key instead of relying on naming
		/// conventions.
		/// </summary>
		[Key]
		public int KarteGesammeltId { get; set; }

		[Display(Name = "Kartentyp")]
		public string? CardType { get; set; }

		[Display(Name = "Betriebssystem (COS)")]
		public string? COSVersion { get; set; }

		[Display(Name = "Version Objektsystem")]
		public string? ObjectSystemVersion { get; set; }

		[Display(Name = "Version Produkttyp")]
		public string? CardPTPersVersion { get; set; }

		[Display(Name = "Version Speicherstrukturen")]
		public string? DataStructureVersion { get; set; }

		[Display(Name = "Version EF.Logging Befüllvorschrift")]
		public string? LoggingVersion { get; set; }

		[Display(Name = "Version EF.ATR")]
		public string? ATRVersion { get; set; }

		[Display(Name = "Version EF.GDO")]
		public string? GDOVersion { get; set; }

		[Display(Name = "Version Key-Info")]
		public string? KeyInfoVersion { get; set; }

		/// <summary>
		/// ICCSN and KVNR have no Display attribute, so generated labels fall back to the property
		/// names.
		/// </summary>
		public string? ICCSN { get; set; }


		[Display(Name = "Kartenhalter")]
		public string? CardHolderName { get; set; }

		public string? KVNR { get; set; }


		[Display(Name = "PIN")]
		public string? KartenPin { get; set; }

		/// <summary>
		/// Only the date is rendered, as two-digit day and month plus a four-digit year, and the
		/// time part is hidden. As a non-nullable DateTime it holds DateTime.MinValue when never
		/// set.
		/// </summary>
		[DataType(DataType.DateTime)]
		[Display(Name = "Zertifikatsablauf")]
		[DisplayFormat(DataFormatString = "{0:dd.MM.yyyy}")]
		public DateTime CertificateExpirationDate { get; set; }
	}
}
