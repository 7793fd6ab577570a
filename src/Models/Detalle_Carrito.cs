/*
 * One product line of a cart. ID_Carrito groups lines by cart, and ID_Producto is the required
 * foreign key behind the non-nullable Producto navigation. Precio_Unitario is a column of its own,
 * separate from Producto.Precio.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Detalle_Carrito
    {
        [Key]
        public int ID_Detalle { get; set; }
        public int ID_Carrito { get; set; }
        public int ID_Producto { get; set; }
        public int Cantidad { get; set; }
        public decimal Precio_Unitario { get; set; }

        [ForeignKey("ID_Producto")]
        public Producto Producto { get; set; } = null!;
    }
}
