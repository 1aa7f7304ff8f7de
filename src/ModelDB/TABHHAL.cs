/*
 * Maps the TABHHAL table, with one row per codditt, tb_codstat and tb_iniz/tb_fine combination,
 * carrying a description and a wide set of optional decimal columns. The class has no behavior,
 * and all rules come from the attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AcciseAuto.ModelDB
{
    [Table("TABHHAL")]
    public class TABHHAL
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }

        /// <summary>
        /// Limited to three characters, and as a key part it cannot be null.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [StringLength(3)]
        public string tb_codstat { get; set; }

        /// <summary>
        /// Not a key and not Required, so the description may be null or empty, while a value
        /// longer than twenty characters fails validation.
        /// </summary>
        [StringLength(20)]
        public string tb_desstat { get; set; }

        /// <summary>
        /// Both boundary dates belong to the key, so two rows with the same start but different end
        /// dates are distinct, and the attributes do not keep ranges for the same codditt and
        /// tb_codstat from overlapping.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        public DateTime tb_iniz { get; set; }

        [Key]
        [Column(Order = 3)]
        public DateTime tb_fine { get; set; }

        /// <summary>
        /// Every decimal column in this class is nullable, so an unset value reads as null rather
        /// than zero and callers must handle both.
        /// </summary>
        public decimal? tb_alvt { get; set; }

        public decimal? tb_alvs { get; set; }

        /// <summary>
        /// tb_alvt is followed by tb_alvt1 through tb_alvt16, and tb_alvs, tb_alet and tb_alpi have
        /// the same shape: an unnumbered column plus sixteen numbered ones, 68 decimal columns in
        /// all.
        /// </summary>
        public decimal? tb_alvt1 { get; set; }

        public decimal? tb_alvt2 { get; set; }

        public decimal? tb_alvt3 { get; set; }

        public decimal? tb_alvt4 { get; set; }

        public decimal? tb_alvt5 { get; set; }

        public decimal? tb_alvt6 { get; set; }

        public decimal? tb_alvt7 { get; set; }

        public decimal? tb_alvt8 { get; set; }

        public decimal? tb_alvt9 { get; set; }

        public decimal? tb_alvt10 { get; set; }

        public decimal? tb_alvt11 { get; set; }

        public decimal? tb_alvt12 { get; set; }

        public decimal? tb_alvt13 { get; set; }

        public decimal? tb_alvt14 { get; set; }

        public decimal? tb_alvt15 { get; set; }

        public decimal? tb_alvt16 { get; set; }

        public decimal? tb_alvs1 { get; set; }

        public decimal? tb_alvs2 { get; set; }

        public decimal? tb_alvs3 { get; set; }

        public decimal? tb_alvs4 { get; set; }

        public decimal? tb_alvs5 { get; set; }

        public decimal? tb_alvs6 { get; set; }

        public decimal? tb_alvs7 { get; set; }

        public decimal? tb_alvs8 { get; set; }

        public decimal? tb_alvs9 { get; set; }

        public decimal? tb_alvs10 { get; set; }

        public decimal? tb_alvs11 { get; set; }

        public decimal? tb_alvs12 { get; set; }

        public decimal? tb_alvs13 { get; set; }

        public decimal? tb_alvs14 { get; set; }

        public decimal? tb_alvs15 { get; set; }

        public decimal? tb_alvs16 { get; set; }

        /// <summary>
        /// The tb_alet and tb_alpi groups mirror the tb_alvt and tb_alvs groups above, column for
        /// column.
        /// </summary>
        public decimal? tb_alet { get; set; }

        public decimal? tb_alpi { get; set; }

        public decimal? tb_alet1 { get; set; }

        public decimal? tb_alet2 { get; set; }

        public decimal? tb_alet3 { get; set; }

        public decimal? tb_alet4 { get; set; }

        public decimal? tb_alet5 { get; set; }

        public decimal? tb_alet6 { get; set; }

        public decimal? tb_alet7 { get; set; }

        public decimal? tb_alet8 { get; set; }

        public decimal? tb_alet9 { get; set; }

        public decimal? tb_alet10 { get; set; }

        public decimal? tb_alet11 { get; set; }

        public decimal? tb_alet12 { get; set; }

        public decimal? tb_alet13 { get; set; }

        public decimal? tb_alet14 { get; set; }

        public decimal? tb_alet15 { get; set; }

        public decimal? tb_alet16 { get; set; }

        public decimal? tb_alpi1 { get; set; }

        public decimal? tb_alpi2 { get; set; }

        public decimal? tb_alpi3 { get; set; }

        public decimal? tb_alpi4 { get; set; }

        public decimal? tb_alpi5 { get; set; }

        public decimal? tb_alpi6 { get; set; }

        public decimal? tb_alpi7 { get; set; }

        public decimal? tb_alpi8 { get; set; }

        public decimal? tb_alpi9 { get; set; }

        public decimal? tb_alpi10 { get; set; }

        public decimal? tb_alpi11 { get; set; }

        public decimal? tb_alpi12 { get; set; }

        public decimal? tb_alpi13 { get; set; }

        public decimal? tb_alpi14 { get; set; }

        public decimal? tb_alpi15 { get; set; }

        public decimal? tb_alpi16 { get; set; }
    }
}
