/*
 * Registers a new administrator account (role 2) from a form. The first check lets someone without
 * a session register only while no administrator exists yet; after that, only a session whose role
 * is 2 gets through. The rest of the method runs in order: the form is validated, a duplicate
 * email is rejected, an optional uploaded picture is stored under wwwroot/img, and the password is
 * hashed. It then saves the user, leaves a TempData notice and redirects to the administrator home
 * page.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Data;
using Perfumeria.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;

namespace Perfumeria.Pages
{
    public class RegistrarAdministradorModel : PageModel
    {
        private readonly AppDbContext _context;

        public RegistrarAdministradorModel(AppDbContext context)
        {
            _context = context;
        }

        [BindProperty][Required] public string NombreRegistro { get; set; }
        [BindProperty][Required] public string Apellido_PRegistro { get; set; }
        [BindProperty] public string? Apellido_MRegistro { get; set; }
        [BindProperty][Required][EmailAddress] public string CorreoRegistro { get; set; }
        [BindProperty][Required] public string TelefonoRegistro { get; set; }
        [BindProperty][Required] public string ContraseñaRegistro { get; set; }
        [BindProperty][Required][Compare("ContraseñaRegistro", ErrorMessage = "Las contraseñas no coinciden.")]
        public string ConfirmarContraseña { get; set; }
        [BindProperty] public IFormFile? ImagenRegistro { get; set; }

        public async Task<IActionResult> OnPostAsync()
        {
            // Solo un administrador registra a otro; el primero se registra sin sesión
            if (HttpContext.Session.GetInt32("ID_Rol") != 2 && await _context.Usuarios.AnyAsync(u => u.ID_Rol == 2)) return RedirectToPage("/Login");
            // Validation runs after the role check, so a caller who is turned away is redirected
            // and never sees field errors. IsValid reflects the Required, EmailAddress and Compare
            // attributes on the bound properties.
            if (!ModelState.IsValid) return Page();

            // The email must match exactly, as compared by the database query. A match re-renders
            // the form with the error attached to CorreoRegistro.
            var existe = await _context.Usuarios.FirstOrDefaultAsync(u => u.Correo == CorreoRegistro);
            if (existe != null)
            {
                ModelState.AddModelError("CorreoRegistro", "El correo ya está registrado.");
                return Page();
            }

            string ruta = null;
            // The picture is optional. An empty upload, or one that Imagen.EsImagen rejects by
            // file name, is skipped, and ruta stays null.
            if (ImagenRegistro != null && ImagenRegistro.Length > 0 && Imagen.EsImagen(ImagenRegistro.FileName))
            {
                // Only the extension of the client's file name is kept, so "foto.PNG" becomes a
                // new GUID followed by ".PNG". Two uploads can't collide, and the client's name
                // never reaches the disk path.
                var nombreArchivo = Guid.NewGuid().ToString() + Path.GetExtension(ImagenRegistro.FileName);
                // This path is relative, so it resolves against the process's current directory.
                // CreateDirectory does nothing if the folder already exists.
                var rutaCompleta = Path.Combine("wwwroot/img", nombreArchivo);
                Directory.CreateDirectory(Path.GetDirectoryName(rutaCompleta));
                // FileMode.Create overwrites an existing file. The stream is disposed when the if
                // block ends.
                using var stream = new FileStream(rutaCompleta, FileMode.Create);
                await ImagenRegistro.CopyToAsync(stream);
                // The stored value is the site-relative URL, not the disk path.
                ruta = "/img/" + nombreArchivo;
            }

            var admin = new Usuario
            {
                Nombre = NombreRegistro,
                Apellido_P = Apellido_PRegistro,
                Apellido_M = Apellido_MRegistro,
                Correo = CorreoRegistro,
                Telefono = TelefonoRegistro,
                ImagenPerfil = ruta,
                ID_Rol = 2
            };

            var hasher = new PasswordHasher<Usuario>();
            // Only the salted hash is kept. The plain password is never assigned to the entity.
            admin.Contraseña = hasher.HashPassword(admin, ContraseñaRegistro);

            _context.Usuarios.Add(admin);
            await _context.SaveChangesAsync();
            // TempData survives the redirect, so Home_Administrador can show this message once.
            TempData["ActividadNueva"] = "Administrador registrado: " + NombreRegistro + " " + Apellido_PRegistro;
            return RedirectToPage("/Home_Administrador");
        }
    }
}
