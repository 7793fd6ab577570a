/*
 * Shows one purchase ticket, looked up by the id in the request. It first loads the ticket
 * together with its user, payment method, shipping type and order status, and returns 404 if no
 * ticket has that id. Only then does it load the ticket's lines along with their products for
 * display.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Perfumeria.Data;
using Perfumeria.Models;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace Perfumeria.Pages
{
    public class VerTicketModel : PageModel
    {
        private readonly AppDbContext _context;

        public VerTicketModel(AppDbContext context)
        {
            _context = context;
            // The list starts empty so the view can enumerate it before OnGetAsync fills it.
            Detalle_Ticket = new List<Detalle_Ticket>();
        }

        public TicketDeCompra Ticket { get; set; }
        public List<Detalle_Ticket> Detalle_Ticket { get; set; }

        public async Task<IActionResult> OnGetAsync(int id)
        {
            Ticket = await _context.Ticket
                .Include(t => t.Usuario)
                .Include(t => t.Metodo_de_Pago)
                .Include(t => t.Tipo_de_Envio)
                .Include(t => t.EstadoPedido) // Traer el estado del pedido
                .Where(t => t.Id_Ticket == id)
                .FirstOrDefaultAsync();

            if (Ticket == null)
            {
                return NotFound();
            }

            // Lines are loaded only after the ticket is found, so a missing id costs a single
            // query.
            Detalle_Ticket = await _context.Detalle_Ticket
                .Include(d => d.Producto)
                .Where(d => d.ID_Ticket == id)
                .ToListAsync();

            return Page();
        }
    }
}
