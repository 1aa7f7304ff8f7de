/*
 * Maps one row of the artico table to an entity keyed by codditt plus ar_codart, carrying its
 * descriptive and regulatory fields, and adds unmapped members for litre calculation. Callers fill
 * ELENCO_UM_SCATOLE, a semicolon-separated list of units of measure, before reading Litri. Litri
 * then derives a per-unit volume from ar_conver and ar_qtacon2. The dsMovmag collection holds the
 * movmag rows, whose own artico navigation points back here.
 */
namespace AcciseAuto.ModelDB
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    
    [Table("artico")]
    public class artico
    {
        /// <summary>
        /// Starts the collection empty so that a new, unsaved artico can have movements added
        /// without a null check.
        /// </summary>
        public artico()
        {
            dsMovmag = new HashSet<movmag>();
        }
        /// <summary>
        /// Not stored in the database. It is read only by Litri, and only when ar_qtacon2 &gt; 1,
        /// because &amp;&amp; short-circuits. In that case it must be non-null or Split throws.
        /// </summary>
        [NotMapped]
        public string ELENCO_UM_SCATOLE { get; set; }
        /// <summary>
        /// Divides ar_conver by ar_qtacon2 when the article has more than one piece per pack and
        /// its unit is one of the listed pack units. Otherwise it returns ar_conver unchanged.
        /// Example: ar_conver 9, ar_qtacon2 6, list "A;B", ar_unmis "B" gives 1.5, while ar_unmis
        /// "C" gives 9.
        /// </summary>
        [NotMapped]
        public decimal Litri
        {
            get {
                decimal s = 0;
                // Contains is an exact, case-sensitive match against the split entries, so spaces
                // around the separators prevent a match.
                if(ar_qtacon2>1 && ELENCO_UM_SCATOLE.Split(';').Contains(ar_unmis))
                {
                    s = ar_conver / ar_qtacon2;
                }
                else s = ar_conver;
                return s;
            }
        }
        /// <summary>
        /// Column(Order) fixes the composite key order: codditt first, then ar_codart. DbSet.Find
        /// takes key values in that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }
    
        [Key]
        [Column(Order = 1)]
        [StringLength(50)]
        public string ar_codart { get; set; }
    
        [StringLength(50)]
        public string ar_codalt { get; set; }
    
        /// <summary>
        /// Required and StringLength are checked by EF validation on SaveChanges, so an empty
        /// description or one longer than 255 characters is rejected before it reaches the
        /// database.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string ar_descr { get; set; }
    
        [StringLength(40)]
        public string ar_desint { get; set; }
    
        [StringLength(1)]
        public string ar_tipo { get; set; }
    
        [Required]
        [StringLength(3)]
        public string ar_unmis { get; set; }
    
        [StringLength(3)]
        public string ar_unmis2 { get; set; }
    
        public decimal ar_conver { get; set; }
    
        [StringLength(3)]
        public string ar_confez2 { get; set; }
    
        public decimal ar_qtacon2 { get; set; }
    
        [StringLength(10)]
        public string ar_codnomc { get; set; }
    
        public decimal ar_pesolor { get; set; }
    
        public decimal ar_pesonet { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhtipoart { get; set; }
    
        public short ar_hhcodviti { get; set; }
    
        public short ar_hhcodcols { get; set; }
    
        public decimal ar_hhgradalc { get; set; }
    
        [StringLength(10)]
        public string ar_hhcodconf { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhvalorizz { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhstarmaf { get; set; }
    
        public decimal ar_hhlitri { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhtipovino { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhvuoto { get; set; }
    
        public short ar_hhcoddenom { get; set; }
    
        public short ar_hhcodregione { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhstarimb { get; set; }
    
        public decimal ar_hhgradomin { get; set; }
    
        public int ar_hhresa { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhgruppouva { get; set; }
    
        public short ar_hhpercsupdoc { get; set; }
    
        [StringLength(50)]
        public string ar_hhartsupero { get; set; }
    
        [StringLength(4)]
        public string ar_hhzonadoc { get; set; }
    
        [StringLength(2)]
        public string ar_hhalboiscrizione { get; set; }
    
        [StringLength(1)]
        public string ar_hhtipovinificazione { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhstampaDAA { get; set; }
    
        [StringLength(5)]
        public string ar_hhseriedocgini { get; set; }
    
        public decimal ar_hhnumerodocgini { get; set; }
    
        [StringLength(5)]
        public string ar_hhseriedocgfin { get; set; }
    
        public decimal ar_hhnumerodocgfin { get; set; }
    
        public decimal ar_hhgradalcpot { get; set; }
    
        public short ar_hhannata { get; set; }
    
        [Required]
        [StringLength(1)]
        public string ar_hhstarMCR { get; set; }
    
        [StringLength(20)]
        public string ar_hhmetodospu { get; set; }
    
        [StringLength(20)]
        public string ar_hhnaturaspu { get; set; }
    
        [StringLength(2)]
        public string ar_hhtaric { get; set; }
    
        [StringLength(4)]
        public string ar_hhcadd { get; set; }
    
        [StringLength(4)]
        public string ar_hhcpa { get; set; }
    
        public short ar_hhcodcont { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodcategoria { get; set; }
    
        [StringLength(30)]
        public string ar_hhattocert { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodclassificazione { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodDOPIGP { get; set; }
    
        public decimal ar_hhpercIGP { get; set; }
    
        [StringLength(30)]
        public string ar_hhprovenienza { get; set; }
    
        [StringLength(3)]
        public string ar_hhorigineuve { get; set; }
    
        [StringLength(250)]
        public string ar_hhaltrevarieta { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodsottozona { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodvigna { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodbiologico { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodtenorezucchero { get; set; }
    
        public decimal ar_hhgradalctot { get; set; }
    
        public decimal ar_hhmassavolumica { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodstatofisico { get; set; }
    
        /// <summary>
        /// The only nullable date column. The other numeric fields default to zero when they are
        /// not set.
        /// </summary>
        public Nullable<System.DateTime> ar_hhdatacertDOP { get; set; }
    
        [StringLength(250)]
        public string ar_hhnumcertDOP { get; set; }
    
        public decimal ar_hhpercannata { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodEbacchus { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodzonaviticola { get; set; }
    
        [StringLength(30)]
        public string ar_hhcodcolore { get; set; }
    
        /// <summary>
        /// Virtual so EF can lazy-load or proxy the related movmag rows.
        /// </summary>
        public virtual ICollection<movmag> dsMovmag { get; set; }
    }
}
