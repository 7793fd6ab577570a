/*
 * Razor Pages handlers for adding catalog records: brands and categories with an optional image, a
 * unit of measure together with a size, scent names and container types. Each handler checks its
 * form text, writes through the shared AppDbContext, and on any failure returns the same page with
 * a model-state error. On success it stores a confirmation in TempData and redirects back to the
 * page. Brand and category images go through GuardarImagenAsync first, and only the web path it
 * returns is kept on the entity.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Perfumeria.Models;
using Perfumeria.Data;

namespace Perfumeria.Pages
{
    public class AgregacionesModel : PageModel
    {
        private readonly AppDbContext _context;
        private readonly IWebHostEnvironment _env;

        public AgregacionesModel(AppDbContext context, IWebHostEnvironment env)
        {
            _context = context;
            _env = env;
        }

        /// <summary>
        /// Matched by the form handler name AgregarMarca. A blank name, an image that cannot be
        /// written or a failed save each return Page() with a model-state error instead of
        /// redirecting.
        /// </summary>
        public async Task<IActionResult> OnPostAgregarMarca(IFormFile ImagenMarca, string NombreMarca)
        {
             Console.WriteLine("🟢 Entró al método OnPostAgregarMarca");
    Console.WriteLine("NombreMarca: " + NombreMarca);
    Console.WriteLine("Imagen: " + (ImagenMarca != null ? ImagenMarca.FileName : "sin imagen"));
            if (string.IsNullOrWhiteSpace(NombreMarca))
            {
                ModelState.AddModelError("", "Nombre de la marca requerido.");
                return Page();
            }

            // Stays null when no usable image was sent, so the brand is saved with a null Imagen
            // rather than being rejected.
            string? nombreArchivo = null;
            try
            {
                nombreArchivo = await GuardarImagenAsync(ImagenMarca);
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error al guardar imagen: " + ex.Message);
                ModelState.AddModelError("", "Error al guardar imagen.");
                return Page();
            }

            var nuevaMarca = new Marcas
            {
                Marca = NombreMarca,
                Imagen = nombreArchivo
            };

            try
            {
                _context.Marca.Add(nuevaMarca);
                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", "Error al guardar marca: " + ex.Message);
                return Page();
            }

            // TempData survives the redirect for one read, and redirecting keeps a browser refresh
            // from posting the same brand again.
            TempData["MensajeMarca"] = "Marca registrada correctamente.";
            return RedirectToPage();
        }

        /// <summary>
        /// Same flow as the brand handler, but writes a Clasificacion, and its image lands in the
        /// same folder as brand images.
        /// </summary>
        public async Task<IActionResult> OnPostAgregarCategoria(IFormFile ImagenCategoria, string NombreCategoria)
        {
            if (string.IsNullOrWhiteSpace(NombreCategoria))
            {
                ModelState.AddModelError("", "Nombre de la categoría requerido.");
                return Page();
            }

            string? nombreArchivo = null;
            try
            {
                nombreArchivo = await GuardarImagenAsync(ImagenCategoria);
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ Error al guardar imagen: " + ex.Message);
                ModelState.AddModelError("", "Error al guardar imagen.");
                return Page();
            }

            var nuevaCategoria = new Clasificacion
            {
                Nombre = NombreCategoria,
                Imagen = nombreArchivo
            };

            try
            {
                _context.Clasificaciones.Add(nuevaCategoria);
                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", "Error al guardar categoría: " + ex.Message);
                return Page();
            }

            TempData["MensajeCategoria"] = "Categoría registrada correctamente.";
            return RedirectToPage();
        }

    [BindProperty]
    public string UnidadTipo { get; set; } = "";

    [BindProperty]
    public string TamañoML { get; set; } = "";

        /// <summary>
        /// Both values must be non-blank. TamañoML is parsed as an integer, so "250" gives Cantidad
        /// 250, while "250ml" or "2.5" throws inside the try and is reported as a save error before
        /// any row is written.
        /// </summary>
        public async Task<IActionResult> OnPostAgregarUnidadAsync(string UnidadTipo, string TamañoML)
        {if (string.IsNullOrWhiteSpace(UnidadTipo) || string.IsNullOrWhiteSpace(TamañoML))
    {
        ModelState.AddModelError("", "Ambos campos son obligatorios.");
        return Page();
    }

    try
    {
        var cantidad = int.Parse(TamañoML); // Antes de guardar la unidad, para no dejarla sin tamaño
        var unidad = new UnidadDeMedida
        {
            Tipo = UnidadTipo
         
        };

        // The unit gets its own save before the size is built because the size needs the key the
        // database assigns to the unit during that save.
        _context.Unidad_Medida.Add(unidad);
        await _context.SaveChangesAsync();

        // Ahora puedes usar el ID generado para crear el Tamaño
        var tamaño = new Tamaño
        {
            Cantidad = cantidad,
            ID_Unidad = unidad.ID_Unidad
        };

        _context.Tamaño.Add(tamaño);
        await _context.SaveChangesAsync();
    }
    catch (Exception ex)
    {
        ModelState.AddModelError("", "Error al guardar unidad o tamaño: " + ex.Message);
        return Page();
    }

    TempData["MensajeUnidad"] = "Unidad de medida registrada correctamente.";
    return RedirectToPage();

        }
         /// <summary>
         /// Returns null, writing nothing, for a missing or empty upload or a name Imagen.EsImagen
         /// rejects. Otherwise only the original extension is kept, under a new GUID name, so two
         /// uploads both named logo.png do not collide. For example, logo.png is written as
         /// {guid}.png under wwwroot/images/marcas, and "/images/marcas/{guid}.png" is returned.
         /// </summary>
         private async Task<string?> GuardarImagenAsync(IFormFile imagen)
        {
            if (imagen == null || imagen.Length == 0 || !Imagen.EsImagen(imagen.FileName))
                return null;

            var nombreArchivo = Guid.NewGuid().ToString() + Path.GetExtension(imagen.FileName);
            var ruta = Path.Combine(_env.WebRootPath, "images", "marcas");

            if (!Directory.Exists(ruta))
                Directory.CreateDirectory(ruta);

            var rutaArchivo = Path.Combine(ruta, nombreArchivo);
            using (var stream = new FileStream(rutaArchivo, FileMode.Create))
            {
                await imagen.CopyToAsync(stream);
            }

            return "/images/marcas/" + nombreArchivo;
        }
        /// <summary>
        /// The aroma and container handlers take no image: they check one text field, add one row
        /// and save.
        /// </summary>
        public async Task<IActionResult> OnPostAgregarAromaAsync(string NombreAroma)
{
    if (string.IsNullOrWhiteSpace(NombreAroma))
    {
        ModelState.AddModelError("", "Nombre del aroma requerido.");
        return Page();
    }

    var aromaNuevo = new Aromas
    {
        Aroma = NombreAroma
    };

    try
    {
        _context.Aroma.Add(aromaNuevo);
        await _context.SaveChangesAsync();
    }
    catch (Exception ex)
    {
        ModelState.AddModelError("", "Error al guardar aroma: " + ex.Message);
        return Page();
    }

    TempData["MensajeAroma"] = "Aroma registrado correctamente.";
    return RedirectToPage();
}
/// <summary>
/// Follows the aroma handler's pattern, with its own TempData key for the confirmation.
/// </summary>
public async Task<IActionResult> OnPostAgregarEnvaseAsync(string TipoEnvase)
{
    if (string.IsNullOrWhiteSpace(TipoEnvase))
    {
        ModelState.AddModelError("", "Tipo de envase requerido.");
        return Page();
    }

    var envaseNuevo = new Envase
    {
        Tipo = TipoEnvase
    };

    try
    {
        _context.Envases.Add(envaseNuevo);
        await _context.SaveChangesAsync();
    }
    catch (Exception ex)
    {
        ModelState.AddModelError("", "Error al guardar envase: " + ex.Message);
        return Page();
    }

    TempData["MensajeEnvase"] = "Envase registrado correctamente.";
    return RedirectToPage();
}


    }
}
