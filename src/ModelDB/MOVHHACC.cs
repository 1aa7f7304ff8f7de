/*
 * Maps rows of the MOVHHACC table to objects through data-annotation attributes. The class holds
 * no logic: the attributes alone set the key, nullability and length limits.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AcciseAuto.ModelDB
{
    [Table("MOVHHACC")]
    public class MOVHHACC
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(12)]
        public string codditt { get; set; }

        /// <summary>
        /// Second part of the composite key after codditt, so each codditt can hold only one row
        /// per exact DateTime value, time of day included.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public DateTime ma_datagaranzia { get; set; }

        /// <summary>
        /// Required also fails validation on an empty or blank string, so each of these
        /// one-character codes needs exactly one non-blank character.
        /// </summary>
        [Required]
        [StringLength(1)]
        public string ma_tiporecord { get; set; }

        [Required]
        [StringLength(1)]
        public string ma_tiporichiesta { get; set; }

        [Required]
        [StringLength(1)]
        public string ma_tipogaranzia { get; set; }

        public decimal ma_impegnato { get; set; }

        public decimal ma_svincolato { get; set; }

        public decimal ma_accettato { get; set; }

        public decimal ma_scaduto { get; set; }

        public decimal ma_disponibile { get; set; }

        [Required]
        [StringLength(16)]
        public string ma_cogarante { get; set; }

        [Required]
        [StringLength(800)]
        public string ma_note { get; set; }

        [StringLength(12)]
        public string ma_nomefile { get; set; }
    }
}
