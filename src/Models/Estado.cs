/*
 * State lookup row that each Ciudad points to; three are seeded.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class Estado
    {
        [Key]
        public int ID_Estado { get; set; }
        public string Nombre_Estado { get; set; } = string.Empty;
    }
}
