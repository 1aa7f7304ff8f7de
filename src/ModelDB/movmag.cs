/*
 * Maps one line of the movmag table, identified by a six-part key: codditt, mm_tipork, mm_anno,
 * mm_serie, mm_numdoc and mm_riga. Unmapped members let a caller supply the article's unit, pack
 * size and pack-unit list, and then read the quantity converted to pieces.
 */
namespace AcciseAuto.ModelDB
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    
    [Table("movmag")]
    public class movmag
    {
        [NotMapped]
        public string ELENCO_UM_SCATOLE { get; set; }
        [NotMapped]
        public string Unmis { get; set; }
        [NotMapped]
        public decimal Qtacon2 { get; set; }
        /// <summary>
        /// Multiplies mm_quant by Qtacon2 when Qtacon2 &gt; 1 and Unmis is in the
        /// semicolon-separated list, which is the inverse of artico.Litri. Example: mm_quant 3,
        /// Qtacon2 6, matching unit gives 18; otherwise it gives 3.
        /// </summary>
        [NotMapped]
        public decimal Quantita { get {
                decimal s = 0;
                if (Qtacon2 > 1 && ELENCO_UM_SCATOLE.Split(';').Contains(Unmis))
                    s = mm_quant * Qtacon2;
                else s = mm_quant;
                return s;
            } }
        /// <summary>
        /// Plain unmapped holder; nothing in this class computes it.
        /// </summary>
        [NotMapped]
        public decimal ImportoAccisa { get; set; }
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }
    
        [Key]
        [Column(Order = 1)]
        [StringLength(1)]
        public string mm_tipork { get; set; }
    
        /// <summary>
        /// DatabaseGenerated None means the caller must supply the numeric key parts; the database
        /// does not generate them as identity values.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short mm_anno { get; set; }
    
        [Key]
        [Column(Order = 3)]
        [StringLength(3)]
        public string mm_serie { get; set; }
    
        [Key]
        [Column(Order = 4)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int mm_numdoc { get; set; }
    
        [Key]
        [Column(Order = 5)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int mm_riga { get; set; }
    
        public short mm_magaz { get; set; }
    
        public short mm_magaz2 { get; set; }
    
        public short mm_causale { get; set; }
    
        public short mm_causale2 { get; set; }
    
        public short mm_codhhcn { get; set; }
    
        [Required]
        [StringLength(50)]
        public string mm_codart { get; set; }
    
        [Required]
        [StringLength(3)]
        public string mm_unmis { get; set; }
    
        [StringLength(255)]
        public string mm_descr { get; set; }
    
        public decimal mm_colli { get; set; }
    
        public decimal mm_quant { get; set; }
    
        public string mm_note { get; set; }
    
        /// <summary>
        /// Navigation to the owning article and to the testmag record. Both are virtual so EF can
        /// load them lazily.
        /// </summary>
        public virtual artico artico { get; set; }
        public virtual testmag testmag { get; set; }
    }
}
