/*
 * Scent lookup row that a Producto may reference through its optional ID_Aroma.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class Aromas
    {
        [Key]
        public int ID_Aroma { get; set; }
        public string Aroma { get; set; } = string.Empty;
    }
}
