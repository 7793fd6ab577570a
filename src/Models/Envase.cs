/*
 * Container type lookup row; Producto.ID_Envase holds its key.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class Envase
    {
        [Key]
        public int ID_Envase { get; set; }
        public string Tipo { get; set; } = string.Empty;
    }
}
