/*
 * Models for license data: JWTInstallation holds JWTPaket entries with count limits, LizenzDatei
 * and LizenzParameter carry token strings, and the View classes hold the same data for display.
 * JWTLizenzView sits at the top, holding installation views and JWTKTPaket entries. Display,
 * DataType and DisplayFormat attributes supply labels and date formats to UI helpers that read
 * data annotations.
 */
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace LizenzServer.Models
{
    public class JWTInstallation
    {
        public string Installationsname { get; set; }

        /// <summary>
        /// DisplayFormat renders the date as a two-digit day and month and a four-digit year
        /// separated by dots, and without ApplyFormatInEditMode it affects display only, not edit
        /// fields.
        /// </summary>
        [Display(Name = "Installationsdatum")]
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy}")]
        public DateTime  InstallationsDatum { get; set; }

        [Display(Name = "Installationsort")]
        public string InstallationsOrt { get; set; }

        public List<JWTPaket> Pakete { get; set; }
    }
    public class JWTPaket
    {
        [Display(Name = "Paketname")]
        public string Paketname { get; set; }

        [Display(Name = "Pakettyp")]
        public string PaketTypname { get; set; }

        [Display(Name = "Kategorie")]
        public string PaketKategorie { get; set; }

        [Display(Name = "SAP-Nummer")]
        public string PaketSAPNummer { get; set; }

        /// <summary>
        /// MinAnzahl and MaxAnzahl are plain ints, and nothing here checks that MinAnzahl is at
        /// most MaxAnzahl.
        /// </summary>
        [Display(Name = "Minimale Anzahl")]
        public int MinAnzahl { get; set; }

        [Display(Name = "Maximale Anzahl")]
        public int MaxAnzahl { get; set; }
    }
    public class JWTKTPaket
    {
        [Display(Name = "Seriennummer")]
        public string Seriennummer { get; set; }

        [Display(Name = "MAC-Adresse")]
        public string MACAdresse { get; set; }
    }
    /// <summary>
    /// Holds two token strings side by side; GetLicenceFileResponse in TmsApi.Models returns this
    /// class.
    /// </summary>
    public class LizenzDatei
    {
        public string PackageToken { get; set; }

        public string CardterminalToken { get; set; }
    }
    public class LizenzParameter
    {
        public string LizenzName { get; set; }
        public LizenzDatei LizenzDatei { get; set; }
    }

    public class JWTPaketView
    {
        [Display(Name = "Paketname")]
        public string Paketname { get; set; }

        [Display(Name = "Pakettyp")]
        public string PaketTypname { get; set; }

        /// <summary>
        /// The = 0 initialisers match the int default, so a new view reports 0 for all three
        /// counts.
        /// </summary>
        [Display(Name = "Aktuelle Anzahl")]
        public int AktuelleAnzahl { get; set; } = 0;

        [Display(Name = "Minimale Anzahl")]
        public int MinAnzahl { get; set; } = 0;

        [Display(Name = "Maximale Anzahl")]
        public int MaxAnzahl { get; set; } = 0;
    }
    public class JWTInstallationView
    {
        /// <summary>
        /// Starts Pakete as an empty list, so a new view can be filled with Add and iterated
        /// without a null check.
        /// </summary>
        public JWTInstallationView()
        {
            Pakete = new  List<JWTPaketView>();
        }
        public string Installationsname { get; set; }

        [Display(Name = "Installationsdatum")]
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy}")]
        public DateTime InstallationsDatum { get; set; }

        [Display(Name = "Installationsort")]
        public string InstallationsOrt { get; set; }

        public List<JWTPaketView> Pakete { get; set; }
    }
    public class JWTLizenzView
    {
        /// <summary>
        /// Starts both lists empty, so a new license view can be filled and iterated without null
        /// checks.
        /// </summary>
        public JWTLizenzView()
        {
            JWTInstallationen = new List<JWTInstallationView>();
            JWTKTPakete = new List<JWTKTPaket>();
        }
        [Display(Name = "Lizenzname")]
        public string Lizenzname { get; set; }

        /// <summary>
        /// Gueltigkeit is nullable, so a license view can carry no validity date at all.
        /// </summary>
        [Display(Name = "Lizenzgültikeit")]
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy}")]
        public DateTime? Gueltigkeit { get; set; }
        public List<JWTInstallationView> JWTInstallationen { get; set; }

        public List<JWTKTPaket> JWTKTPakete { get; set; }

    }
    
}
