/*
 * City lookup row belonging to an Estado; ID_Estado is the foreign key behind the Estado
 * navigation, and the seeded cities depend on it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Ciudad
    {
        [Key]
        public int ID_Ciudad { get; set; }
        public string Nombre_Ciudad { get; set; } = string.Empty;
        public int ID_Estado { get; set; }

        [ForeignKey("ID_Estado")]
        public Estado? Estado { get; set; }
    }
}
