/*
 * Cart header owned by ID_Usuario; Detalle_Carrito rows point to it only by the ID_Carrito value.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class Carrito_Compras
    {
        [Key]
        public int Id_Carrito { get; set; }
        public int ID_Usuario { get; set; }
        public string Estado { get; set; } = string.Empty;
    }
}
