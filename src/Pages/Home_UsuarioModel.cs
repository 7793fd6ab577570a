/*
 * Shopper home page. The GET reads the logged-in user id from session and loads the lines of that
 * user's open cart together with their products. An AJAX POST adds one unit of a product to the
 * open cart, creating the cart when none exists. Both find the current cart by user id and Estado
 * "Abierto".
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Perfumeria.Models;
using Perfumeria.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc;

namespace Perfumeria.Pages
{
    public class Home_UsuarioModel : PageModel
    {
        private readonly ILogger<Home_UsuarioModel> _logger;
        private readonly AppDbContext _context;  // ← guardamos el DbContext

        // Constructor con inyección de ILogger y AppDbContext
        public Home_UsuarioModel(AppDbContext context, ILogger<Home_UsuarioModel> logger)
        {
            _context = context;
            _logger = logger;
            Detalles = new List<Detalle_Carrito>(); 
            NombreCategoria = string.Empty;

        }        

        // Lista de detalles del carrito
        public List<Detalle_Carrito> Detalles { get; set; }
        
        public int? CategoriaId { get; set; }
        public string NombreCategoria { get; set; }
        public int? ID_UsuarioActual { get; set; }

        // Inicializada para evitar warnings en constructor
      public List<Producto> ProductosDestacados { get; set; } = new List<Producto>();

        // Método que se ejecuta cuando se carga la página (GET)
        public IActionResult OnGet(int? categoriaId, string? nombreCategoria)
        
        
        {

             ID_UsuarioActual = HttpContext.Session.GetInt32("ID_Usuario"); // ← Se asigna en OnGet
            
CategoriaId = categoriaId;
    NombreCategoria = nombreCategoria; // si quieres usarlo en la vista

   // Synchronous query for the first open cart of this user; null leaves Detalles empty.
   var carrito = _context.Carrito_Compras
    .FirstOrDefault(c => c.ID_Usuario == ID_UsuarioActual && c.Estado == "Abierto");


            if (carrito != null)
            {
                // Include fills each line's Producto in the same query.
                Detalles = _context.Detalle_Carrito
                    .Where(d => d.ID_Carrito == carrito.Id_Carrito)
                    .Include(d => d.Producto)
                    .ToList();
            }
            else
            {
                Detalles = new List<Detalle_Carrito>();
            }
            
            

            return Page();
        }
     

   /// <summary>
   /// Answers with JSON { success, message } rather than a page, for the handler name
   /// AgregarAlCarritoAjax. A product already in the cart gets its Cantidad raised by one. A new
   /// line copies the product's current Precio into Precio_Unitario, so later price changes do not
   /// alter it.
   /// </summary>
   public async Task<IActionResult> OnPostAgregarAlCarritoAjaxAsync(int idProducto)
{
    var idUsuario = HttpContext.Session.GetInt32("ID_Usuario");

    if (idUsuario == null)
    {
        return new JsonResult(new { success = false, message = "Debe iniciar sesión." });
    }

    var carrito = _context.Carrito_Compras
        .FirstOrDefault(c => c.ID_Usuario == idUsuario && c.Estado == "Abierto");

    if (carrito == null)
    {
        carrito = new Carrito_Compras
        {
            ID_Usuario = idUsuario.Value,
            Estado = "Abierto"
        };
        _context.Carrito_Compras.Add(carrito);
        // Saved immediately so the new cart's generated Id_Carrito is available for the line
        // lookup and insert below.
        await _context.SaveChangesAsync();
    }

    var detalleExistente = _context.Detalle_Carrito
        .FirstOrDefault(d => d.ID_Carrito == carrito.Id_Carrito && d.ID_Producto == idProducto);

    if (detalleExistente != null)
    {
        detalleExistente.Cantidad += 1;
    }
    else
    {
        var producto = _context.Productos.FirstOrDefault(p => p.ID_Producto == idProducto);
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

    // One save covers either the quantity change on the tracked line or the newly added line.
    await _context.SaveChangesAsync();

    return new JsonResult(new { success = true, message = "Producto agregado al carrito." });
}

    }
}
