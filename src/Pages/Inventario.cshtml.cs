/*
 * Serves the inventory page. A GET loads the product list and the brand, aroma, container, size
 * and classification lists that fill the form selects. Two POST handlers add or delete a product.
 * Both POST handlers first require the session value ID_Rol to equal 2 and otherwise send the
 * browser to /Login. Both end by redirecting back to this page, so the GET handler reloads fresh
 * lists.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Data;
using Perfumeria.Models;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Perfumeria.Pages
{
    public class InventarioModel : PageModel
    {
        private readonly AppDbContext _context;

        public List<Producto> Productos { get; set; } = new List<Producto>();
        
        // Propiedades para llenar los Select de los combobox
        public List<Marcas> Marcas { get; set; } = new List<Marcas>();
        public List<Aromas> Aromas { get; set; } = new List<Aromas>();
        public List<Envase> Envases { get; set; } = new List<Envase>();
        public List<Tamaño> Tamaños { get; set; } = new List<Tamaño>();
        public List<Clasificacion> Clasificaciones { get; set; } = new List<Clasificacion>();

        public InventarioModel(AppDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Each query is awaited before the next starts because one DbContext cannot run two
        /// operations at once. All six tables are loaded in full, with no filter.
        /// </summary>
        public async Task OnGetAsync()
        {
            // Obtenemos de la base de datos usando async
            Marcas = await _context.Marca.ToListAsync();
            Aromas = await _context.Aroma.ToListAsync();
            Envases = await _context.Envases.ToListAsync();
            Tamaños = await _context.Tamaño.ToListAsync();
            Clasificaciones = await _context.Clasificaciones.ToListAsync();
            Productos = await _context.Productos.ToListAsync();
        }

        public async Task<IActionResult> OnPostAgregarAsync(IFormFile ImagenArchivo, string Nombre_Producto, string Descripcion, decimal Precio, int Stock, int ID_Marca, int ID_Aroma, int ID_Envase, int ID_Tamaño, int ID_Clasificacion)
        {
            // GetInt32 gives null when the key is absent, and null != 2 is true, so a visitor with
            // no session is redirected too.
            if (HttpContext.Session.GetInt32("ID_Rol") != 2)
            {
                return RedirectToPage("/Login"); // Solo un administrador cambia el inventario
            }
            byte[]? imgBytes = null;
            // The upload is copied whole into memory and stored as bytes on the product. With no
            // file, or an empty one, Imagen stays null.
            if (ImagenArchivo != null && ImagenArchivo.Length > 0)
            {
                using (var ms = new MemoryStream())
                {
                    await ImagenArchivo.CopyToAsync(ms);
                    imgBytes = ms.ToArray();
                }
            }

            // The foreign key ids are stored as posted, and a missing description becomes an empty
            // string.
            var nuevoProducto = new Producto
            {
                Nombre_Producto = Nombre_Producto,
                Descripcion = Descripcion ?? "",
                Precio = Precio,
                Stock = Stock,
                ID_Marca = ID_Marca,
                ID_Aroma = ID_Aroma,
                ID_Envase = ID_Envase,
                ID_Tamaño = ID_Tamaño,
                ID_Clasificacion = ID_Clasificacion,
                Imagen = imgBytes
            };

            _context.Productos.Add(nuevoProducto);
            await _context.SaveChangesAsync();
            return RedirectToPage();
        }

        public async Task<IActionResult> OnPostEliminarAsync(int ID_Producto)
        {
            if (HttpContext.Session.GetInt32("ID_Rol") != 2)
            {
                return RedirectToPage("/Login"); // Solo un administrador cambia el inventario
            }
            // FindAsync looks up by primary key. An unknown id changes nothing and still redirects
            // the same way as a successful delete.
            var productoEliminar = await _context.Productos.FindAsync(ID_Producto);
            if (productoEliminar != null)
            {
                _context.Productos.Remove(productoEliminar);
                await _context.SaveChangesAsync();
            }
            return RedirectToPage();
        }
    }
}
