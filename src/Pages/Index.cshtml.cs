using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Perfumeria.Data;
using Perfumeria.Models;

namespace Perfumeria.Pages
{
    public class IndexModel : PageModel
    {
        // Inyectamos el logger generico usando la misma clase de la página
        private readonly ILogger<IndexModel> _logger;
        private readonly AppDbContext _context;
        public List<Detalle_Carrito> Detalles { get; set; }
        
        // Guardaremos temporalmente el ID de la categoría recibido
        public int? CategoriaId { get; set; }
        public string NombreCategoria { get; set; }

        public IndexModel(AppDbContext context, ILogger<IndexModel> logger)
        {
            _context = context;
            _logger = logger;
            Detalles = new List<Detalle_Carrito>();
            NombreCategoria = string.Empty;
        }

        // El método recibe categoriaId y nombreCategoria
        public void OnGet(int? categoriaId, string nombreCategoria)
        {
            CategoriaId = categoriaId;
            NombreCategoria = nombreCategoria;

            // El usuario en sesión (sin sesión no hay carrito)
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");

            // Busco el carrito activo del usuario actual
            var carrito = _context.Carrito_Compras.FirstOrDefault(c => c.ID_Usuario == idUsuario && c.Estado == "Abierto");

            if (carrito != null)
            {
                Detalles = _context.Detalle_Carrito.Where(d => d.ID_Carrito == carrito.Id_Carrito).Include(d => d.Producto).ToList();
            }
            else
            {
                Detalles = new List<Detalle_Carrito>();
            }
        }
    }
}
