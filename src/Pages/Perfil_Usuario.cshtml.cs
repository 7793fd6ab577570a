/*
 * Backs the user profile page, and most handlers read the signed-in user's ID from the session key
 * "ID_Usuario" and send visitors without one to /Login. OnGet fills the state dropdown, the user's
 * addresses, name and phone, and, when a numeroOrden arrives, the matching order's lines and
 * totals. The POST handlers change email, password, name, phone, photo or one address through the
 * shared AppDbContext. On success they redirect back to this page so OnGet reloads everything,
 * with messages carried across that redirect in TempData. Two JSON GET handlers give client script
 * the cities of a state and the fields of one address.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Models;
using Perfumeria.Data;

namespace Perfumeria.Pages
{
    public class Perfil_UsuarioModel : PageModel
    {
        private readonly AppDbContext _context;

        // ✅ Una sola propiedad de resultados
        public List<DetalleOrdenViewModel> ResultadosOrden { get; set; } = new();

        /// <summary>
        /// Every bound string starts empty and every list starts empty, so the page can render even
        /// when a handler returns before filling them.
        /// </summary>
        public Perfil_UsuarioModel(AppDbContext context)
        {
            _context = context;

            // Inicializar propiedades para quitar warnings de nullable
            CorreoActual = string.Empty;
            CorreoNuevo = string.Empty;
            ContraseñaActual = string.Empty;
            NuevaContraseña = string.Empty;
            ConfirmarContraseña = string.Empty;
            DomicilioEstado = string.Empty;
            DomicilioCalle = string.Empty;
            DomicilioCiudad = string.Empty;
            DomicilioColonia = string.Empty;
            DomicilioNumeroExt = string.Empty;
            DomicilioCP = string.Empty;
            DomicilioReferencias = string.Empty;
            Estados = new List<SelectListItem>();
            Domicilio = new List<Domicilio>();
            ResultadosOrden = new List<DetalleOrdenViewModel>();
            Fecha = string.Empty;
            Telefono = string.Empty;
        }

        // ---------------------------
        // PROPIEDADES PROFILE
        // ---------------------------
        // modificar correo
        [BindProperty]
        public string CorreoActual { get; set; }

        [BindProperty]
        public string CorreoNuevo { get; set; }

        /// <summary>
        /// Blank fields are rejected before the session is checked. The row must match both the
        /// session ID and the typed current email, so a mistyped current email gives "not found"
        /// and changes nothing.
        /// </summary>
        public async Task<IActionResult> OnPostModificarCorreoAsync()
        {
            if (string.IsNullOrWhiteSpace(CorreoActual) || string.IsNullOrWhiteSpace(CorreoNuevo))
            {
                ModelState.AddModelError(string.Empty, "Todos los campos son requeridos.");
                return Page();
            }

            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            if (idUsuario == null)
            {
                return RedirectToPage("/Login");
            }

            var usuario = await _context.Usuarios
                .FirstOrDefaultAsync(u => u.ID_Usuario == idUsuario && u.Correo == CorreoActual);

            if (usuario == null)
            {
                ModelState.AddModelError(string.Empty, "Correo actual no encontrado.");
                return Page();
            }

            usuario.Correo = CorreoNuevo;

            await _context.SaveChangesAsync();

            // RedirectToPage() with no name returns to this same page as a GET, so OnGet shows the
            // new email and TempData keeps the message across that one redirect.
            TempData["Mensaje"] = "Correo actualizado correctamente.";
            return RedirectToPage();
        }

        // cambiar contraseña

        [BindProperty]
        public string ContraseñaActual { get; set; }

        [BindProperty]
        public string NuevaContraseña { get; set; }

        [BindProperty]
        public string ConfirmarContraseña { get; set; }

        /// <summary>
        /// Finds the account by the CorreoActual bound from the same form, not by the session ID.
        /// It then checks the current password, a length of at least 12 and a match with the
        /// confirmation, in that order, and the first failing check adds a model error and
        /// re-renders.
        /// </summary>
        public IActionResult OnPostCambiarContraseña()
        {
            var usuario = _context.Usuarios
                .FirstOrDefault(u => u.Correo == CorreoActual);

            if (usuario == null)
            {
                ModelState.AddModelError(string.Empty, "El correo no está registrado.");
                return Page();
            }

            // ✅ VALIDAR CONTRASEÑA ACTUAL REAL
            if (!LoginModel.ContraseñaValida(usuario, ContraseñaActual))
            {
                ModelState.AddModelError(string.Empty, "La contraseña actual no es válida.");
                return Page();
            }

            // An 11-character password is rejected and a 12-character one passes; null or empty
            // also fails here.
            if (string.IsNullOrEmpty(NuevaContraseña) || NuevaContraseña.Length < 12)
            {
                ModelState.AddModelError(string.Empty, "La contraseña debe tener al menos 12 caracteres.");
                return Page();
            }

            if (NuevaContraseña != ConfirmarContraseña)
            {
                ModelState.AddModelError(string.Empty, "Las contraseñas nuevas no coinciden.");
                return Page();
            }

            // PasswordHasher from ASP.NET Core Identity stores a salted hash string in Contraseña,
            // not the plain text.
            usuario.Contraseña = new PasswordHasher<Usuario>().HashPassword(usuario, NuevaContraseña);
            _context.SaveChanges();

            TempData["Mensaje"] = "Contraseña actualizada correctamente.";
            return RedirectToPage();
        }

        // Propiedad para el nombre actualizado
        [BindProperty]
        public string NombreUsuario { get; set; }

        [BindProperty]
        public IFormFile Foto { get; set; }

        /// <summary>
        /// Set only by OnGet; when the session ID has no matching row it is null and the name and
        /// phone keep their earlier values.
        /// </summary>
        public Usuario UsuarioActual { get; set; }

        // PARA EDITAR PERFIL
        [BindProperty]
        public string Telefono { get; set; }

        // DIRECCION
        [BindProperty]
        public string DomicilioEstado { get; set; }
        [BindProperty]
        public string DomicilioCiudad { get; set; }
        [BindProperty]
        public string DomicilioColonia { get; set; }
        [BindProperty]
        public string DomicilioCalle { get; set; }
        [BindProperty]
        public string DomicilioNumeroExt { get; set; }
        [BindProperty]
        public string DomicilioCP { get; set; }
        [BindProperty]
        public string DomicilioReferencias { get; set; }

        /// <summary>
        /// Key of the address being edited; OnPostGuardarDireccion changes it only when it also
        /// belongs to the session user.
        /// </summary>
        [BindProperty]
        public int Id_Domicilio { get; set; }

        // ESTADOS Y DROP DOWNL
        public List<SelectListItem> Estados { get; set; }


        public List<Domicilio> Domicilio { get; set; }

        /// <summary>
        /// One line of a searched order, flattened from a ticket detail and its product; Imagen
        /// defaults to an empty array when nothing sets it.
        /// </summary>
        public class DetalleOrdenViewModel
        {
            public string Producto { get; set; }
            public int Cantidad { get; set; }
            public decimal Precio { get; set; }
            public decimal Total { get; set; }
            public byte[] Imagen { get; set; } = Array.Empty<byte>();
        }

        public decimal Envio { get; set; }
        public decimal TotalGeneral { get; set; }
        public string Fecha { get; set; }
        public string EstadoPedido { get; set; }
        public string FechaEntrega { get; set; }
        /// <summary>
        /// True once a numeroOrden was given, even when no order matched; ResultadosOrden then
        /// stays empty, which separates an empty search from no search.
        /// </summary>
        public bool SeBuscoOrden { get; set; }

        /// <summary>
        /// Loads, in this order, the state list, the session user's addresses, the optional order
        /// search and the user's name and phone. Without a session ID nothing is loaded and the
        /// visitor goes to /Login.
        /// </summary>
        public async Task<IActionResult> OnGet(string numeroOrden)
        {
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");

            // ✅ Quitar error falso por la ruta asp-route-numeroOrden
            ModelState.Remove("numeroOrden");

            if (idUsuario == null)
            {
                return RedirectToPage("/Login");
            }

            // Each state becomes a dropdown item whose value is its ID as text.
            Estados = _context.Estado
                    .Select(e => new SelectListItem
                    {
                        Value = e.ID_Estado.ToString(),
                        Text = e.Nombre_Estado
                    })
                    .ToList();

            Domicilio = _context.Domicilio
                    .Where(d => d.ID_Usuario == idUsuario)
                    .ToList();


            // ✅ Solo buscar orden si viene en la ruta (cuando se presiona la lupa)
            if (!string.IsNullOrWhiteSpace(numeroOrden))
            {
                SeBuscoOrden = true;
                // The order must match both its number and the session user, so another user's
                // order number finds nothing. The includes load products, shipping type and status
                // in the same query.
                var pedido = _context.Ticket
                    .Include(t => t.Detalles)
                        .ThenInclude(d => d.Producto)
                    .Include(t => t.Tipo_de_Envio)
                    .Include(t => t.EstadoPedido)
                    .FirstOrDefault(t => t.NumeroOrden == numeroOrden && t.ID_Usuario == idUsuario);

                if (pedido != null)
                {
                    // Producto is loaded by the ThenInclude above, which the null-forgiving
                    // operators rely on.
                    ResultadosOrden = pedido.Detalles.Select(d => new DetalleOrdenViewModel
                    {
                        Producto = d.Producto!.Nombre_Producto,
                        Cantidad = d.Cantidad,
                        Precio = d.Precio_Unitario,
                        Total = d.Subtotal,
                        Imagen = d.Producto!.Imagen
                    }).ToList();

                    // A ticket without a shipping type shows a shipping cost of 0. TotalGeneral
                    // comes from the stored ticket total, not from adding up the lines.
                    Envio = pedido.Tipo_de_Envio?.Precio ?? 0;
                    TotalGeneral = pedido.Total;
                    // Dates print as two-digit day, two-digit month and four-digit year separated
                    // by slashes, and a missing estimated delivery shows "No disponible".
                    Fecha = pedido.Fecha.ToString("dd/MM/yyyy");
                    FechaEntrega = pedido.FechaEntregaEstimada.HasValue
                                ? pedido.FechaEntregaEstimada.Value.ToString("dd/MM/yyyy")
                                : "No disponible";

                    EstadoPedido = pedido.EstadoPedido?.Estado ?? "Sin estado";
                }
            }


            var usuario = await _context.Usuarios
                .FirstOrDefaultAsync(u => u.ID_Usuario == idUsuario);

            UsuarioActual = usuario;

            if (UsuarioActual != null)
            {
                NombreUsuario = UsuarioActual.Nombre;
                Telefono = UsuarioActual.Telefono;
            }

            return Page();
        }

        /// <summary>
        /// Changes only what the form supplies. A blank or whitespace name or phone leaves the
        /// stored value, and a photo is saved only when one is sent and Imagen.EsImagen accepts its
        /// file name.
        /// </summary>
        public async Task<IActionResult> OnPostEditarPerfilAsync()
        {
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            if (idUsuario == null)
            {
                return RedirectToPage("/Login");
            }

            var usuario = await _context.Usuarios
                .FirstOrDefaultAsync(u => u.ID_Usuario == idUsuario);

            if (usuario == null)
            {
                return NotFound();
            }

            // Actualizar nombre si se ingresó
            if (!string.IsNullOrWhiteSpace(NombreUsuario))
            {
                usuario.Nombre = NombreUsuario;
            }

            if (!string.IsNullOrWhiteSpace(Telefono))
            {
                usuario.Telefono = Telefono;
            }

            // Procesar imagen si viene (solo imágenes, con un nombre nuevo que no pise la de otro usuario)
            if (Foto != null && Imagen.EsImagen(Foto.FileName))
            {
                // Only the upload's extension is kept, and the GUID makes the name unique: a file
                // called foto.png is stored as a new GUID followed by .png.
                var fileName = Guid.NewGuid().ToString() + Path.GetExtension(Foto.FileName);
                // Files go under wwwroot/imagenes below the process's working directory, and the
                // folder is created on first use.
                var folder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "imagenes");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var path = Path.Combine(folder, fileName);

                using (var stream = new FileStream(path, FileMode.Create))
                {
                    await Foto.CopyToAsync(stream);
                }

                // Guardar la ruta relativa
                usuario.ImagenPerfil = "/imagenes/" + fileName;
            }

            // One save commits name, phone and picture path together; the file is already on disk
            // by this point.
            await _context.SaveChangesAsync();

            return RedirectToPage();
        }

        // obtener las ciudades por estado
        public JsonResult OnGetCiudadesPorEstado(int estadoId)
        {
            // Returns an array of { id, nombre } pairs for the chosen state; an unknown estadoId
            // gives an empty array.
            var ciudades = _context.Ciudad
                        .Where(c => c.ID_Estado == estadoId)
                        .Select(c => new { id = c.ID_Ciudad, nombre = c.Nombre_Ciudad })
                        .ToList();

            return new JsonResult(ciudades);
        }

        // PARA QUE GUARDE EN LA DIRECCION
        public IActionResult OnPostGuardarDireccion()
        {
            // Only edits an existing address; this handler never inserts one.
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");

            if (idUsuario == null)
            {
                return RedirectToPage("/Login");
            }

            // Matching on both the address key and the session user means another account's
            // Id_Domicilio finds nothing, and the page just redirects without changes.
            var dir = _context.Domicilio
                .FirstOrDefault(d => d.Id_Domicilio == Id_Domicilio && d.ID_Usuario == idUsuario);

            if (dir == null)
            {
                return RedirectToPage();
            }
            // DomicilioCiudad carries the city's ID as text, and the exterior number must parse as
            // an integer. "15" becomes 15, while "12A" fails and re-renders the page with the
            // error before any field changes.
            if (!int.TryParse(DomicilioCiudad, out var idCiudad) || !int.TryParse(DomicilioNumeroExt, out var numeroExt))
            {
                ModelState.AddModelError(string.Empty, "Elige la ciudad y escribe el número exterior con cifras.");
                return Page();
            }
            dir.ID_Ciudad = idCiudad;   // Guardamos el ID
            dir.Colonia = DomicilioColonia;
            dir.Calle = DomicilioCalle;
            dir.Numero_Ext = numeroExt;
            dir.Codigo_Postal = DomicilioCP;
            dir.Referencias_Adicionales = DomicilioReferencias;


            _context.SaveChanges();

            // Both TempData values survive the redirect and are read on the next render.
            TempData["SeccionActiva"] = "direccion";
            TempData["MensajeDireccion"] = "Dirección actualizada correctamente";

            return RedirectToPage();
        }

        // obtener las direccion ppara mostrar en los campos
        public JsonResult OnGetObtenerDireccion(int id)
        {
            // Returns JSON null when the address does not exist or is not the session user's.
            // Otherwise it returns the address fields plus the state ID reached through its city,
            // which needs the Ciudad and Estado includes.
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            var dir = _context.Domicilio
                    .Include(d => d.Ciudad)      // 🔥 Cargar la ciudad
                        .ThenInclude(c => c.Estado) // 🔥 Cargar el estado de la ciudad
                    .FirstOrDefault(d => d.Id_Domicilio == id && d.ID_Usuario == idUsuario); // Solo las del usuario en sesión

            if (dir == null)
                return new JsonResult(null);

            return new JsonResult(new
            {
                id_estado = dir.Ciudad.ID_Estado,
                id_ciudad = dir.ID_Ciudad,
                colonia = dir.Colonia,
                calle = dir.Calle,
                numero_ext = dir.Numero_Ext,
                codigo_postal = dir.Codigo_Postal,
                referencias_adicionales = dir.Referencias_Adicionales
            });
        }


    }
}
