using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models;

/// <summary>
/// A class that shows the statistic of the last boarding
/// </summary>
public class BoardingStatistik //BoardingStatistics
{
    /// <summary>
    /// The primary key of the database
    /// </summary>
    [Key]
    public int BoardingStatistikId { get; set; }

    /// <summary>
    /// The id of the subnet
    /// </summary>
    [ForeignKey("Subnet")]
    [Display(Name = "Subnet")]
    public int SubnetId { get; set; }

    /// <summary>
    /// The subnet
    /// </summary>
    public virtual Subnet? Subnet { get; set; }

    /// <summary>
    /// The starting time of the boarding
    /// </summary>
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
    [Display(Name = "Boarding Startzeit")]
    public DateTime BoardingTimestamp { get; set; }

    /// <summary>
    /// The duration of the boarding
    /// </summary>
    [Display(Name = "Boarding Dauer")]
    public int BoardingDurationInMs { get; set; }

    /// <summary>
    /// Amount of the network adresses
    /// </summary>
    [Display(Name = "Netzadressen")]
    public int AnzNetzAdressen { get; set; }

    /// <summary>
    /// Amount of pings that were sent out
    /// </summary>
    [Display(Name = "Pings")]
    public int AnzPings { get; set; }

    /// <summary>
    /// Amount answers got from the UDP-Broadcast
    /// </summary>
    [Display(Name = "UDP-Antworten")]
    public int AnzUdps { get; set; }

    /// <summary>
    /// Anmount of new card terminals
    /// </summary>
    [Display(Name = "Neue Kartenterminals")]
    public int AnzKtsNeu  { get; set; }

    /// <summary>
    /// Amount of the card rerminals that should not be in the network anymore
    /// </summary>
    [Display(Name = "Gelöschte Kartenterminals")]
    public int AnzKtsGel { get; set; }

    /// <summary>
    /// Amount of the card terminals that were found
    /// </summary>
    [Display(Name = "Gefundene Kartenterminals")]
    public int AnzKtsGef { get; set; }

    /// <summary>
    /// Amount of card terminals that were not found
    /// </summary>
    [Display(Name = "Nicht gefundene Kartenterminals")]
    public int AnzKtsNGef { get; set; }
}
