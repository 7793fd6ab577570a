/*
 * Unit of measure lookup whose Tipo text, such as oz, a Tamaño pairs with its amount.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class UnidadDeMedida
    {
        [Key]
        public int ID_Unidad { get; set; }
        public string Tipo { get; set; } = string.Empty;
    }
}
