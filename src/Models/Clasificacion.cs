/*
 * Product category; Imagen is an optional image reference kept as text, unlike Producto, which
 * stores image bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class Clasificacion
    {
        [Key]
        public int ID_Clasificacion { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string? Imagen { get; set; }
    }
}
