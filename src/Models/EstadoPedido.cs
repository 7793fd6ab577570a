/*
 * Order status lookup referenced by TicketDeCompra.ID_EstadoPedido; four are seeded.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class EstadoPedido
    {
        [Key]
        public int ID_EstadoPedido { get; set; }
        public string Estado { get; set; } = string.Empty;
    }
}
