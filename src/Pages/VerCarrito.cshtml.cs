/*
 * Runs the shopping cart and a three-step checkout whose current step arrives in the "parte" query
 * value. A GET carrying idProducto adds that product to the user's "Abierto" cart, creating the
 * cart if needed, and then redirects so the product id is no longer in the URL. A plain GET loads
 * the cart lines, the states, the user's addresses, and the shipping and payment options. The
 * address handlers store the chosen address id in the session and pass IdsSeleccionados forward
 * through TempData. FinalizarCompra needs both the user and the address in the session; it checks
 * stock, writes a ticket with its lines, reduces stock and removes the purchased lines from the
 * cart.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Perfumeria.Data;
using Perfumeria.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Perfumeria.Pages
{
    public class VerCarritoModel : PageModel
    {
        private readonly AppDbContext _context;

        public VerCarritoModel(AppDbContext context)
        {
            _context = context;
            // The lists start empty so the view can enumerate them even when no query fills them,
            // such as DireccionesUsuario when there is no session.
            Detalles = new List<Detalle_Carrito>();
            Estados = new List<SelectListItem>();
            Domicilio = new Domicilio();
            DireccionesUsuario = new List<Domicilio>();
            Tipo_de_Envio = new List<TipoDeEnvio>();
            Metodo_de_Pago = new List<MetodosDePago>();
            IdsSeleccionados = string.Empty;
        }

        public List<Detalle_Carrito> Detalles { get; set; }
        public List<SelectListItem> Estados { get; set; }
        [BindProperty]public Domicilio Domicilio { get; set; }
        public List<Domicilio> DireccionesUsuario { get; set; }
        [BindProperty]public int ID_DomicilioSeleccionado { get; set; }
        public List<TipoDeEnvio> Tipo_de_Envio { get; set; }
        public List<MetodosDePago> Metodo_de_Pago { get; set; }
        [BindProperty]public string IdsSeleccionados { get; set; }

        public IActionResult OnGet(int? idProducto, string parte)
        {
            var idUsuario = HttpContext.Session.GetInt32("ID_Usuario");

            // Without a session, idProducto is ignored and the page simply renders.
            if (idUsuario != null && idProducto != null)
            {
                // The one cart marked "Abierto" counts as the user's current cart. The first match
                // is used.
                var carrito = _context.Carrito_Compras.FirstOrDefault(c => c.ID_Usuario == idUsuario && c.Estado == "Abierto");

                if (carrito == null)
                {
                    carrito = new Carrito_Compras
                    {
                        ID_Usuario = idUsuario.Value,
                        Estado = "Abierto"
                    };
                    _context.Carrito_Compras.Add(carrito);
                    // The cart is saved right away so that carrito.Id_Carrito holds its stored key
                    // before the detail line below refers to it.
                    _context.SaveChanges();
                }

                var detalleExistente = _context.Detalle_Carrito
                    .FirstOrDefault(d => d.ID_Carrito == carrito.Id_Carrito && d.ID_Producto == idProducto);

                // Adding the same product again raises the quantity of its existing line, say from
                // 2 to 3, instead of creating a second line.
                if (detalleExistente != null)
                {
                    detalleExistente.Cantidad += 1;
                }
                else
                {
                    var producto = _context.Productos.FirstOrDefault(p => p.ID_Producto == idProducto);
                    // An unknown product id adds nothing, but the redirect still happens.
                    if (producto != null)
                    {
                        // The current price is copied into the line as Precio_Unitario.
                        _context.Detalle_Carrito.Add(new Detalle_Carrito
                        {
                            ID_Carrito = carrito.Id_Carrito,
                            ID_Producto = idProducto.Value,
                            Cantidad = 1,
                            Precio_Unitario = producto.Precio
                        });
                    }
                }

                _context.SaveChanges();
                return RedirectToPage("/VerCarrito", new { parte }); // Sin el producto en la URL, recargar no lo vuelve a agregar
            }

            CargarCarrito();

            // These states fill the address form's dropdown. Value holds the id as text for the
            // city lookup.
            Estados = _context.Estado
                .Select(e => new SelectListItem
                {
                    Value = e.ID_Estado.ToString(),
                    Text = e.Nombre_Estado
                }).ToList();

            if (idUsuario != null)
            {
                DireccionesUsuario = _context.Domicilio
                    .Where(d => d.ID_Usuario == idUsuario)
                    .ToList();
            }

            Tipo_de_Envio = _context.Tipo_de_Envio.ToList();
            Metodo_de_Pago = _context.Metodo_de_Pago.ToList();

            // Reading TempData marks the entry for deletion. Keep holds it for one more request,
            // so the selection survives into the following post or reload.
            if (TempData.ContainsKey("IdsSeleccionados"))
            {
                IdsSeleccionados = TempData["IdsSeleccionados"] as string ?? string.Empty;
                TempData.Keep("IdsSeleccionados");
            }

            // A missing parte means step 1.
            ViewData["ParteActual"] = parte ?? "1";
            return Page();
        }

        /// <summary>
        /// This handler answers the page's city lookup with a JSON array of {id, nombre}. An
        /// unknown state gives [].
        /// </summary>
        public JsonResult OnGetCiudadesPorEstado(int estadoId)
        {
            var ciudades = _context.Ciudad
                .Where(c => c.ID_Estado == estadoId)
                .Select(c => new { id = c.ID_Ciudad, nombre = c.Nombre_Ciudad })
                .ToList();

            return new JsonResult(ciudades);
        }

        public IActionResult OnPostGuardarDomicilio()
        {
            var idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            if (idUsuario == null)
            {
                return RedirectToPage("/Login");
            }

            // IdsSeleccionados is stashed here so the GET after the redirect can restore it.
            TempData["IdsSeleccionados"] = IdsSeleccionados;

            // The bound fields are copied into a new entity so that ID_Usuario comes from the
            // session and not from the form.
            var domicilio = new Domicilio
            {
                ID_Usuario = idUsuario.Value,
                ID_Ciudad = Domicilio.ID_Ciudad,
                Colonia = Domicilio.Colonia,
                Calle = Domicilio.Calle,
                Numero_Ext = Domicilio.Numero_Ext,
                Codigo_Postal = Domicilio.Codigo_Postal,
                Referencias_Adicionales = Domicilio.Referencias_Adicionales
            };

            _context.Domicilio.Add(domicilio);
            _context.SaveChanges();
            // After SaveChanges, Id_Domicilio holds the new key. Storing it in the session makes
            // the new address the one FinalizarCompra uses.
            HttpContext.Session.SetInt32("ID_DomicilioSeleccionado", domicilio.Id_Domicilio);

            return RedirectToPage("/VerCarrito", new { parte = "3" });
        }

        private void CargarCarrito()
        {
            var idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            var carrito = _context.Carrito_Compras.FirstOrDefault(c => c.ID_Usuario == idUsuario && c.Estado == "Abierto");

            if (carrito != null)
            {
                // Include loads each line's Producto so the view can show names and prices.
                Detalles = _context.Detalle_Carrito
                    .Where(d => d.ID_Carrito == carrito.Id_Carrito)
                    .Include(d => d.Producto)
                    .ToList();
            }
            else
            {
                Detalles = new List<Detalle_Carrito>();
            }
        }

        // Una línea solo si es del carrito del usuario en sesión
        private Detalle_Carrito? DetallePropio(int idDetalle)
        {
            // The subquery keeps the line only if its cart belongs to the session user. Otherwise
            // the result is null, and the callers below do nothing.
            var idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            return _context.Detalle_Carrito.FirstOrDefault(d => d.ID_Detalle == idDetalle && _context.Carrito_Compras.Any(c => c.Id_Carrito == d.ID_Carrito && c.ID_Usuario == idUsuario));
        }

        public IActionResult OnPostAumentarCantidad(int idDetalle)
        {
            var detalle = DetallePropio(idDetalle);
            if (detalle != null)
            {
                detalle.Cantidad += 1;
                _context.SaveChanges();
            }
            // Each cart handler redirects to a GET of this page, whether or not anything changed.
            return RedirectToPage();
        }

        public IActionResult OnPostDisminuirCantidad(int idDetalle)
        {
            var detalle = DetallePropio(idDetalle);
            // The quantity never drops below 1. A line is removed only through EliminarProducto.
            if (detalle != null && detalle.Cantidad > 1)
            {
                detalle.Cantidad -= 1;
                _context.SaveChanges();
            }
            return RedirectToPage();
        }

        public IActionResult OnPostEliminarProducto(int idDetalle)
        {
            var detalle = DetallePropio(idDetalle);
            if (detalle != null)
            {
                _context.Detalle_Carrito.Remove(detalle);
                _context.SaveChanges();
            }
            return RedirectToPage();
        }

        public IActionResult OnPostSeleccionarDireccion()
        {
            TempData["IdsSeleccionados"] = IdsSeleccionados;
            TempData["DomicilioSeleccionado"] = ID_DomicilioSeleccionado;

            // The session copy is the one FinalizarCompra reads.
            HttpContext.Session.SetInt32("ID_DomicilioSeleccionado", ID_DomicilioSeleccionado);

            return RedirectToPage("/VerCarrito", new { parte = "3" });
        }

        /// <summary>
        /// The IdsSeleccionados parameter hides the property of the same name. It binds from the
        /// posted form field with that name.
        /// </summary>
        public async Task<IActionResult> OnPostFinalizarCompra(int metodoPago, int tipoEnvio, string IdsSeleccionados)
        {
            var idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            var idDomicilioSeleccionado = HttpContext.Session.GetInt32("ID_DomicilioSeleccionado");

            // If either the user or the chosen address is missing from the session, the caller is
            // sent to Login.
            if (idUsuario == null || idDomicilioSeleccionado == null)
            {
                return RedirectToPage("/Login");
            }

            if (string.IsNullOrEmpty(IdsSeleccionados))
            {
                return RedirectToPage("/VerCarrito");
            }

            // The value must be comma-separated integers: "4,7" becomes [4, 7]. A non-numeric
            // entry makes int.Parse throw.
            var ids = IdsSeleccionados.Split(',').Select(int.Parse).ToList();

            var carrito = _context.Carrito_Compras.FirstOrDefault(c => c.ID_Usuario == idUsuario && c.Estado == "Abierto");
            if (carrito == null)
            {
                return RedirectToPage("/VerCarrito");
            }

            // Ids that aren't lines of this open cart are dropped by the carrito filter.
            var detalles = _context.Detalle_Carrito
                .Where(d => d.ID_Carrito == carrito.Id_Carrito && ids.Contains(d.ID_Detalle))
                .Include(d => d.Producto)
                .ToList();

            // The total uses each product's current price, not the line's Precio_Unitario. For
            // example, 2 × 150 plus 1 × 80 gives 380.
            decimal total = detalles.Sum(d => d.Cantidad * d.Producto.Precio);

            // An unknown shipping type yields 0 from FirstOrDefault.
            decimal costoEnvio = _context.Tipo_de_Envio
                .Where(e => e.Id_TipoEnvio == tipoEnvio)
                .Select(e => e.Precio)
                .FirstOrDefault();

            // ✅ Validación de stock antes de continuar
            foreach (var item in detalles)
            {
                // Every line is checked before anything is written, so one short item aborts the
                // order with no ticket created.
                if (item.Producto.Stock < item.Cantidad)
                {
                    TempData["ErrorStock"] = $"No hay suficiente stock para el producto '{item.Producto.Nombre_Producto}'.";
                    return RedirectToPage("/VerCarrito");
                }
            }

            var ticket = new TicketDeCompra
            {
                NumeroOrden = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpper(),
                Fecha = DateTime.Now,
                Total = total + costoEnvio,
                Id_MetodoP = metodoPago,
                Id_TipoEnvio = tipoEnvio,
                ID_Usuario = idUsuario.Value,
                ID_EstadoPedido = 2,
                FechaEntregaEstimada = DateTime.Now.AddDays(3)
            };

            _context.Ticket.Add(ticket);
            // The ticket is saved first so that Id_Ticket exists for the detail lines.
            await _context.SaveChangesAsync();

            foreach (var item in detalles)
            {
                _context.Detalle_Ticket.Add(new Detalle_Ticket
                {
                    ID_Ticket = ticket.Id_Ticket,
                    ID_Producto = item.ID_Producto,
                    Cantidad = item.Cantidad,
                    Precio_Unitario = item.Producto.Precio,
                    Subtotal = item.Cantidad * item.Producto.Precio
                });

                // ✅ Descontar stock
                var producto = await _context.Productos.FindAsync(item.ID_Producto);
                // FindAsync returns the instance already tracked through Include, so the stock
                // change applies to that same object.
                if (producto != null)
                {
                    producto.Stock -= item.Cantidad;
                    // Stock is clamped at 0 in case it fell after the check above.
                    if (producto.Stock < 0)
                    {
                        producto.Stock = 0; // Aseguramos que no quede negativo
                    }
                }
            }


            // Only the purchased lines are removed. The cart stays "Abierto" and keeps any lines
            // that weren't selected.
            _context.Detalle_Carrito.RemoveRange(detalles);
            // This single save writes the detail lines, the stock changes and the removals
            // together.
            await _context.SaveChangesAsync();
            // Clearing the address means the next checkout has to choose one again.
            HttpContext.Session.Remove("ID_DomicilioSeleccionado");

            return RedirectToPage("/VerTicket", new { id = ticket.Id_Ticket });
        }

    }
}
