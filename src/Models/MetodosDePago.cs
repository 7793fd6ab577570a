/*
 * Payment method lookup referenced by TicketDeCompra.Id_MetodoP; three are seeded.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class MetodosDePago
    {
        [Key]
        public int Id_MetodoP { get; set; }
        public string Metodo { get; set; } = string.Empty;
    }
}
