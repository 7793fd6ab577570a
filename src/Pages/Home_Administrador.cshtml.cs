/*
 * Backs the administrator home page. The GET loads the brand, classification and size lists, plus
 * the logged-in user from the session id, and builds a short recent-activity list. POST handlers
 * add brands, categories and unit/size pairs, register a new administrator with a hashed password,
 * and update the current user's profile. Every uploaded image goes through GuardarImagenAsync,
 * which writes to wwwroot/img and returns the web path kept on the entity. A new activity line or
 * a success message reaches the next GET through TempData.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Perfumeria.Models;
using Perfumeria.Data;                    // ← Para acceder a AppDbContext
using Microsoft.EntityFrameworkCore;     // ← Para Include, ToListAsync, etc.
using Microsoft.AspNetCore.Identity;



namespace Perfumeria.Pages
{
    public class Home_AdministradorModel : PageModel
    {
        private readonly AppDbContext _context;
        private readonly IWebHostEnvironment _env;

   // Propiedades para el contenido principal
        public string NombreAdministrador { get; set; } = "Administrador";
        /// <summary>
        /// Fixed starting values; nothing in this class recalculates them from the database.
        /// </summary>
        public int FraganciasCount { get; set; } = 156;
        public int ProductosCount { get; set; } = 89;
        public int AdministradoresCount { get; set; } = 5;

        public List<Marcas> MarcasLista { get; set; } = new List<Marcas>();
public List<Clasificacion> ClasificacionesLista { get; set; } = new List<Clasificacion>();
public List<Tamaño> TamañoLista { get; set; } = new List<Tamaño>();

        // Propiedad para el usuario actual
        [BindProperty]
        public Usuario UsuarioActual { get; set; } = new Usuario();
        public Home_AdministradorModel(AppDbContext context, IWebHostEnvironment env)
        {
            _context = context;
            _env = env;
        }

        // Propiedades para los formularios
        [BindProperty]
        public Microsoft.AspNetCore.Http.IFormFile? ImagenPerfil { get; set; }

        [BindProperty]
        public Microsoft.AspNetCore.Http.IFormFile? ImagenRegistro { get; set; }

public List<string>? ActividadesRecientes { get; set; }

        /// <summary>
        /// The three sample entries are built first, then a pending ActividadNueva from a
        /// registration is inserted at index 0 so it appears first. Reading it from TempData marks
        /// it for removal, so it shows on a single load.
        /// </summary>
        public async System.Threading.Tasks.Task OnGetAsync()
        {
            // Inicializa la lista
        ActividadesRecientes = new List<string>
        {
            "Nuevo producto agregado: \"Chanel N°5\"",
            "Stock actualizado de \"Dior Sauvage\" · Ahora: 15 unidades",
            "Perfil actualizado: Cambió su contraseña"
        };

        // ✅ Revisar si hay actividad temporal en TempData
    if (TempData.ContainsKey("ActividadNueva"))
    {
        var actividadTemporal = TempData["ActividadNueva"]?.ToString();
        if (!string.IsNullOrEmpty(actividadTemporal))
        {
            ActividadesRecientes.Insert(0, actividadTemporal); // Al principio
        }
    }

MarcasLista = await _context.Marca.ToListAsync();
ClasificacionesLista = await _context.Clasificaciones.ToListAsync();
// Include loads each size's Unidad in the same query, so every size arrives with its unit
// populated.
TamañoLista = await _context.Tamaño.Include(t => t.Unidad).ToListAsync();

            // Obtener el ID del usuario logueado desde la Sesión
            var idSesion = HttpContext.Session.GetInt32("ID_Usuario");

            // Cargar usuario si hay sesión
            if (idSesion.HasValue)
            {
                // Without an ID_Usuario in session, UsuarioActual stays the empty Usuario and the
                // name stays "Administrador".
                UsuarioActual = await _context.Usuarios.FindAsync(idSesion);
                NombreAdministrador = HttpContext.Session.GetString("NombreUsuario") ?? "Administrador";
            }
        }

/// <summary>
/// Image and save errors are not caught in this handler; they leave it as exceptions. A missing or
/// rejected image yields a null Imagen.
/// </summary>
public async Task<IActionResult> OnPostAgregarMarcaAsync(IFormFile ImagenMarca, string NombreMarca)
{
    if (string.IsNullOrWhiteSpace(NombreMarca))
    {
        ModelState.AddModelError("", "Nombre de la marca requerido.");
        return Page();
    }

    var nuevaMarca = new Marcas
    {
        Marca = NombreMarca,
        Imagen = await GuardarImagenAsync(ImagenMarca)
    };

    _context.Marca.Add(nuevaMarca);
    await _context.SaveChangesAsync();

    TempData["MensajeMarca"] = "Marca registrada correctamente.";
    return RedirectToPage();
}

public async Task<IActionResult> OnPostAgregarCategoriaAsync(IFormFile ImagenCategoria, string NombreCategoria)
{
    if (string.IsNullOrWhiteSpace(NombreCategoria))
    {
        ModelState.AddModelError("", "Nombre de la categoría requerido.");
        return Page();
    }

    var nuevaCategoria = new Clasificacion
    {
        Nombre = NombreCategoria,
        Imagen = await GuardarImagenAsync(ImagenCategoria)
    };

    _context.Clasificaciones.Add(nuevaCategoria);
    await _context.SaveChangesAsync();

    TempData["MensajeCategoria"] = "Categoría registrada correctamente.";
    return RedirectToPage();
}

/// <summary>
/// TryParse rejects "abc", "2.5" or values beyond int range before anything is saved; "100" gives
/// Cantidad 100. The unit is saved on its own so its generated ID_Unidad exists for the size's
/// foreign key, and the size is saved in a second call.
/// </summary>
public async Task<IActionResult> OnPostAgregarUnidadAsync(string UnidadTipo, string TamañoML)
{
    if (!int.TryParse(TamañoML, out var cantidad))
    {
        ModelState.AddModelError("", "El tamaño debe ser un número entero.");
        return Page();
    }

    // 1. Crear y guardar la unidad de medida
    var unidad = new UnidadDeMedida
    {
        Tipo = UnidadTipo
    };

    _context.Unidad_Medida.Add(unidad);
    await _context.SaveChangesAsync();

    // 2. Crear el tamaño con el ID de la unidad recién creada
    var tamaño = new Tamaño
    {
        Cantidad = cantidad,
        ID_Unidad = unidad.ID_Unidad
    };
    _context.Tamaño.Add(tamaño);
    await _context.SaveChangesAsync();

    return RedirectToPage();
}
/// <summary>
/// Returns null for missing, empty or non-image uploads. Accepted files are renamed to a GUID plus
/// the original extension, so foto.jpg becomes {guid}.jpg under wwwroot/img, with the folder
/// created if absent. The method returns "/img/{guid}.jpg" for storage.
/// </summary>
private async Task<string?> GuardarImagenAsync(IFormFile imagen)
{
    if (imagen == null || imagen.Length == 0 || !Imagen.EsImagen(imagen.FileName))
        return null;

    var nombreArchivo = Guid.NewGuid().ToString() + Path.GetExtension(imagen.FileName);
    var ruta = Path.Combine(_env.WebRootPath, "img", nombreArchivo);

    Directory.CreateDirectory(Path.GetDirectoryName(ruta));

using (var stream = new FileStream(ruta, FileMode.Create))
{
    await imagen.CopyToAsync(stream);
    return "/img/" + nombreArchivo;
}
}

        /// <summary>
        /// All registration fields except Apellido_MRegistro are Required, and ConfirmarContraseña
        /// must equal ContraseñaRegistro. [BindProperty] binds these on every POST, but the
        /// attributes only block a handler that checks ModelState.IsValid.
        /// </summary>
        [BindProperty]
        [System.ComponentModel.DataAnnotations.Required]
        public string NombreRegistro { get; set; }

        [BindProperty]
        [System.ComponentModel.DataAnnotations.Required]
        public string Apellido_PRegistro { get; set; }

        [BindProperty] // Opcional
        public string Apellido_MRegistro { get; set; }

        [BindProperty]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.EmailAddress]
        public string CorreoRegistro { get; set; }

        [BindProperty]
        [System.ComponentModel.DataAnnotations.Required]
        public string TelefonoRegistro { get; set; }

        [BindProperty]
        [System.ComponentModel.DataAnnotations.Required]
        public string ContraseñaRegistro { get; set; }

        [BindProperty]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.Compare("ContraseñaRegistro")]
        public string ConfirmarContraseña { get; set; }


        /// <summary>
        /// Checks run in order: permission, model validation, duplicate email, image save, then
        /// insert. With a session role of 2 the &amp;&amp; short-circuits and skips the database
        /// query; otherwise a single AnyAsync for any role-2 user decides.
        /// </summary>
        public async Task<IActionResult> OnPostRegistrarAsync()
        {
            // Solo un administrador registra a otro; el primero se registra sin sesión
            if (HttpContext.Session.GetInt32("ID_Rol") != 2 && await _context.Usuarios.AnyAsync(u => u.ID_Rol == 2))
            {
                return RedirectToPage("/Login");
            }

            if (!ModelState.IsValid)
            {
                // Si el modelo no es válido (falta alguna validación [Required]), regresa la página.
                return Page();
            }

            // Verificar si el correo ya existe
            var usuarioExiste = await _context.Usuarios.FirstOrDefaultAsync(u => u.Correo == CorreoRegistro);
            // The error is attached to the CorreoRegistro key so it is reported against that
            // field.
            if (usuarioExiste != null)
            {
                ModelState.AddModelError("CorreoRegistro", "El correo ya está registrado.");
                return Page();
            }

            // Guardar la imagen
            string rutaGuardada = await GuardarImagenAsync(ImagenRegistro);

            var nuevoUsuario = new Usuario
            {
                Nombre = NombreRegistro,
                Apellido_P = Apellido_PRegistro,
                Apellido_M = Apellido_MRegistro,
                Correo = CorreoRegistro,
                Telefono = TelefonoRegistro,
                ImagenPerfil = rutaGuardada, // Guardamos la ruta de la imagen
                ID_Rol = 2 // ID del rol de Administrador
            };

            // Encriptar la contraseña
            var hasher = new Microsoft.AspNetCore.Identity.PasswordHasher<Usuario>();
            // PasswordHasher stores a salted hash, so the same password yields different strings
            // on each call; it must be checked with VerifyHashedPassword, not by text comparison.
            nuevoUsuario.Contraseña = hasher.HashPassword(nuevoUsuario, ContraseñaRegistro);

            _context.Usuarios.Add(nuevoUsuario);
            await _context.SaveChangesAsync();
            // OnGetAsync picks this up after the redirect and shows it at the top of the activity
            // list.
            TempData["ActividadNueva"] = $"Administrador registrado: {NombreRegistro} {Apellido_PRegistro}";

            // Redirigir para recargar la página (limpia el formulario)
            return RedirectToPage();
        }


        // Propiedad para mostrar el mensaje de éxito
        [TempData]
        public string? MensajeExito { get; set; }

        /// <summary>
        /// Copies the text fields posted in UsuarioActual onto the tracked row for the session
        /// user, so SaveChangesAsync updates them. A missing session, or a user id with no row,
        /// sends the browser to /Login. MensajeExito is a [TempData] property, so the message
        /// survives the redirect.
        /// </summary>
        public async Task<IActionResult> OnPostActualizarPerfilAsync()
        {
            // 1. Verificar sesión activa
            var idSesion = HttpContext.Session.GetInt32("ID_Usuario");
            if (idSesion == null)
            {
                // Si no hay sesión, lo mandamos al inicio
                return RedirectToPage("/Login");
            }

            // 2. Obtener el usuario actual
            var usuarioBD = await _context.Usuarios.FindAsync(idSesion);
            if (usuarioBD == null)
            {
                return RedirectToPage("/Login");
            }

            // 3. Actualizar datos de texto
            usuarioBD.Nombre = UsuarioActual.Nombre;
            usuarioBD.Apellido_P = UsuarioActual.Apellido_P;
            usuarioBD.Apellido_M = UsuarioActual.Apellido_M;
            usuarioBD.Correo = UsuarioActual.Correo;
            usuarioBD.Telefono = UsuarioActual.Telefono;

            // 4. Actualizar imagen (si se subió una nueva)
            if (ImagenPerfil != null)
            {
                // A rejected file returns null, and the stored image path is left unchanged.
                var nuevaRuta = await GuardarImagenAsync(ImagenPerfil);
                if (!string.IsNullOrEmpty(nuevaRuta))
                {
                    usuarioBD.ImagenPerfil = nuevaRuta;
                }
            }

            // 5. Guardar cambios en Base de Datos
            await _context.SaveChangesAsync();

            // 6. Mensaje de éxito y redirección para refrescar
            MensajeExito = "¡Perfil actualizado exitosamente!";
            return RedirectToPage();
        }
    }
}
