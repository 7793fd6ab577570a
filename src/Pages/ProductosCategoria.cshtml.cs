/*
 * Lists products by category or by free-text search, and adds products to the session user's cart
 * through a JSON handler. OnGetAsync always loads the category's products and name first, and when
 * Query is present it replaces both with search results over all products. The cart handler asks
 * for login when there is no session. Otherwise it finds or creates the user's open cart and adds
 * one unit of the product.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Models;
using System.Text.Json;
using Perfumeria.Data;

namespace Perfumeria.Pages
{
    public class ProductosCategoriaModel : PageModel
    {
        private readonly AppDbContext _context;

        /// <summary>
        /// Bound from the query string on GET requests as well as on POST.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public string Query { get; set; } = string.Empty;

        public ProductosCategoriaModel(AppDbContext context)
        {
            _context = context;
            Productos = new List<Producto>();
            Detalles = new List<Detalle_Carrito>();
            NombreCategoria = string.Empty;
        }

        public List<Producto> Productos { get; set; }
        public string NombreCategoria { get; set; }
        public List<Detalle_Carrito> Detalles { get; set; }

        public int? CategoriaId { get; set; }

        /// <summary>
        /// The category lookup runs first; an ID with no classification gives an empty list and the
        /// fallback name.
        /// </summary>
        public async Task OnGetAsync(int categoriaId, int? idProducto)
        {
            CategoriaId = categoriaId;

            // Cargar productos por categoría
            Productos = await _context.Productos
                .Where(p => p.ID_Clasificacion == categoriaId)
                .Include(p => p.Marca)
                .Include(p => p.Aroma)
                .ToListAsync();

            // Obtener nombre de la categoría
            NombreCategoria = await _context.Clasificaciones
                .Where(c => c.ID_Clasificacion == categoriaId)
                .Select(c => c.Nombre)
                .FirstOrDefaultAsync() ?? "Categoría no encontrada";

            if (string.IsNullOrWhiteSpace(Query))
            {
                return; // Sin búsqueda se quedan los productos de la categoría
            }

            // A search ignores categoriaId and matches the product name, brand or aroma without
            // regard to case, by lowering both sides. For example, Query "ROSA" matches an aroma
            // written "rosa", and products with no brand or aroma can still match by name.
            Productos = await _context.Productos
            .Include(p => p.Marca)
            .Include(p => p.Aroma)
            .Where(p =>
                p.Nombre_Producto.ToLower().Contains(Query.ToLower()) ||
                (p.Marca != null && p.Marca.Marca.ToLower().Contains(Query.ToLower())) ||
                (p.Aroma != null && p.Aroma.Aroma.ToLower().Contains(Query.ToLower()))
            )
            .ToListAsync();


            // The heading shows the search text instead of a category name.
            NombreCategoria = $"Resultados para \"{Query}\"";

        }

        public async Task<IActionResult> OnPostAgregarAlCarritoAjaxAsync(int idProducto)
        {
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");

            if (idUsuario == null)
            {
                // ✅ Guardar el producto pendiente antes de ir al login
                TempData["ProductoPendiente"] = idProducto;

                // The JSON gives the caller the /Login URL to follow, and the product ID waits in
                // TempData for a later request.
                return new JsonResult(new
                {
                    success = false,
                    requireLogin = true,
                    redirect = Url.Page("/Login"),
                    message = "Debe iniciar sesión para agregar productos al carrito."
                });
            }


            // Buscar carrito abierto
            var carrito = _context.Carrito_Compras
                .FirstOrDefault(c => c.ID_Usuario == idUsuario && c.Estado == "Abierto");

            // The first add creates an "Abierto" cart and saves at once, so its generated
            // Id_Carrito exists for the detail lookup and the new line below.
            if (carrito == null)
            {
                carrito = new Carrito_Compras
                {
                    ID_Usuario = idUsuario.Value,
                    Estado = "Abierto"
                };
                _context.Carrito_Compras.Add(carrito);
                await _context.SaveChangesAsync();
            }

            // Ver si el producto ya está
            var detalle = _context.Detalle_Carrito
                .FirstOrDefault(d => d.ID_Carrito == carrito.Id_Carrito && d.ID_Producto == idProducto);

            // Adding the same product again only raises Cantidad, for example from 1 to 2, and
            // keeps the Precio_Unitario recorded when the line was created.
            if (detalle != null)
            {
                detalle.Cantidad += 1;
            }
            else
            {
                // The product is looked up only when a new line is needed, and its current price
                // is copied into that line.
                var producto = _context.Productos
                    .FirstOrDefault(p => p.ID_Producto == idProducto);

                if (producto == null)
                {
                    return new JsonResult(new { success = false, message = "Producto no encontrado." });
                }

                var nuevoDetalle = new Detalle_Carrito
                {
                    ID_Carrito = carrito.Id_Carrito,
                    ID_Producto = idProducto,
                    Cantidad = 1,
                    Precio_Unitario = producto.Precio
                };
                _context.Detalle_Carrito.Add(nuevoDetalle);
            }

            // One save commits either the quantity change or the new line.
            await _context.SaveChangesAsync();

            return new JsonResult(new { success = true, message = "Producto agregado al carrito." });
        }
    }
}
