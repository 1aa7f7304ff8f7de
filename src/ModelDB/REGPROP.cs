/*
 * Maps the REGPROP table, where each rp_valprop value is identified by seven string key columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AcciseAuto.ModelDB
{
    [Table("REGPROP")]
    public class REGPROP
    {
        /// <summary>
        /// Column Order fixes each key part's position, zero to six, and lookups by key must pass
        /// the values in that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(50)]
        public string rp_liv1 { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(50)]
        public string rp_liv2 { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(50)]
        public string rp_liv3 { get; set; }

        [Key]
        [Column(Order = 3)]
        [StringLength(50)]
        public string rp_idut { get; set; }

        [Key]
        [Column(Order = 4)]
        [StringLength(50)]
        public string rp_idaz { get; set; }

        [Key]
        [Column(Order = 5)]
        [StringLength(50)]
        public string rp_idtdoc { get; set; }

        [Key]
        [Column(Order = 6)]
        [StringLength(50)]
        public string rp_nomprop { get; set; }

        /// <summary>
        /// No StringLength is declared, so unlike the key columns this value has no length limit
        /// from the attributes.
        /// </summary>
        [Required]
        public string rp_valprop { get; set; }

    }
}
