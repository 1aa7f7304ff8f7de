/*
 * Defines Entity Framework 6 code-first entity classes mapped by data annotations onto the tables
 * tabstat, tabvett, TESTHHDAA and testmag. Table attributes give the table names. Key with
 * Column(Order) defines composite keys, whose order is the order Find expects its values in.
 * StringLength and Required set column sizes and are checked by EF validation on save.
 * DatabaseGenerated(None) on numeric key parts means the application must assign those values
 * before insert. testmag links to its movmag rows through the dsMovmag navigation collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace AcciseAuto.ModelDB
{
    /// <summary>
    /// Keyed by the single three-character code tb_codstat, so Find takes just that code.
    /// </summary>
    [Table("tabstat")]
    public class tabstat
    {
        [Key]
        [StringLength(3)]
        public string tb_codstat { get; set; }

        [StringLength(40)]
        public string tb_desstat { get; set; }

        [StringLength(3)]
        public string tb_siglacee { get; set; }

        /// <summary>
        /// Non-nullable short columns: an entity left unset saves 0, not NULL.
        /// </summary>
        public short tb_cod770 { get; set; }

        public short tb_codvstat { get; set; }

        /// <summary>
        /// Required rejects null and, by default, empty strings. Each of the three one-character
        /// flags in this class therefore needs an actual character before SaveChanges succeeds.
        /// </summary>
        [Required]
        [StringLength(1)]
        public string tb_ue { get; set; }

        [StringLength(3)]
        public string tb_siglaiso { get; set; }

        [StringLength(4)]
        public string tb_codpercf { get; set; }

        [StringLength(3)]
        public string tb_codnaz { get; set; }

        [Required]
        [StringLength(1)]
        public string tb_soppresso { get; set; }

        /// <summary>
        /// Nullable dates: these may be left null, unlike the required flags.
        /// </summary>
        public DateTime? tb_datini { get; set; }

        public DateTime? tb_datfin { get; set; }

        [Required]
        [StringLength(1)]
        public string tb_isstato { get; set; }

        [StringLength(40)]
        public string tb_descriso { get; set; }

        [StringLength(3)]
        public string tb_codisoa3 { get; set; }
    }
}


namespace AcciseAuto.ModelDB
{
    /// <summary>
    /// The composite key is codditt then tb_codvett, so Find must be given the company code first
    /// and the short code second.
    /// </summary>
    [Table("tabvett")]
    public class tabvett
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }

        /// <summary>
        /// With DatabaseGenerated None the database does not produce this number; the code
        /// inserting a row must choose a tb_codvett that is unique within its codditt.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short tb_codvett { get; set; }

        [StringLength(40)]
        public string tb_desvett { get; set; }

        [StringLength(40)]
        public string tb_desvet2 { get; set; }

        [StringLength(20)]
        public string tb_ntelef { get; set; }

        [StringLength(20)]
        public string tb_nfax { get; set; }

        [StringLength(100)]
        public string tb_vettemail { get; set; }

        public int tb_codforn { get; set; }

        [StringLength(50)]
        public string tb_iscralb { get; set; }
    }
}

namespace AcciseAuto.ModelDB
{
    /// <summary>
    /// Six-part key in this order: codditt, tm_hhtipork, tm_hhanno, tm_hhserie, tm_hhnumdoc,
    /// tm_hhnumdaa. Its first five parts have the same types, lengths and order as the key of
    /// testmag.
    /// </summary>
    [Table("TESTHHDAA")]
    public class TESTHHDAA
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }

        /// <summary>
        /// tm_coddibe and tm_hhconto are not part of the key, so several rows may share them.
        /// </summary>
        public short tm_coddibe { get; set; }

        public int tm_hhconto { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(1)]
        public string tm_hhtipork { get; set; }

        [Key]
        [Column(Order = 2)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short tm_hhanno { get; set; }

        [Key]
        [Column(Order = 3)]
        [StringLength(3)]
        public string tm_hhserie { get; set; }

        [Key]
        [Column(Order = 4)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int tm_hhnumdoc { get; set; }

        /// <summary>
        /// Because tm_hhnumdaa is the last key part, the same first five key values with different
        /// tm_hhnumdaa strings form separate rows.
        /// </summary>
        [Key]
        [Column(Order = 5)]
        [StringLength(21)]
        public string tm_hhnumdaa { get; set; }

        public DateTime tm_hhdatdoc { get; set; }

        /// <summary>
        /// Every Required string in this class must be non-empty on save. Fields such as tm_hhcons1
        /// to tm_hhcons3 therefore need a value even when there is nothing meaningful to store.
        /// </summary>
        [Required]
        [StringLength(3)]
        public string tm_hhalffat { get; set; }

        [StringLength(35)]
        public string tm_hhnumfat { get; set; }

        public DateTime? tm_hhdatfat { get; set; }

        [Required]
        [StringLength(50)]
        public string tm_hhcons1 { get; set; }

        [Required]
        [StringLength(50)]
        public string tm_hhcons2 { get; set; }

        [Required]
        [StringLength(50)]
        public string tm_hhcons3 { get; set; }

        [Required]
        [StringLength(30)]
        public string tm_hhdurata { get; set; }

        [Required]
        [StringLength(50)]
        public string tm_hhfirma { get; set; }

        [Required]
        [StringLength(50)]
        public string tm_hhcittasped { get; set; }

        [Required]
        [StringLength(100)]
        public string tm_hhaltridati { get; set; }

        public DateTime tm_hhdatacalce { get; set; }

        /// <summary>
        /// Same length as tm_hhnumdaa but optional and not part of the key.
        /// </summary>
        [StringLength(21)]
        public string tm_hhnumeroarc { get; set; }

        [Required]
        [StringLength(1)]
        public string tm_hhumtrasporto { get; set; }

        /// <summary>
        /// These short codes are non-nullable, so unset values are stored as 0.
        /// </summary>
        public short tm_hhduratatrasporto { get; set; }

        public short tm_hhresponsabile { get; set; }

        public short tm_hhtrasportomod { get; set; }

        [StringLength(35)]
        public string tm_hhtrasportopiva { get; set; }

        [StringLength(182)]
        public string tm_hhtrasportodenominazione { get; set; }

        [StringLength(65)]
        public string tm_hhtrasportoindirizzo { get; set; }

        [StringLength(11)]
        public string tm_hhtrasportoncivico { get; set; }

        [StringLength(11)]
        public string tm_hhtrasportocap { get; set; }

        [StringLength(50)]
        public string tm_hhtrasportocitta { get; set; }

        [StringLength(2)]
        public string tm_hhtrasportolingua { get; set; }

        public short tm_hhtipologiaspeditore { get; set; }

        public short tm_hhtrasportounita { get; set; }

        [StringLength(35)]
        public string tm_hhtrasportotarga { get; set; }

        public DateTime? tm_hhdatachiusura { get; set; }

        public short tm_hhesitospedizione { get; set; }

        [StringLength(350)]
        public string tm_hhtrasportoinfo { get; set; }

        [StringLength(2)]
        public string tm_hhtrasportoinfolingua { get; set; }

        public DateTime? tm_hhdataemissione { get; set; }

        [StringLength(18)]
        public string tm_hhaccisa { get; set; }

        [StringLength(18)]
        public string tm_hhaccisa2 { get; set; }

        [StringLength(182)]
        public string tm_hhdestdenominazione { get; set; }

        [StringLength(65)]
        public string tm_hhdestindirizzo { get; set; }

        [StringLength(11)]
        public string tm_hhdestnumcivico { get; set; }

        [StringLength(10)]
        public string tm_hhdestcap { get; set; }

        [StringLength(50)]
        public string tm_hhdestcitta { get; set; }

        [StringLength(2)]
        public string tm_hhdestlingua { get; set; }

        [StringLength(182)]
        public string tm_hhluogodestdenominazione { get; set; }

        [StringLength(65)]
        public string tm_hhluogodestindirizzo { get; set; }

        [StringLength(11)]
        public string tm_hhluogodestnumcivico { get; set; }

        [StringLength(10)]
        public string tm_hhluogodestcap { get; set; }

        [StringLength(50)]
        public string tm_hhluogodestcitta { get; set; }

        [StringLength(2)]
        public string tm_hhluogodestlingua { get; set; }

        [StringLength(3)]
        public string tm_hhstatoaccisa { get; set; }

        [StringLength(3)]
        public string tm_hhdeststato { get; set; }

        [StringLength(3)]
        public string tm_hhluogodeststato { get; set; }

        [StringLength(255)]
        public string tm_hhcertificatoesenzione { get; set; }

        [StringLength(8)]
        public string tm_hhufficiodestinazione { get; set; }

        public short tm_hhtipodestinazione { get; set; }

        public short tm_hhtipomessaggio { get; set; }
    }
}

namespace AcciseAuto.ModelDB
{
    /// <summary>
    /// Header table whose five-part key (codditt, tm_tipork, tm_anno, tm_serie, tm_numdoc)
    /// identifies one document.
    /// </summary>
    [Table("testmag")]
    public class testmag
    {
        public testmag()
        {
            // The constructor creates an empty set so movmag rows can be added to a new header
            // before it is saved.
            dsMovmag = new HashSet<movmag>();
        }

        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }

        public int tm_conto { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(1)]
        public string tm_tipork { get; set; }

        [Key]
        [Column(Order = 2)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short tm_anno { get; set; }

        [Key]
        [Column(Order = 3)]
        [StringLength(3)]
        public string tm_serie { get; set; }

        /// <summary>
        /// No database generation: the document number must be assigned by the application, unique
        /// within the other four key parts.
        /// </summary>
        [Key]
        [Column(Order = 4)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int tm_numdoc { get; set; }

        public DateTime tm_datdoc { get; set; }

        public int tm_conto2 { get; set; }

        public short tm_vettor { get; set; }

        public DateTime? tm_dtiniz { get; set; }

        public decimal tm_oriniz { get; set; }

        public int tm_coddest { get; set; }

        /// <summary>
        /// Being virtual lets EF6 substitute a lazy-loading proxy for this collection when proxy
        /// creation and lazy loading are enabled.
        /// </summary>
        public virtual ICollection<movmag> dsMovmag { get; set; }
    }
}
