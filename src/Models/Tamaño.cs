/*
 * A size is Cantidad paired with a required UnidadDeMedida through ID_Unidad, for example 3 with
 * oz.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Tamaño
    {
        [Key]
        public int ID_Tamaño { get; set; }
        public int Cantidad { get; set; }
        public int ID_Unidad { get; set; }

        [ForeignKey("ID_Unidad")]
        public UnidadDeMedida? Unidad { get; set; }
    }
}
