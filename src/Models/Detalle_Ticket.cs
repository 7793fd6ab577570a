/*
 * One purchased product on a ticket, tied to TicketDeCompra through ID_Ticket. Precio_Unitario and
 * Subtotal are stored rather than computed. The tests expect Cantidad 2 at 1200 to show a 2400
 * subtotal.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Detalle_Ticket
    {
        [Key]
        public int ID_DetalleTicket { get; set; }
        public int ID_Ticket { get; set; }
        public int ID_Producto { get; set; }
        public int Cantidad { get; set; }
        public decimal Precio_Unitario { get; set; }
        public decimal Subtotal { get; set; }

        [ForeignKey("ID_Producto")]
        public Producto? Producto { get; set; }
    }
}
