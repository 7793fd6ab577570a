/*
 * Brand row that Producto may reference through the optional ID_Marca; Imagen is optional text.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class Marcas
    {
        [Key]
        public int ID_Marca { get; set; }
        public string Marca { get; set; } = string.Empty;
        public string? Imagen { get; set; }
    }
}
