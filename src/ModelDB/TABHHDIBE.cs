/*
 * Maps the TABHHDIBE table, with one row per codditt and tb_coddibe pair, holding integer
 * counters, balances, dates and many optional string settings. The class has no behavior, and
 * keys, nullability and length limits all come from the attributes. Any value-type property not
 * marked nullable is stored with its default when left unset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AcciseAuto.ModelDB
{
    [Table("TABHHDIBE")]
    public class TABHHDIBE
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }

        /// <summary>
        /// DatabaseGeneratedOption.None means the database does not assign this key, so code must
        /// set it before insert. As a short, it ranges from -32768 to 32767.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short tb_coddibe { get; set; }

        /// <summary>
        /// These int columns are not nullable, so a new entity stores 0 in each one unless the
        /// caller sets it.
        /// </summary>
        public int tb_progcar { get; set; }

        public int tb_progacc { get; set; }

        public int tb_progdaa { get; set; }

        public int tb_codfiem { get; set; }

        public int tb_codfiri { get; set; }

        public int tb_codddtem { get; set; }

        public int tb_codddtri { get; set; }

        public int tb_codcorem { get; set; }

        public int tb_codnadem { get; set; }

        public int tb_codnacem { get; set; }

        public int tb_codnacri { get; set; }

        public int tb_codcp { get; set; }

        public int tb_codsp { get; set; }

        public int tb_codnp { get; set; }

        public int tb_codbmi { get; set; }

        public int tb_codop { get; set; }

        public int tb_codof { get; set; }

        public int tb_codp { get; set; }

        public int tb_codic { get; set; }

        public int tb_codit { get; set; }

        public int tb_codip { get; set; }

        /// <summary>
        /// Required strings reject null and, under default validation, the empty string. This means
        /// tb_codacc, tb_UTF1 to tb_UTF3 and tb_garanzia1 to tb_garanzia3 all need content on save.
        /// </summary>
        [Required]
        [StringLength(30)]
        public string tb_codacc { get; set; }

        public decimal tb_cauzione { get; set; }

        [Required]
        [StringLength(50)]
        public string tb_UTF1 { get; set; }

        [Required]
        [StringLength(50)]
        public string tb_UTF2 { get; set; }

        [Required]
        [StringLength(50)]
        public string tb_UTF3 { get; set; }

        [Required]
        [StringLength(50)]
        public string tb_garanzia1 { get; set; }

        [Required]
        [StringLength(50)]
        public string tb_garanzia2 { get; set; }

        [Required]
        [StringLength(50)]
        public string tb_garanzia3 { get; set; }

        /// <summary>
        /// Non-nullable DateTime columns such as this one hold DateTime.MinValue when never set, so
        /// readers cannot use null to tell an unset value from a real one.
        /// </summary>
        public DateTime tb_dataacc { get; set; }

        public decimal tb_saldoprecS { get; set; }

        public decimal tb_saldoprecC { get; set; }

        public DateTime tb_datadaa { get; set; }

        public decimal tb_saldo { get; set; }

        public int tb_numdaa { get; set; }

        /// <summary>
        /// The tb_progreg and tb_progdata columns come in pairs matched by suffix, and each counter
        /// here is int while each date is non-nullable.
        /// </summary>
        public int tb_progregimb { get; set; }

        public DateTime tb_progdataimb { get; set; }

        public int tb_progregvuo { get; set; }

        public DateTime tb_progdatavuo { get; set; }

        public int tb_progregvinif { get; set; }

        public DateTime tb_progdatavinif { get; set; }

        public int tb_progregfrizzanti { get; set; }

        public DateTime tb_progdatafrizzanti { get; set; }

        /// <summary>
        /// Unlike the other tb_progreg counters, this one and tb_progregspumanti are nullable while
        /// their paired dates are not, so a null counter can sit beside a DateTime.MinValue date.
        /// </summary>
        public int? tb_progregMCR { get; set; }

        public DateTime tb_progdataMCR { get; set; }

        public int? tb_progregspumanti { get; set; }

        public DateTime tb_progdataspumanti { get; set; }

        public decimal tb_saldoPrec { get; set; }

        /// <summary>
        /// Nullable, so this date stays null until set, unlike the non-nullable dates above.
        /// </summary>
        public DateTime? tb_dataaggtele { get; set; }

        /// <summary>
        /// From here on the string columns carry only a length limit, so null is allowed, while a
        /// value longer than the limit, such as a seventeen-character tb_codfiscpariva, fails
        /// validation.
        /// </summary>
        [StringLength(100)]
        public string tb_speditoredenominazione { get; set; }

        [StringLength(50)]
        public string tb_speditorelocalita { get; set; }

        [StringLength(10)]
        public string tb_speditorecap { get; set; }

        [StringLength(11)]
        public string tb_speditorenumerocivico { get; set; }

        [StringLength(65)]
        public string tb_speditoreindirizzo { get; set; }

        [StringLength(17)]
        public string tb_speditorecontogaranzia { get; set; }

        public int? tb_tipologiagaranti { get; set; }

        [StringLength(1)]
        public string tb_speditoretipologiagaranzia { get; set; }

        [StringLength(50)]
        public string tb_luogospedlocalita { get; set; }

        [StringLength(10)]
        public string tb_luogospedcap { get; set; }

        [StringLength(11)]
        public string tb_luogospednumerocivico { get; set; }

        [StringLength(65)]
        public string tb_luogospedindirizzo { get; set; }

        [StringLength(18)]
        public string tb_luogospedaccisa { get; set; }

        [StringLength(100)]
        public string tb_luogospeddenominazione { get; set; }

        [StringLength(3)]
        public string tb_progressivosede { get; set; }

        [StringLength(4)]
        public string tb_codiceua { get; set; }

        [StringLength(20)]
        public string tb_utentetelematico { get; set; }

        [StringLength(20)]
        public string tb_passwordkeystore { get; set; }

        [StringLength(20)]
        public string tb_passwordtelematico { get; set; }

        [StringLength(2)]
        public string tb_tipoimballaggio { get; set; }

        [StringLength(200)]
        public string tb_filecertificato { get; set; }

        [StringLength(200)]
        public string tb_cartelladestinazione { get; set; }

        [StringLength(8)]
        public string tb_ufficiodoganale { get; set; }

        [StringLength(6)]
        public string tb_sezionedoganale { get; set; }

        [StringLength(16)]
        public string tb_codfiscpariva { get; set; }

        [StringLength(6)]
        public string tb_tipodeposito { get; set; }
    }
}
