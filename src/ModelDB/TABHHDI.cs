/*
 * Maps the TABHHDI table, which has one string key of up to thirty characters, a required
 * description and an optional tb_codalt.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AcciseAuto.ModelDB
{
    [Table("TABHHDI")]
    public class TABHHDI
    {
        [Key]
        [StringLength(30)]
        public string tb_codhhdi { get; set; }

        [Required]
        [StringLength(200)]
        public string tb_deshhdi { get; set; }

        [StringLength(200)]
        public string tb_codalt { get; set; }
    }
}
