/*
 * Header of a completed purchase. The four keys link user, payment method, shipping type and order
 * status, each with an optional navigation. The tests expect Total to include shipping, so 2400
 * plus Express 199 gives 2599. They also expect NumeroOrden to be twelve uppercase hex characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class TicketDeCompra
    {
        [Key]
        public int Id_Ticket { get; set; }
        public string NumeroOrden { get; set; } = string.Empty;
        public DateTime Fecha { get; set; }
        public decimal Total { get; set; }
        public int Id_MetodoP { get; set; }
        public int Id_TipoEnvio { get; set; }
        public int ID_Usuario { get; set; }
        public int ID_EstadoPedido { get; set; }
        public DateTime? FechaEntregaEstimada { get; set; }

        /// <summary>
        /// On a collection navigation, ForeignKey names the dependent's property, here
        /// Detalle_Ticket.ID_Ticket. The list starts empty, so lines can be added to a new ticket
        /// straight away.
        /// </summary>
        [ForeignKey("ID_Ticket")]
        public List<Detalle_Ticket> Detalles { get; set; } = new List<Detalle_Ticket>();

        [ForeignKey("ID_Usuario")]
        public Usuario? Usuario { get; set; }

        [ForeignKey("Id_MetodoP")]
        public MetodosDePago? Metodo_de_Pago { get; set; }

        [ForeignKey("Id_TipoEnvio")]
        public TipoDeEnvio? Tipo_de_Envio { get; set; }

        [ForeignKey("ID_EstadoPedido")]
        public EstadoPedido? EstadoPedido { get; set; }
    }
}
